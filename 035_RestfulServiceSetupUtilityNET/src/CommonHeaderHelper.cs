// Written from its callers (Program: AddCommonHeader / RemoveCommonHeader): a custom response header of
// web.config's system.webServer/httpProtocol/customHeaders (e.g. X-Frame-Options: SAMEORIGIN).
using System.Xml;

namespace RestfulServiceSetupUtility.NET
{
    internal static class CommonHeaderHelper
    {
        /// <summary>Adds the header, or sets its value where one of that name is there; creates the missing elements.</summary>
        public static void AddCommonHeader(string strFullFileName, string strName, string strValue)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(strFullFileName);
            XmlElement parent = xmlDoc.DocumentElement;
            foreach (string name in new[] { "system.webServer", "httpProtocol", "customHeaders" })
                parent = (XmlElement)parent.SelectSingleNode(name) ?? (XmlElement)parent.AppendChild(xmlDoc.CreateElement(name));
            XmlElement header = null;
            foreach (XmlElement add in parent.SelectNodes("add"))
                if (add.GetAttribute("name") == strName) header = add;
            if (header == null)
            {
                header = (XmlElement)parent.AppendChild(xmlDoc.CreateElement("add"));
                header.SetAttribute("name", strName);
            }
            header.SetAttribute("value", strValue);
            xmlDoc.Save(strFullFileName);
        }

        /// <summary>Removes the header's add element; where there is none the file stays as it is.</summary>
        public static void RemoveCommonHeader(string strFullFileName, string strName)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(strFullFileName);
            bool removed = false;
            foreach (XmlElement add in xmlDoc.SelectNodes("/configuration/system.webServer/httpProtocol/customHeaders/add"))
                if (add.GetAttribute("name") == strName) { add.ParentNode.RemoveChild(add); removed = true; }
            if (removed) xmlDoc.Save(strFullFileName);
        }
    }
}
