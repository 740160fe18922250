/*
 * Two helpers that add the X-UA-Compatible: IE=EmulateIE7 response header; WebServerSection also
 * sets the session timeout. WebServerSection edits a web.config document, building the
 * system.webServer/httpProtocol/customHeaders chain only where parts are missing. IISConfigSection
 * edits an IIS 6 MetaBase.xml document in either of two layouts: an attribute on an
 * IIsWebVirtualDir element named WebApp, or a Custom element with ID 6004 under an IIsConfigObject
 * for a WebApp location. Both change only the in-memory document, and IISConfigSection reports
 * through its result whether it added the header.
 */
using System;
using System.Xml;

namespace WebConfigModify
{
    public class WebServerSection : WebConfigSection
    {
        private XmlDocument m_xmlDoc;
        public WebServerSection(ref XmlDocument xmlDoc)
        {
            this.m_xmlDoc = xmlDoc;
        }

        public override String GetValue(ref XmlNode xmlNode, String strKey)
        {
            String strValue = "";
            return strValue;
        }

        /// <summary>
        /// Always returns false; Program calls SetTimeoutValue or CreateEmulateIE7Header instead.
        /// </summary>
        public override Boolean SetValue(String strKey, String strValue)
        {
            return false;
        }

        public Boolean SetTimeoutValue(String strSec)
        {
            // Only the first sessionState under a system.web element is edited. Without one,
            // nothing changes and false is returned.
            XmlNode sessionNode = this.m_xmlDoc.SelectSingleNode("//system.web/sessionState");
            if (null == sessionNode) {
                return false;
            }
            // A timeout attribute is added when the sessionState element lacks one. The value is
            // written exactly as given, with no numeric check.
            XmlAttribute timeoutAttr = sessionNode.Attributes["timeout"];
            if (null == timeoutAttr) {
                timeoutAttr = this.m_xmlDoc.CreateAttribute("timeout");
                sessionNode.Attributes.Append(timeoutAttr);
            }
            timeoutAttr.Value = strSec;
            return true;
        }
        public void CreateEmulateIE7Header()
        {
            // A missing system.webServer is appended to the document's root element. Each deeper
            // level is created under the one above only when its XPath finds nothing, so a second
            // run adds nothing new.
            XmlNode webServerNode = this.m_xmlDoc.SelectSingleNode("//system.webServer");
            if (webServerNode == null)
            {
                webServerNode = this.m_xmlDoc.CreateNode(XmlNodeType.Element, "system.webServer", null);
                this.m_xmlDoc.DocumentElement.AppendChild(webServerNode);
            }

            XmlNode httpProtocolNode = this.m_xmlDoc.SelectSingleNode("//system.webServer/httpProtocol");
            if (httpProtocolNode == null) {
                httpProtocolNode = this.m_xmlDoc.CreateNode(XmlNodeType.Element, "httpProtocol", null);
                webServerNode.AppendChild(httpProtocolNode); 
            }

            XmlNode customHeadersNode = 
                        this.m_xmlDoc.SelectSingleNode("//system.webServer/httpProtocol/customHeaders");
            if (customHeadersNode == null) {
                customHeadersNode = this.m_xmlDoc.CreateNode(XmlNodeType.Element, "customHeaders", null);
                httpProtocolNode.AppendChild(customHeadersNode);
            }

            XmlNode clearNode = this.m_xmlDoc.SelectSingleNode("//system.webServer/httpProtocol/customHeaders/clear");
            if (clearNode == null) {
                clearNode = this.m_xmlDoc.CreateNode(XmlNodeType.Element,"clear", null);
                // The clear element is placed first so that, under IIS configuration rules, it
                // drops inherited headers without removing headers listed in this element. On an
                // empty customHeaders, FirstChild is null, and InsertBefore with a null reference
                // appends.
                customHeadersNode.InsertBefore(clearNode, customHeadersNode.FirstChild);
            }

            // Existence is judged by the name attribute only, so an X-UA-Compatible entry that
            // holds another value is left as it is.
            XmlNode pXuaCompatibleNode = this.m_xmlDoc.SelectSingleNode("//system.webServer/httpProtocol/customHeaders/add[@name='X-UA-Compatible']");
            if (pXuaCompatibleNode == null) {
                pXuaCompatibleNode = this.m_xmlDoc.CreateNode(XmlNodeType.Element, "add", null);

                XmlAttribute nameAttr = this.m_xmlDoc.CreateAttribute("name");
                nameAttr.Value = "X-UA-Compatible";
                XmlAttribute valueAttr = this.m_xmlDoc.CreateAttribute("value");
                valueAttr.Value = "IE=EmulateIE7";

                pXuaCompatibleNode.Attributes.Append(nameAttr);
                pXuaCompatibleNode.Attributes.Append(valueAttr);

                customHeadersNode.AppendChild(pXuaCompatibleNode);    
            }
        }
    }

    public class IISConfigSection : WebConfigSection
    {
        private XmlDocument m_xmlDoc;
        /// <summary>
        /// The full header line that both schema branches search for and append.
        /// </summary>
        private string strEmulateIE7 = "X-UA-Compatible: IE=EmulateIE7";

        public IISConfigSection(ref XmlDocument xmlDoc)
        {
            this.m_xmlDoc = xmlDoc;
        }

        public override String GetValue(ref XmlNode xmlNode, String strKey)
        {
            String strValue = "";
            return strValue;
        }

        public override Boolean SetValue(String strKey, String strValue)
        {
            return false;
        }

        public Boolean CreateEmulateIE7HttpHeader()
        {
            // check metabase.xml schema first
            // 
            // search /LM/W3SVC/1/ROOT/WebApp
            // OLD schema: search path is: ../../MBProperty/IIsConfigObject[@Location="/LM/W3SVC/1/ROOT/WebApp"]/Custom[@Name="HttpCustomHeaders"]"
            // old schema answer:
            //   <Custom Name="HttpCustomHeaders" ID="6004" Value="X-Powered-By&#10;X-UA-Compatible: IE=EmulateIE7" Type="MULTISZ" UserType="IIS_MD_UT_FILE" Attributes="INHERIT" />"
            // new schema: search path is:
            // <IIsWebVirtualDir Location="/LM/W3SVC/1/Root/WebApp"                                 
            //                   AppFriendlyName="WebApp"                   
            //                   AccessSSLFlags="0"                         
            //                   AccessFlags="AccessWrite831C831C"          
            //                   HttpCustomHeaders="X-Powered-By: ASP.NET&#xD;&#xA;X-UA-Compatible: IE=EmulateIE7"
            //      />                                        


            XmlNamespaceManager nsmgr = new XmlNamespaceManager(m_xmlDoc.NameTable);
            // MetaBase.xml elements live in this namespace, so every XPath step needs the mxh
            // prefix to match.
            nsmgr.AddNamespace("mxh", "urn:microsoft-catalog:XML_Metabase_V64_0");

            Boolean blNewAppSchema = false;

            Boolean blHttpCustomHeadersIsFound = false;
            Boolean blEmulateIE7IsFound = false;
            int nChildNodeNumber = 0;

            XmlNodeList nl = m_xmlDoc.SelectNodes("/mxh:configuration/mxh:MBProperty/mxh:IIsWebVirtualDir", nsmgr);

            // find the new schema of typical metabase.xml
            // the key path is "/LM/W3SVC/1/ROOT/WebApp"
            for(int i=0; i < nl.Count; i++) {

                XmlNode xn = nl[i];

                if (xn.Attributes["AppFriendlyName"] != null) {

                    // Only the first IIsWebVirtualDir whose AppFriendlyName is exactly WebApp is
                    // handled; the loop breaks after it.
                    if (xn.Attributes["AppFriendlyName"].Value == "WebApp") {
                        string strNewHttpCustomHeadersValue = "";
                        XmlAttribute xmlHttpCustomHeader = m_xmlDoc.CreateAttribute("HttpCustomHeaders");

                        blNewAppSchema = true;
                        Console.WriteLine("Metabase.xml is NEW schema.");

                        if (xn.Attributes["HttpCustomHeaders"] == null)
                        {
                            // Without existing headers, the value starts with X-Powered-By:
                            // ASP.NET. Entries are separated by a newline and three tabs.
                            strNewHttpCustomHeadersValue = "X-Powered-By: ASP.NET\n\t\t\t" + strEmulateIE7;
                        }
                        else
                        {
                            // A value that already contains the full header line returns false,
                            // which the caller treats as nothing to save.
                            if (xn.Attributes["HttpCustomHeaders"].Value.IndexOf(strEmulateIE7) != -1)
                            {
                                Console.WriteLine("\"" + strEmulateIE7 + "\" exists, do nothing...\n");
                                return false;
                            }
                            else
                            {
                                strNewHttpCustomHeadersValue = xn.Attributes["HttpCustomHeaders"].Value + "\n\t\t\t" + strEmulateIE7;
                            }
                        }
                        xmlHttpCustomHeader.Value = strNewHttpCustomHeadersValue;
                        // Appending an attribute whose name is already present replaces the old
                        // HttpCustomHeaders attribute, so the result holds the old headers plus
                        // the new line.
                        xn.Attributes.Append(xmlHttpCustomHeader);
                        break;
                    }
                }
            }

            // If find and add the new schema of the metabase.xml
            if (blNewAppSchema == true) {
                // A new-schema match ends here. The old-schema search runs only when no WebApp
                // virtual directory was found.
                return true;
            }

            // Search the old schema of the metabase.xml file.
            Console.WriteLine("Metabase.xml is OLD schema.");

            // /LM/W3SVC/1/ROOT/WebApp
            nl = m_xmlDoc.SelectNodes("/mxh:configuration/mxh:MBProperty/mxh:IIsConfigObject", nsmgr);

            for (int i = 0; i < nl.Count; i++)
            {
                XmlNode xn = nl[i];
                if (xn.Attributes["Location"] == null)
                {
                    Console.WriteLine("Location == NULL");
                    continue;
                }
                String strLocation = xn.Attributes["Location"].Value;
                // This test is case-sensitive: /LM/W3SVC/1/ROOT/WebApp matches, but a location
                // ending in /Root/WebApp does not.
                if (strLocation.StartsWith("/LM/W3SVC")
                    && strLocation.EndsWith("/ROOT/WebApp"))
                {

                    // find the tag "HttpCustomHeaders, Value"
                    // X-UA-Compatible: IE=EmulateIE7
                    nChildNodeNumber = 0;
                    // ChildNodes returns null for an index past the end, which ends the scan.
                    // Breaking on a match leaves nChildNodeNumber pointing at the Custom node that
                    // the append branch below reuses.
                    while (xn.HasChildNodes && xn.ChildNodes[nChildNodeNumber] != null)
                    {

                        if (xn.ChildNodes[nChildNodeNumber] != null &&
                            xn.ChildNodes[nChildNodeNumber].Attributes["Name"] != null &&
                            xn.ChildNodes[nChildNodeNumber].Attributes["ID"] != null &&
                            xn.ChildNodes[nChildNodeNumber].Attributes["Name"].Value == "HttpCustomHeaders" &&
                            xn.ChildNodes[nChildNodeNumber].Attributes["ID"].Value == "6004"
                           )
                        {
                            string strNewHttpCustomHeadersValue = xn.ChildNodes[nChildNodeNumber].Attributes["Value"].Value;

                            blHttpCustomHeadersIsFound = true;

                            // before changing, check if it is need or not
                            // 
                            if (strNewHttpCustomHeadersValue.IndexOf("X-UA-Compatible") != -1 &&
                                strNewHttpCustomHeadersValue.IndexOf("IE=EmulateIE7") != -1)
                            {
                                // Unlike the new-schema branch, the two parts are checked
                                // separately here, so any value that names both counts as present.
                                blEmulateIE7IsFound = true;
                                break;
                            }

                            break;
                        }

                        nChildNodeNumber++;
                    }

                    // if the X-UA...header is found, skip the step...
                    if (blEmulateIE7IsFound == true)
                    {
                        Console.WriteLine("\"" + strEmulateIE7 + "\" exists, do nothing...\n");
                        return false;
                    }

                    // if the header is not found, add it into the HTTP-custom header of the metabase.xml file.
                    if (blHttpCustomHeadersIsFound == false)
                    {
                        // We can't find the "HttpCustomHeaders.....id:6004" item in the metabase.xml file.
                        // Add a new tag into the location.
                        XmlNode xmlCustomNode =
                            m_xmlDoc.CreateNode(XmlNodeType.Element, "Custom", "urn:microsoft-catalog:XML_Metabase_V64_0");

                        // Builds a new Custom node with the six attributes shown in the old-schema
                        // sample above. Its value holds X-Powered-By: ASP.NET and the new header,
                        // separated by a newline and two tabs.
                        XmlAttribute[] xmlAttr = new XmlAttribute[6];

                        xmlAttr[0] = m_xmlDoc.CreateAttribute("Name");
                        xmlAttr[0].Value = "HttpCustomHeaders";
                        xmlAttr[1] = m_xmlDoc.CreateAttribute("ID");
                        xmlAttr[1].Value = "6004";
                        xmlAttr[2] = m_xmlDoc.CreateAttribute("Value");
                        xmlAttr[2].Value = "X-Powered-By: ASP.NET\n" +
                                           "\t\t" +
                                           strEmulateIE7;
                        xmlAttr[3] = m_xmlDoc.CreateAttribute("Type");
                        xmlAttr[3].Value = "MULTISZ";
                        xmlAttr[4] = m_xmlDoc.CreateAttribute("UserType");
                        xmlAttr[4].Value = "IIS_MD_UT_FILE";
                        xmlAttr[5] = m_xmlDoc.CreateAttribute("Attributes");
                        xmlAttr[5].Value = "INHERIT";


                        for (int j = 0; j < 6; j++)
                        {
                            xmlCustomNode.Attributes.Append(xmlAttr[j]);
                        }

                        // The node is appended to the matching IIsConfigObject, and the break then
                        // ends the outer loop, so only the first matching location is changed.
                        xn.AppendChild(xmlCustomNode);

                        break;
                    }

                    // We have fount HttpCustomHeaders-ID:6004 , but the headers field don't have "X-UA-Compatible: IE=EmulateIE7" string.
                    // Add it into...
                    if ((blHttpCustomHeadersIsFound == true) && (blEmulateIE7IsFound == false))
                    {
                        // nChildNodeNumber still indexes the found Custom node because the scan
                        // broke without advancing.
                        XmlAttribute xmlHttpHeader = xn.ChildNodes[nChildNodeNumber].Attributes["Value"];
                                                
                        xmlHttpHeader.Value = xmlHttpHeader.Value + "\n" +
                                                        "\t\t" +
                                                        strEmulateIE7;

                        break;
                    }

                }
            }
            // Also reached when no location matched, so true does not by itself show that the
            // document changed. On true, the caller backs up and rewrites the metabase.
            return true;
        }
    }
}
