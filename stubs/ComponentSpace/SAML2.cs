// Stands in for ComponentSpace SAML v2.0 for .NET (commercial, licensed; not served on NuGet), with only
// the members the product calls: the AuthnRequest sent by HTTP-POST, the SAML response received by
// HTTP-POST, its assertions, attributes and conditions, relay-state cache and XML signature checks
// (System.Security.Cryptography.Xml against the given certificate).
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Web;
using System.Xml;

namespace ComponentSpace.SAML2
{
    internal static class Saml
    {
        public const string Protocol = "urn:oasis:names:tc:SAML:2.0:protocol";
        public const string Assertion = "urn:oasis:names:tc:SAML:2.0:assertion";

        public static XmlElement Load(string xml)
        {
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        public static XmlElement Signature(XmlElement element)
        {
            foreach (XmlNode n in element.ChildNodes)
                if (n is XmlElement e && e.LocalName == "Signature" && e.NamespaceURI == SignedXml.XmlDsigNamespaceUrl) return e;
            return null;
        }

        /// <summary>The signature is good for this certificate and covers the element itself.</summary>
        public static bool Verify(XmlElement element, X509Certificate2 cert)
        {
            XmlElement sig = Signature(element);
            if (sig == null) return false;
            SignedXml signed = new SignedXml(element);
            signed.LoadXml(sig);
            string id = element.GetAttribute("ID");
            foreach (Reference r in signed.SignedInfo.References)
                if (r.Uri != "" && r.Uri != "#" + id) return false;
            return signed.CheckSignature(cert, true);
        }
    }
}

namespace ComponentSpace.SAML2.Bindings
{
    public class RelayState
    {
        public RelayState(string resourceURL, object state) { ResourceURL = resourceURL; State = state; }
        public string ResourceURL { get; }
        public object State { get; }
    }

    public static class RelayStateCache
    {
        private static readonly Dictionary<string, RelayState> s_cache = new Dictionary<string, RelayState>();

        public static string Add(RelayState relayState)
        {
            string key = "_" + Guid.NewGuid().ToString("N");
            lock (s_cache) s_cache[key] = relayState;
            return key;
        }

        public static RelayState Remove(string key)
        {
            lock (s_cache)
            {
                RelayState value;
                if (key == null || !s_cache.TryGetValue(key, out value)) return null;
                s_cache.Remove(key);
                return value;
            }
        }
    }
}

namespace ComponentSpace.SAML2.Assertions
{
    public class Issuer
    {
        public Issuer(string name) { Name = name; }
        public string Name { get; }
    }

    public class Audience
    {
        public Audience(string uri) { URI = uri; }
        public string URI { get; }
    }

    public class AudienceRestriction
    {
        public IList<Audience> Audiences { get; } = new List<Audience>();
    }

    /// <summary>The assertion's Conditions: its validity period (unbounded where an attribute is absent) and audience restrictions.</summary>
    public class Conditions
    {
        public DateTime NotBefore { get; set; } = DateTime.MinValue;
        public DateTime NotOnOrAfter { get; set; } = DateTime.MaxValue;
        public IList<object> ConditionsList { get; } = new List<object>();

        public bool IsWithinTimePeriod(TimeSpan clockSkew)
        {
            DateTime now = DateTime.UtcNow;
            return (NotBefore == DateTime.MinValue || now >= NotBefore - clockSkew) && (NotOnOrAfter == DateTime.MaxValue || now < NotOnOrAfter + clockSkew);
        }
    }

    public class SAMLAssertion
    {
        private readonly XmlElement m_element;

        public SAMLAssertion(XmlElement element)
        {
            m_element = element;
            XmlElement conditions = element["Conditions", Saml.Assertion];
            if (conditions == null) return;
            Conditions = new Conditions();
            if (conditions.HasAttribute("NotBefore")) Conditions.NotBefore = XmlConvert.ToDateTime(conditions.GetAttribute("NotBefore"), XmlDateTimeSerializationMode.Utc);
            if (conditions.HasAttribute("NotOnOrAfter")) Conditions.NotOnOrAfter = XmlConvert.ToDateTime(conditions.GetAttribute("NotOnOrAfter"), XmlDateTimeSerializationMode.Utc);
            foreach (XmlNode n in conditions.ChildNodes)
                if (n is XmlElement e && e.LocalName == "AudienceRestriction" && e.NamespaceURI == Saml.Assertion)
                {
                    AudienceRestriction restriction = new AudienceRestriction();
                    foreach (XmlNode a in e.ChildNodes)
                        if (a is XmlElement ae && ae.LocalName == "Audience") restriction.Audiences.Add(new Audience(ae.InnerText.Trim()));
                    Conditions.ConditionsList.Add(restriction);
                }
        }

        public XmlElement ToXml() { return m_element; }

        /// <summary>The Conditions element, or null when the assertion has none.</summary>
        public Conditions Conditions { get; }

        /// <summary>The first value of the named attribute, or null.</summary>
        public string GetAttributeValue(string name)
        {
            XmlNamespaceManager ns = new XmlNamespaceManager(m_element.OwnerDocument.NameTable);
            ns.AddNamespace("saml", Saml.Assertion);
            XmlNode value = m_element.SelectSingleNode("saml:AttributeStatement/saml:Attribute[@Name='" + name.Replace("'", "") + "']/saml:AttributeValue", ns);
            return value?.InnerText;
        }
    }

    public static class SAMLAssertionSignature
    {
        public static bool Verify(XmlElement assertionElement, X509Certificate2 certificate)
        {
            return Saml.Verify(assertionElement, certificate);
        }
    }
}

namespace ComponentSpace.SAML2.Protocols
{
    using ComponentSpace.SAML2.Assertions;

    public class NameIDPolicy
    {
        public NameIDPolicy(string format, string spNameQualifier, bool allowCreate) { Format = format; SPNameQualifier = spNameQualifier; AllowCreate = allowCreate; }
        public string Format { get; }
        public string SPNameQualifier { get; }
        public bool AllowCreate { get; }
    }

    public class AuthnRequest
    {
        public string Destination { get; set; }
        public Issuer Issuer { get; set; }
        public bool ForceAuthn { get; set; }
        public NameIDPolicy NameIDPolicy { get; set; }

        public XmlElement ToXml()
        {
            XmlElement request = Saml.Load($"<samlp:AuthnRequest xmlns:samlp='{Saml.Protocol}' xmlns:saml='{Saml.Assertion}' Version='2.0'><saml:Issuer/><samlp:NameIDPolicy/></samlp:AuthnRequest>");
            request.SetAttribute("ID", "_" + Guid.NewGuid().ToString("N"));
            request.SetAttribute("IssueInstant", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"));
            request.SetAttribute("Destination", Destination);
            request.SetAttribute("ForceAuthn", ForceAuthn ? "true" : "false");
            request.FirstChild.InnerText = Issuer?.Name;
            XmlElement policy = (XmlElement)request.LastChild;
            policy.SetAttribute("Format", NameIDPolicy?.Format);
            policy.SetAttribute("AllowCreate", NameIDPolicy != null && NameIDPolicy.AllowCreate ? "true" : "false");
            return request;
        }
    }

    public class StatusMessage
    {
        public string Message { get; set; }
    }

    public class Status
    {
        public string StatusCode { get; set; }
        public StatusMessage StatusMessage { get; set; }
    }

    public class SAMLResponse
    {
        private readonly XmlElement m_element;
        private readonly XmlNamespaceManager m_ns;

        public SAMLResponse(XmlElement element)
        {
            m_element = element;
            m_ns = new XmlNamespaceManager(element.OwnerDocument.NameTable);
            m_ns.AddNamespace("samlp", Saml.Protocol);
            m_ns.AddNamespace("saml", Saml.Assertion);
            XmlNode message = element.SelectSingleNode("samlp:Status/samlp:StatusMessage", m_ns);
            Status = new Status
            {
                StatusCode = (element.SelectSingleNode("samlp:Status/samlp:StatusCode/@Value", m_ns))?.Value,
                StatusMessage = message == null ? null : new StatusMessage { Message = message.InnerText }
            };
        }

        public Status Status { get; }

        public XmlElement ToXml() { return m_element; }

        public bool IsSuccess() { return Status.StatusCode == "urn:oasis:names:tc:SAML:2.0:status:Success"; }

        public IList<SAMLAssertion> GetUnsignedAssertions()
        {
            List<SAMLAssertion> list = new List<SAMLAssertion>();
            foreach (XmlElement a in m_element.SelectNodes("saml:Assertion", m_ns))
                if (Saml.Signature(a) == null) list.Add(new SAMLAssertion(a));
            return list;
        }

        public IList<XmlElement> GetSignedAssertions()
        {
            List<XmlElement> list = new List<XmlElement>();
            foreach (XmlElement a in m_element.SelectNodes("saml:Assertion", m_ns))
                if (Saml.Signature(a) != null) list.Add(a);
            return list;
        }
    }

    public static class SAMLMessageSignature
    {
        public static bool IsSigned(XmlElement element) { return Saml.Signature(element) != null; }

        public static bool Verify(XmlElement element, X509Certificate2 certificate) { return Saml.Verify(element, certificate); }
    }
}

namespace ComponentSpace.SAML2.Profiles.SSOBrowser
{
    public static class ServiceProvider
    {
        /// <summary>Writes the HTML form that posts SAMLRequest (Base64) and RelayState to the URL.</summary>
        public static void SendAuthnRequestByHTTPPost(HttpResponse response, string url, XmlElement authnRequest, string relayState)
        {
            string request = Convert.ToBase64String(Encoding.UTF8.GetBytes(authnRequest.OuterXml));
            response.ContentType = "text/html";
            response.Write("<html><body onload=\"document.forms[0].submit()\"><form method=\"post\" action=\"" + HttpUtility.HtmlAttributeEncode(url) + "\">" +
                "<input type=\"hidden\" name=\"SAMLRequest\" value=\"" + request + "\"/>" +
                (relayState == null ? "" : "<input type=\"hidden\" name=\"RelayState\" value=\"" + HttpUtility.HtmlAttributeEncode(relayState) + "\"/>") +
                "</form></body></html>");
        }

        /// <summary>Reads the posted SAMLResponse (Base64) and RelayState.</summary>
        public static void ReceiveSAMLResponseByHTTPPost(HttpRequest request, out XmlElement samlResponse, out string relayState)
        {
            string posted = request.Form["SAMLResponse"];
            if (string.IsNullOrEmpty(posted))
                throw new ArgumentException("The form does not hold a SAMLResponse.");
            samlResponse = Saml.Load(Encoding.UTF8.GetString(Convert.FromBase64String(posted)));
            relayState = request.Form["RelayState"];
        }
    }
}
