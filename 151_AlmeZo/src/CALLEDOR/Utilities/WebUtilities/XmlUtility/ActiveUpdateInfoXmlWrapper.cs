/*
 * Loads an ActiveUpdateInfo XML file into an XmlQuery, reloads it after the file changes, and maps
 * a component type and numeric value to the component's StrMapId attribute.
 */
using System;
using System.IO;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility
{
    public class ActiveUpdateInfoXmlWrapper : XmlWrapper
    {
        /// <summary>
        /// Drops the current query and change binding first, then parses the file and binds
        /// FileChange to it. A parse failure propagates to the caller and leaves no query loaded.
        /// </summary>
        public override bool LoadFromFile(string Filename)
        {
            ClearResource();
            m_xmlQuery = new Utilities.XmlUtility.XmlQuery(Filename);
            BindFileChangeEvent(Filename, new FileWatcherClass.FileChange(FileChange));
            return true;
        }

        public override void ClearResource()
        {
            ClearEventResource();
            m_xmlQuery = null;
        }

        public string GetStrMapIdByComponentTypeValue(string ComponentType, int ComponentValue)
        {
            // Stays null when nothing is loaded or no component matches; if several StrMapId
            // attributes match, the last one visited wins.
            String Return = null;
            if (m_xmlQuery != null)
            {
                Utilities.XmlUtility.XmlQuery.EvalString handleName = delegate(string Name)
                {
                    Return = Name;
                };
                String xPath = FormatXPathString(ComponentType, ComponentValue);
                m_xmlQuery.Select(m_xmlQuery.Select(xPath), "@StrMapId", handleName);
                
            }

            return Return;
        }

        private String FormatXPathString(string ComponentType, int HexNumber)
        {
            // The value is written as eight hex digits, then with a 0x prefix, then as its low
            // half. For 26 that gives 0000001A, 0x0000001A and 001A, so the XPath union matches a
            // Value attribute stored in any of those forms.
            String Str = String.Format("{0:X8}", HexNumber);
            String Str0xValue = String.Format("0x{0}", Str);
            String StrSubValue = Str.Substring(Str.Length / 2);
            return String.Format("/ActiveUpdateInfo/Component[@Type='{0}' and @Value='{1}'] | /ActiveUpdateInfo/Component[@Type='{0}' and @Value='{2}'] | /ActiveUpdateInfo/Component[@Type='{0}' and @Value='{3}']", ComponentType, Str, Str0xValue, StrSubValue);
        }
        private void FileChange(object sender, FileSystemEventArgs e)
        {
            try
            {
                // Waits a second before reloading, then calls LoadFromFile, which binds a fresh
                // handler; any error here is only logged.
                System.Threading.Thread.Sleep(1000);
                log.DebugFormat(">>>>FileChange_{0}:{1}, {2}",
                    GetHashCode(),
                    e.ChangeType.ToString(),
                    e.FullPath);
                LoadFromFile(e.FullPath);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("FileChange: Exception: {0}",
                    ex.ToString());
            }
        }
    }
}
