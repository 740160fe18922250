/*
 * Edits an XML file in memory. Load parses the file named by ConfigFile, while FindAndReplace sets
 * a node's text and AddElement appends a parsed fragment under a node. Both editors load the file
 * on first use. Each change sets a modified flag, and both Save overloads write only when that
 * flag is set.
 */
using System;
using System.Xml;

namespace ProductXmlMerger
{
    class ConfigUpdator
    {
        private string configFile_;
        private XmlDocument xmlDoc_;
        private bool modified_;

        public ConfigUpdator()
        {

        }

        public string ConfigFile
        {
            get { return configFile_; }
            set { configFile_ = value; }
        }

        public bool IsModified
        {
            get { return modified_; }
        }

        public void Load()
        {
            if (!string.IsNullOrEmpty(ConfigFile))
            {
                xmlDoc_ = new XmlDocument();
                xmlDoc_.Load(ConfigFile);
            }
        }

        public bool FindAndReplace(string xpath, string value)
        {
            if(xmlDoc_ == null)
            {
                Load();
            }

            bool found = false;
            // SelectSingleNode returns the first match in document order, so only that node's text
            // is replaced even when the XPath matches several nodes.
            XmlNode node = xmlDoc_.SelectSingleNode(xpath);
            if (node != null)
            {
                node.InnerText = value;
                modified_ = true;
                found = true;
            }
            else
            {
                Console.WriteLine("XPath({0}) cannot be found.", xpath);
            }

            return found;
        }

        public void AddElement(string xpath, string addedElement)
        {
            if (xmlDoc_ == null)
            {
                Load();
            }

            XmlNode node = xmlDoc_.SelectSingleNode(xpath);
            if (node != null)
            {
                XmlDocument tempXmlDoc = new XmlDocument();
                tempXmlDoc.LoadXml(addedElement);

                // Skips the fragment when its serialized XML already appears inside the target
                // node's inner XML, so repeated calls with the same fragment append it only once.
                if (!node.InnerXml.Contains(tempXmlDoc.InnerXml))
                {
                    node.AppendChild(xmlDoc_.ImportNode(tempXmlDoc.DocumentElement, true));
                    modified_ = true;
                }
            }
        }

        public void Save()
        {
            // Neither overload clears the modified flag after writing.
            if (xmlDoc_ != null && modified_)
            {
                xmlDoc_.Save(configFile_);
            }
        }

        public void Save(string outputFile)
        {
            if (xmlDoc_ != null && modified_ && !string.IsNullOrEmpty(outputFile))
            {
                xmlDoc_.Save(outputFile);
            }
        }
    }
}
