/*
 * Edits an XML config file in memory and writes it back only when something changed. The document
 * is loaded lazily: FindAndReplace and AddElement call Load on first use, so ConfigFile must be
 * set before either is called. FindAndReplace overwrites the inner text of the first node an XPath
 * selects. AddElement parses an XML fragment and appends it under the first matched node unless
 * its markup is already there. Both set the modified flag, which Save checks before writing to
 * ConfigFile or to a given path.
 */
using System;
using System.Xml;

namespace ConfigUpdateTool
{
    class ConfigUpdator
    {
        string configFile_;
        XmlDocument xmlDoc_;
        bool modified_;    //ONLY indicate whether the xmlDoc is different from the one in file. It doesn't mean anything when xmlDoc_ is null

        public string ConfigFile 
        {
            get
            {
                return configFile_;
            }
            set
            {
                configFile_ = value;
            }
        }

        public bool IsModified
        {
            get
            {
                return modified_;
            }
        }

        public ConfigUpdator()
        {
        }

        //load the file content
        public void Load()
        {
            //load xml doc OnDemand
            if (ConfigFile != String.Empty)
            {
                xmlDoc_ = new XmlDocument();
                // Turns off external resolution, so DTDs or entities referenced by the file are
                // not fetched while loading.
                xmlDoc_.XmlResolver = null;
                xmlDoc_.Load(ConfigFile);
            }
        }

        //return true if any possible match
        public bool FindAndReplace(string xpath, string value)
        {
            //load xml doc OnDemand
            if (xmlDoc_ == null)
            {
                Load();
            }

            bool bFound = false;
            //Match Node against XPath
            XmlNode matchedNode = xmlDoc_.SelectSingleNode(xpath);
            if (matchedNode != null)
            {
                //assign value to inner text
                matchedNode.InnerText = value;

                modified_ = true;
                bFound = true;
            }
            else
            {
                Console.WriteLine("XPath({0}) cannot be found.", xpath);
            }

            return bFound;
        }

        public void AddElement(string xpath, string addedElement)
        {
            //load xml doc OnDemand
            if (xmlDoc_ == null)
            {
                Load();
            }

            XmlNode matchedNode = xmlDoc_.SelectSingleNode(xpath);
            if (matchedNode != null)
            {
                XmlDocument addedDoc = new XmlDocument();
                addedDoc.XmlResolver = null;
                addedDoc.LoadXml(addedElement);

                // This is a plain substring test on the markup. If the fragment's XML, such as
                // <add key="a"/>, already appears anywhere in the node's inner XML, nothing is
                // appended and modified_ is left as it was.
                if (!(matchedNode.InnerXml).Contains(addedDoc.InnerXml))
                {
                    matchedNode.AppendChild(xmlDoc_.ImportNode(addedDoc.DocumentElement, true));
                    modified_ = true;
                }
            }
        }

        //save 
        public void Save()
        {
            if (xmlDoc_ != null && modified_)
            {
                xmlDoc_.Save(configFile_);
            }
        }

        public void Save(string outputFile)
        {
            if (xmlDoc_ != null && modified_ && outputFile != String.Empty)
            {
                xmlDoc_.Save(outputFile);
            }
        }

    }
}
