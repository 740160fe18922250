/*
 * Changes IIS settings for an ASP.NET application in two ways. The first works through the IIS
 * metabase with DirectoryEntry, on the ScriptMaps of the WebApp folder under the site id read from
 * the registry. The second loads a web.config-style XML file, edits it in memory through XPath
 * selections and XmlNode calls, and writes it back to the same path. Each XML method opens and
 * parses the file on its own, so calls are independent, and each one sees whatever an earlier call
 * wrote. Small registry helpers supply the IIS major version, the .NET install root and the site
 * id.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.DirectoryServices;
using Microsoft.Win32;


namespace RestfulServiceSetupUtility.NET
{
    internal class IISRestfulServiceHelper
    {
        
        /// <summary>
        /// Clears every entry of the ScriptMaps property on the WebApp folder of the configured
        /// site and commits at once. This removes the wildcard map that SetWildcardApplicationMaps
        /// appends, along with any other map set at that level.
        /// </summary>
        public static void RevertToParentHandlerMapping()
        {
            string strWebSite = GetWebSite();
            DirectoryEntry baseDirectory = new DirectoryEntry(string.Format("IIS://localhost/W3SVC/{0}/Root/WebApp", strWebSite));
            baseDirectory.Properties["ScriptMaps"].Clear();
            baseDirectory.CommitChanges();
        }


        /// <summary>
        /// Converts the registry value to an int by formatting it as text and then parsing it, so a
        /// stored 7 becomes "7" and then 7.
        /// </summary>
        public static int GetIISMajorVersion()
        {
            // GetValue returns the default "6" when the value is absent, but null when the key
            // itself is absent, which the ?? below covers. A non-numeric value makes int.Parse
            // throw FormatException.
            object oVersion = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\InetStp", "MajorVersion", "6");
            return int.Parse(string.Format("{0}", oVersion ?? "6"));
        }


        public static string GetDotNetInstallPath()
        {
            // The default path is returned only when the key exists without an InstallRoot value.
            // The result is the raw registry text, and nothing checks that the folder exists.
            return Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\.NETFramework", "InstallRoot", @"C:\Windows\Microsoft.NET\Framework").ToString();
        }


        public static string GetWebSite()
        {            
            return (Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\AlmeZo\\TVCS", "WebSite", "1") ?? "1").ToString();            
        }

        
        /// <summary>
        /// Adds an add element under system.web/httpHandlers with verb "*", the given path and
        /// type, and validate "false". This happens only when no add with the same path exists
        /// there. An existing entry is left as it is, even if its type differs, and the file is
        /// rewritten only when an entry is added.
        /// </summary>
        public static void SetHttpHandler(string strFullFileName, string strPath, string strType)
        {
            // The read stream grants write sharing, so the XmlTextWriter below can reopen and
            // overwrite this same file while the reader is still open. Load has already read the
            // whole file into memory by then.
            using (StreamReader reader = new StreamReader(new FileStream(strFullFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                // strPath is placed inside double quotes in the XPath, so it must not itself
                // contain a double quote. For example, "*.rest" selects add[@path="*.rest"].
                string xPathString = string.Format("/configuration/system.web/httpHandlers/add[@path=\"{0}\"]", strPath);
                
                XmlDocument xmlDoc = new XmlDocument();                

                xmlDoc.Load(reader);

                XPathNavigator xNav = xmlDoc.CreateNavigator();
                XPathNodeIterator xNodeIterator = xNav.Select(xPathString);

                if (!xNodeIterator.MoveNext())
                {
                    // If the httpHandlers element is missing, nothing is created and the file is
                    // left untouched.
                    xNodeIterator = xNav.Select("/configuration/system.web/httpHandlers");

                    if (xNodeIterator.MoveNext())
                    {
                        // IHasXmlNode yields the XmlNode behind the navigator's position, so it
                        // can be changed with the DOM calls that follow.
                        XmlNode mainNode = ((IHasXmlNode)xNodeIterator.Current).GetNode();

                        XmlNode handlerNode = xmlDoc.CreateNode(XmlNodeType.Element, "add", null);                        

                        XmlNode verbNode = xmlDoc.CreateNode(XmlNodeType.Attribute, "verb", null);
                        verbNode.Value = "*";
                        handlerNode.Attributes.SetNamedItem(verbNode);

                        XmlNode pathNode = xmlDoc.CreateNode(XmlNodeType.Attribute, "path", null);
                        pathNode.Value = strPath;
                        handlerNode.Attributes.SetNamedItem(pathNode);

                        XmlNode typeNode = xmlDoc.CreateNode(XmlNodeType.Attribute, "type", null);
                        typeNode.Value = strType;
                        handlerNode.Attributes.SetNamedItem(typeNode);

                        XmlNode validateNode = xmlDoc.CreateNode(XmlNodeType.Attribute, "validate", null);
                        validateNode.Value = "false";
                        handlerNode.Attributes.SetNamedItem(validateNode);

                        mainNode.AppendChild(handlerNode);

                        // Truncates strFullFileName and writes the whole document back to it with
                        // indentation.
                        XmlTextWriter writer = new XmlTextWriter(strFullFileName, null);
                        writer.Formatting = Formatting.Indented;                        
                        xmlDoc.WriteTo(writer);
                        
                        writer.Flush();
                        writer.Close();
                    }
                }
            }
        }

        
        /// <summary>
        /// Replaces the system.webServer handler for strPath. It deletes the first add with that
        /// path, then appends a new add carrying the given name and type, verb "*", resourceType
        /// "Unspecified" and a fixed preCondition. The handlers element is created if it is
        /// missing.
        /// </summary>
        public static void SetHandler(string strFullFileName, string strName, string strPath, string strType)
        {
            using (StreamReader reader = new StreamReader(new FileStream(strFullFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                string xPathString = string.Format("/configuration/system.webServer/handlers/add[@path=\"{0}\"]", strPath);
                
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(reader);

                XPathNavigator xNav = xmlDoc.CreateNavigator();
                XPathNodeIterator xNodeIterator = xNav.Select(xPathString);

                bool bNodeCreated = false;

                // MoveNext runs once, so only the first matching add is deleted, and a second add
                // with the same path stays.
                if (xNodeIterator.MoveNext())
                {
                    xNodeIterator.Current.DeleteSelf();
                }

                // Without a system.webServer element, the deletion above stays in memory only and
                // the file is not written.
                xNodeIterator = xNav.Select("/configuration/system.webServer");

                if (xNodeIterator.MoveNext())
                {
                    XmlNode mainNode = ((IHasXmlNode)xNodeIterator.Current).GetNode();

                    XmlNode handlerNode = null;
                    XPathNodeIterator xHandlerNodeIterator = xNav.Select("/configuration/system.webServer/handlers");
                
                    if (!xHandlerNodeIterator.MoveNext())
                    {
                        handlerNode = xmlDoc.CreateNode(XmlNodeType.Element, "handlers", null);
                    }
                    else
                    {
                        handlerNode = ((IHasXmlNode)xHandlerNodeIterator.Current).GetNode();
                        // The flag is true when handlers was already in the tree. Appending that
                        // element again would move it to the end of system.webServer, so only a
                        // newly created handlers element is appended below.
                        bNodeCreated = true;
                    }

                    XmlNode childNode = xmlDoc.CreateNode(XmlNodeType.Element, "add", null);
                    
                    XmlNode nameNode = xmlDoc.CreateNode(XmlNodeType.Attribute, "name", null);
                    nameNode.Value = strName;
                    childNode.Attributes.SetNamedItem(nameNode);

                    XmlNode pathNode = xmlDoc.CreateNode(XmlNodeType.Attribute, "path", null);
                    pathNode.Value = strPath;
                    childNode.Attributes.SetNamedItem(pathNode);

                    XmlNode verbNode = xmlDoc.CreateNode(XmlNodeType.Attribute, "verb", null);
                    verbNode.Value = "*";
                    childNode.Attributes.SetNamedItem(verbNode);

                    XmlNode resourceTypeNode = xmlDoc.CreateNode(XmlNodeType.Attribute, "resourceType", null);
                    resourceTypeNode.Value = "Unspecified";
                    childNode.Attributes.SetNamedItem(resourceTypeNode);

                    

                    XmlNode typeNode = xmlDoc.CreateNode(XmlNodeType.Attribute, "type", null);
                    typeNode.Value = strType;
                    childNode.Attributes.SetNamedItem(typeNode);

                    XmlNode preConditionNode = xmlDoc.CreateNode(XmlNodeType.Attribute, "preCondition", null);
                    // The preCondition is fixed rather than passed in, so every entry written here
                    // is limited to integrated mode on runtime v4.0.
                    preConditionNode.Value = "integratedMode,runtimeVersionv4.0";
                    childNode.Attributes.SetNamedItem(preConditionNode);                                                            

                    // The new add goes after every existing child of handlers, including remove
                    // elements written by SetRemoveHandler.
                    handlerNode.AppendChild(childNode);

                    if (!bNodeCreated)
                    {
                        mainNode.AppendChild(handlerNode);
                    }                    

                    XmlTextWriter writer = new XmlTextWriter(strFullFileName, null);
                    writer.Formatting = Formatting.Indented;
                    xmlDoc.WriteTo(writer);

                    writer.Flush();
                    writer.Close();
                }
            }
        }


        /// <summary>
        /// Writes a remove element for strName into system.webServer/handlers, after first deleting
        /// the first add with that same name. Called after SetHandler with the same name, it
        /// deletes the add SetHandler wrote, so for one name the remove must be written first. No
        /// check is made for an existing remove, so repeated calls add duplicates.
        /// </summary>
        public static void SetRemoveHandler(string strFullFileName, string strName)
        {
            using (StreamReader reader = new StreamReader(new FileStream(strFullFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                string xPathString = string.Format("/configuration/system.webServer/handlers/add[@name=\"{0}\"]", strName);

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(reader);

                XPathNavigator xNav = xmlDoc.CreateNavigator();
                XPathNodeIterator xNodeIterator = xNav.Select(xPathString);

                bool bNodeCreated = false;

                if (xNodeIterator.MoveNext())
                {
                    xNodeIterator.Current.DeleteSelf();
                }
                
                // As in SetHandler, a missing system.webServer leaves the file unchanged, even if
                // an add was deleted above.
                xNodeIterator = xNav.Select("/configuration/system.webServer");
                
                if (xNodeIterator.MoveNext())
                {
                    XmlNode mainNode = ((IHasXmlNode)xNodeIterator.Current).GetNode();
                    
                    XmlNode handlerNode = null;
                    XPathNodeIterator xHandlerNodeIterator = xNav.Select("/configuration/system.webServer/handlers");
                
                    if (!xHandlerNodeIterator.MoveNext())
                    {
                        handlerNode = xmlDoc.CreateNode(XmlNodeType.Element, "handlers", null);
                    }
                    else
                    {
                        handlerNode = ((IHasXmlNode)xHandlerNodeIterator.Current).GetNode();
                        // Only a handlers element created just above is appended to
                        // system.webServer, which keeps an existing one in its place.
                        bNodeCreated = true;
                    }

                    XmlNode childNode = xmlDoc.CreateNode(XmlNodeType.Element, "remove", null);
                    
                    XmlNode nameNode = xmlDoc.CreateNode(XmlNodeType.Attribute, "name", null);
                    nameNode.Value = strName;
                    childNode.Attributes.SetNamedItem(nameNode);                                      

                    handlerNode.AppendChild(childNode);

                    if (!bNodeCreated)
                    {
                        mainNode.AppendChild(handlerNode);
                    }

                    XmlTextWriter writer = new XmlTextWriter(strFullFileName, null);
                    writer.Formatting = Formatting.Indented;
                    xmlDoc.WriteTo(writer);

                    writer.Flush();
                    writer.Close();
                }
            }
        }


        /// <summary>
        /// Appends a wildcard script map to the ScriptMaps of the WebApp folder. The entry reads as
        /// extension "*", the v4.0.30319 aspnet_isapi.dll, flags 0 and verbs All. Nothing checks
        /// for an existing copy, so each call adds another entry, and RevertToParentHandlerMapping
        /// clears them all.
        /// </summary>
        public static void SetWildcardApplicationMaps()
        {
            string strWebSite = GetWebSite();
            DirectoryEntry baseDirectory = new DirectoryEntry(string.Format("IIS://localhost/W3SVC/{0}/Root/WebApp", strWebSite));
            baseDirectory.Properties["ScriptMaps"].Add("*,%Windir%\\Microsoft.NET\\Framework\\v4.0.30319\\aspnet_isapi.dll,0,All");
            baseDirectory.CommitChanges();
        }


        public static void SetISS7PlusHTTPErrorsPerLocation(string strFullFileName,
                                                            string strLocationPath,
                                                            string strHttpErrorsAttributeName,
                                                            string strHttpErrorsAttributeValue)
        {
            using (StreamReader reader = new StreamReader(new FileStream(strFullFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                bool bConfigurationChanged = false;

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(reader);
                // 1. Check for or add a location. 					  
                string strLocationXPath = string.Format("/configuration/location[@path=\"{0}\"]", strLocationPath);
                
                // The location is matched by exact path text, and if several share it, the later
                // steps use the first. A document without a configuration root gets nothing added
                // here, and the later steps then find nothing either.
                if (!xmlDoc.CreateNavigator().Select(strLocationXPath).MoveNext())
                {
                    XPathNodeIterator xNodeIterator = xmlDoc.CreateNavigator().Select("/configuration");
                    // Add under configuration node.
                    if (xNodeIterator.MoveNext())
                    {
                        XmlNode mainNode = ((IHasXmlNode)xNodeIterator.Current).GetNode();
                        XmlNode locationNode = xmlDoc.CreateNode(XmlNodeType.Element, "location", null);
                        XmlNode pathNode = xmlDoc.CreateNode(XmlNodeType.Attribute, "path", null);
                        pathNode.Value = strLocationPath;
                        locationNode.Attributes.SetNamedItem(pathNode);
                        mainNode.AppendChild(locationNode);                        
                        bConfigurationChanged = true;
                    }
                }

                // 2. Check for or add a system.WebServer node, within the location node, if missing.    
                string strSysWebServerXPath = string.Format("/configuration/location[@path=\"{0}\"]/system.webServer", strLocationPath);
                
                // The location is looked up again rather than reused, so a location added in step
                // 1 is found the same way as one that already existed.
                if (!xmlDoc.CreateNavigator().Select(strSysWebServerXPath).MoveNext())
                {
                    XPathNodeIterator xNodeIterator = xmlDoc.CreateNavigator().Select(strLocationXPath);
                    // Add under location node.
                    if (xNodeIterator.MoveNext())
                    {
                        XmlNode mainNode = ((IHasXmlNode)xNodeIterator.Current).GetNode();
                        XmlNode sysWebServerNode = xmlDoc.CreateNode(XmlNodeType.Element, "system.webServer", null);
                        mainNode.AppendChild(sysWebServerNode);                        
                        bConfigurationChanged = true;
                    }
                }

                // 3. Check for or add an httpErrors node, within the system.WebServer node, if needed.               
                string strHTTPErrRootXPath = string.Format("/configuration/location[@path=\"{0}\"]/system.webServer/httpErrors", strLocationPath);               

                if (!xmlDoc.CreateNavigator().Select(strHTTPErrRootXPath).MoveNext())
                {
                    XPathNodeIterator xNodeIterator = xmlDoc.CreateNavigator().Select(strSysWebServerXPath);
                    // Add under system.webServer node.
                    if (xNodeIterator.MoveNext())
                    {
                        XmlNode mainNode = ((IHasXmlNode)xNodeIterator.Current).GetNode();
                        XmlNode httpErrRootNode = xmlDoc.CreateNode(XmlNodeType.Element, "httpErrors", null);
                        mainNode.AppendChild(httpErrRootNode);
                        bConfigurationChanged = true;
                    }
                }

                // 4. Add or change the attribute, if needed.                
                XPathNodeIterator xFinalNodeIterator = xmlDoc.CreateNavigator().Select(strHTTPErrRootXPath);
                // Selecting again here picks up an httpErrors element added in step 3 as well as
                // one that was already present.
                if (xFinalNodeIterator.MoveNext())
                {
                    XmlNode mainNode = ((IHasXmlNode)xFinalNodeIterator.Current).GetNode();
                    XmlNode httpErrorsAttribute = mainNode.Attributes.GetNamedItem(strHttpErrorsAttributeName);

                    if (httpErrorsAttribute != null)
                    {
                        // The comparison ignores case, so an existing value "detailed" counts as
                        // equal to a requested "Detailed" and causes no change.
                        if (string.Compare(httpErrorsAttribute.Value, strHttpErrorsAttributeValue, true) != 0)
                        {
                            httpErrorsAttribute.Value = strHttpErrorsAttributeValue;
                            bConfigurationChanged = true;
                        }
                    }
                    else
                    {
                        // A missing attribute is created under the given name with the requested
                        // value, and this always marks the configuration as changed.
                        XmlNode strHTTPErrorAttributeNode = xmlDoc.CreateNode(XmlNodeType.Attribute, strHttpErrorsAttributeName, null);
                        strHTTPErrorAttributeNode.Value = strHttpErrorsAttributeValue;
                        mainNode.Attributes.SetNamedItem(strHTTPErrorAttributeNode);
                        bConfigurationChanged = true;
                    }
                }

                // Save configuration to file.                
                if (bConfigurationChanged)
                {
                    // The outer reader is still open at this point, which the write sharing on its
                    // stream allows. Here the writer is also disposed by using, after the explicit
                    // Flush and Close.
                    using (XmlTextWriter writer = new XmlTextWriter(strFullFileName, null))
                    {
                        writer.Formatting = Formatting.Indented;
                        xmlDoc.WriteTo(writer);
                        writer.Flush();
                        writer.Close();                           
                    }
                }                              
            } 
        }
    }
}
