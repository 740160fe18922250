using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Xml;
using AlmeZo.TMCM.Utilities.WebUtilities.ADFS;
using AlmeZo.TMCM.Utilities.WebUtilities.ADFS.DataModels;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
    [Collection("ProductRegistry")]
    public class ADFSTests
    {
        const string WindowsAccountName = "http://schemas.microsoft.com/ws/2008/06/identity/claims/windowsaccountname";

        /// <summary>An ASP.NET request posting the form to the assertion consumer page.</summary>
        class FormPost : SimpleWorkerRequest
        {
            readonly byte[] m_body;
            public FormPost(string dir, string form, TextWriter output) : base("/", dir, "acs.aspx", "", output) { m_body = Encoding.ASCII.GetBytes(form); }
            public override string GetHttpVerbName() => "POST";
            public override string GetKnownRequestHeader(int index) =>
                index == HeaderContentType ? "application/x-www-form-urlencoded" : index == HeaderContentLength ? m_body.Length.ToString() : base.GetKnownRequestHeader(index);
            public override byte[] GetPreloadedEntityBody() => m_body;
            public override bool IsEntireEntityBodyIsPreloaded() => true;
        }

        static (string Dir, X509Certificate2 Cert) Setup()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "adfs-" + Path.GetRandomFileName())).FullName;
            foreach (var args in new[] {
                "req -x509 -newkey rsa:2048 -nodes -keyout k.pem -out c.pem -days 2 -subj /CN=adfs.example.test",
                "pkcs12 -export -in c.pem -inkey k.pem -out c.pfx -passout pass:pw -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1" })
                using (var p = Process.Start(new ProcessStartInfo("openssl", args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true }))
                { p.StandardError.ReadToEnd(); p.WaitForExit(); }
            File.WriteAllText(Path.Combine(dir, "SystemConfiguration.xml"), "<Document><MSG><P Name='m_strProtocol' Value='https'/>" +
                "<P Name='m_strWebServer_HostName' Value='cm.example.test'/></MSG></Document>");
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS", "HomeDirectory", dir);
            var cert = new X509Certificate2(Path.Combine(dir, "c.pfx"), "pw", X509KeyStorageFlags.Exportable);
            Assert.True(ADFSSettingUtility.SaveADFSSettings(new ADFSSaveSetting
            {
                IsEnable = 1, IsChange = 1, ServerIDUri = "http://adfs.example.test/adfs/services/trust",
                ServerSSOUrl = "https://127.0.0.1/adfs/ls/", ServerCertContent = File.ReadAllText(Path.Combine(dir, "c.pem"))
            }));
            return (dir, cert);
        }

        static string SignedResponse(X509Certificate2 cert, string account, double hours = 1, string audience = "https://cm.example.test")
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            Func<double, string> at = h => XmlConvert.ToString(DateTime.UtcNow.AddHours(h), XmlDateTimeSerializationMode.Utc);
            doc.LoadXml("<samlp:Response xmlns:samlp='urn:oasis:names:tc:SAML:2.0:protocol' xmlns:saml='urn:oasis:names:tc:SAML:2.0:assertion' ID='_r1' Version='2.0'>" +
                "<samlp:Status><samlp:StatusCode Value='urn:oasis:names:tc:SAML:2.0:status:Success'/></samlp:Status><saml:Assertion ID='_a1' Version='2.0'>" +
                $"<saml:Conditions NotBefore='{at(hours - 1)}' NotOnOrAfter='{at(hours)}'><saml:AudienceRestriction><saml:Audience>{audience}</saml:Audience></saml:AudienceRestriction></saml:Conditions>" +
                $"<saml:AttributeStatement><saml:Attribute Name='{WindowsAccountName}'><saml:AttributeValue>{account}</saml:AttributeValue></saml:Attribute></saml:AttributeStatement>" +
                "</saml:Assertion></samlp:Response>");
            var assertion = (XmlElement)doc.DocumentElement.LastChild;
            var signed = new SignedXml(assertion) { SigningKey = cert.PrivateKey };
            signed.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
            var reference = new Reference("#_a1");
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            reference.AddTransform(new XmlDsigExcC14NTransform());
            signed.AddReference(reference);
            signed.ComputeSignature();
            assertion.AppendChild(doc.ImportNode(signed.GetXml(), true));
            return doc.OuterXml;
        }

        static string Post(string dir, string samlResponse, string relayState, out string user)
        {
            var context = new HttpContext(new FormPost(dir, "SAMLResponse=" + HttpUtility.UrlEncode(Convert.ToBase64String(Encoding.UTF8.GetBytes(samlResponse))) +
                "&RelayState=" + relayState, TextWriter.Null));
            new ADFSLogonUtility(context).ProcessSAMLResponse(out user, out string relay);
            return relay;
        }

        [Fact]
        public void SignOnPostsTheRequestToTheIdPAndTakesTheSignedAccountName()
        {
            var (dir, cert) = Setup();
            var settings = ADFSSettingUtility.GetADFSSettings();
            Assert.Equal(1, settings.IsEnable);
            Assert.Equal("CN=adfs.example.test", settings.ServerCert.IssueTo);

            var page = new StringWriter();
            new ADFSLogonUtility(new HttpContext(new HttpRequest("logon.aspx", "https://cm.example.test/logon.aspx", ""), new HttpResponse(page)))
                .RequestSingleSignOn(@"CORP\alice", "/console/default.aspx");
            string html = page.ToString();
            Assert.Contains("action=\"https://127.0.0.1/adfs/ls/?username=CORP%5calice\"", html);
            var request = Encoding.UTF8.GetString(Convert.FromBase64String(System.Text.RegularExpressions.Regex.Match(html, "name=\"SAMLRequest\" value=\"([^\"]+)\"").Groups[1].Value));
            Assert.Contains(">https://cm.example.test</saml:Issuer>", request);

            Assert.Equal("relay-1", Post(dir, SignedResponse(cert, @"CORP\alice"), "relay-1", out string user));
            Assert.Equal(@"CORP\alice", user);
        }

        [Fact]
        public void AnExpiredOrMisdirectedAssertionIsRefused()
        {
            var (dir, cert) = Setup();
            Assert.Throws<ArgumentException>(() => Post(dir, SignedResponse(cert, @"CORP\alice", hours: -1), "r", out string user));
            Assert.Throws<ArgumentException>(() => Post(dir, SignedResponse(cert, @"CORP\alice", audience: "https://other.example.test"), "r", out string user));
        }

        [Fact]
        public void AnAssertionChangedAfterSigningIsRefused()
        {
            var (dir, cert) = Setup();
            string forged = SignedResponse(cert, @"CORP\alice").Replace(@"CORP\alice", @"CORP\administrator");
            var ex = Assert.Throws<ArgumentException>(() => Post(dir, forged, "r", out string user));
            Assert.Contains("signature failed to verify", ex.Message);
        }
    }
}
