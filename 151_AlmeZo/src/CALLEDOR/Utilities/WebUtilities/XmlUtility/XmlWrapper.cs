using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using log4net;
using AlmeZo.CALLEDOR.Utilities.XmlUtility;
using Microsoft.Win32;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility
{
    // XmlWrapper, SystemConfigurationXmlWrapper, StringTableXmlWrapper and XmlResourceManager are
    // declared in no part: written from their callers across the parts, with only the members
    // they call.

    /// <summary>Base of the product's XML resource wrappers: an XPath query over one file, reloaded when the file changes.</summary>
    public abstract class XmlWrapper
    {
        protected static readonly ILog log = LogManager.GetLogger(typeof(XmlWrapper));
        protected XmlQuery m_xmlQuery;
        private FileWatcherClass m_fileWatcher;

        public abstract bool LoadFromFile(string Filename);
        public abstract void ClearResource();

        protected void BindFileChangeEvent(string Filename, FileWatcherClass.FileChange handler)
        {
            m_fileWatcher = new FileWatcherClass(Filename);
            m_fileWatcher.OnFileChange += handler;
        }

        protected void ClearEventResource()
        {
            if (m_fileWatcher != null)
            {
                m_fileWatcher.ClearEventResource();
                m_fileWatcher = null;
            }
        }

        /// <summary>The product's folder (HKLM\SOFTWARE\AlmeZo\TVCS HomeDirectory); relative file names are taken from there.</summary>
        protected static string FullPath(string Filename)
        {
            string home = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\AlmeZo\\TVCS", "HomeDirectory", "") as string ?? "";
            return Path.IsPathRooted(Filename) ? Filename : Path.Combine(home, Filename);
        }

        protected static string Literal(string value)
        {
            if (value == null) return "''";
            if (value.IndexOf('\'') < 0) return "'" + value + "'";
            if (value.IndexOf('"') < 0) return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        protected string GetFirst(string xpath)
        {
            if (m_xmlQuery == null) return null;
            XPathNodeIterator it = m_xmlQuery.Select(xpath);
            return it.MoveNext() ? it.Current.Value : null;
        }
    }

    /// <summary>SystemConfiguration.xml: &lt;Document&gt;&lt;MSG&gt;&lt;P Name="m_x" Value="v"/&gt;...</summary>
    public class SystemConfigurationXmlWrapper : XmlWrapper
    {
        private string m_fileName;

        public static string DefaultPath
        {
            get { return FullPath("SystemConfiguration.xml"); }
        }

        public SystemConfigurationXmlWrapper()
        {
        }

        /// <summary>Loads the default file (callers name the flag autoReload).</summary>
        public SystemConfigurationXmlWrapper(bool autoReload)
        {
            if (autoReload)
                LoadFromFile();
        }

        public bool LoadFromFile()
        {
            return LoadFromFile(string.Empty);
        }

        /// <summary>An empty name loads DefaultPath.</summary>
        public override bool LoadFromFile(string Filename)
        {
            m_fileName = string.IsNullOrEmpty(Filename) ? DefaultPath : FullPath(Filename);
            m_xmlQuery = new XmlQuery(m_fileName);
            return true;
        }

        public override void ClearResource()
        {
            m_xmlQuery = null;
        }

        /// <summary>The Value of the P element of that Name, or an empty string.</summary>
        public string GetValueByParameterName(string name)
        {
            return GetFirst("/Document/MSG/P[@Name=" + Literal(name) + "]/@Value") ?? string.Empty;
        }

        public uint GetUInt32ByParameterName(string name)
        {
            uint value;
            return uint.TryParse(GetValueByParameterName(name), out value) ? value : 0;
        }

        /// <summary>Writes the value into the file (a new P in the first MSG when the name is not there) and reloads.</summary>
        public void SetValueByName(string name, string value)
        {
            XmlDocument doc = new XmlDocument { XmlResolver = null };
            doc.Load(m_fileName);
            XmlElement p = (XmlElement)doc.SelectSingleNode("/Document/MSG/P[@Name=" + Literal(name) + "]");
            if (p == null)
            {
                p = doc.CreateElement("P");
                p.SetAttribute("Name", name);
                doc.SelectSingleNode("/Document/MSG").AppendChild(p);
            }
            p.SetAttribute("Value", value);
            doc.Save(m_fileName);
            m_xmlQuery = new XmlQuery(m_fileName);
        }
    }

    /// <summary>StringTable.xml: StringTables/Language[@Type]/Category[@Type]/StringTable[@Name]/String[@ID, @DisplayName].</summary>
    public class StringTableXmlWrapper : XmlWrapper
    {
        private readonly string m_language;

        public StringTableXmlWrapper() : this("en_US")
        {
        }

        public StringTableXmlWrapper(string language)
        {
            m_language = string.IsNullOrEmpty(language) ? "en_US" : language;
        }

        public override bool LoadFromFile(string Filename)
        {
            ClearResource();
            string file = FullPath(Filename);
            m_xmlQuery = new XmlQuery(file);
            BindFileChangeEvent(file, FileChange);
            return true;
        }

        public override void ClearResource()
        {
            ClearEventResource();
            m_xmlQuery = null;
        }

        public string GetDisplayNameByID(string id, string category, string tableName)
        {
            return GetDisplayNameByID(id, category, tableName, m_language);
        }

        /// <summary>The DisplayName of the string, or null when the language, table or id is not there.</summary>
        public string GetDisplayNameByID(string id, string category, string tableName, string language)
        {
            return GetFirst(string.Format("/StringTables/Language[@Type={0}]/Category[@Type={1}]/StringTable[@Name={2}]/String[@ID={3}]/@DisplayName",
                Literal(language), Literal(category), Literal(tableName), Literal(id)));
        }

        /// <summary>ID to DisplayName of every string of that table in the wrapper's language.</summary>
        public Dictionary<string, string> GetIdDisplayNameByTableName(string tableName)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            if (m_xmlQuery != null)
            {
                XPathNodeIterator it = m_xmlQuery.Select(string.Format("/StringTables/Language[@Type={0}]/Category/StringTable[@Name={1}]/String", Literal(m_language), Literal(tableName)));
                while (it.MoveNext())
                    result[it.Current.GetAttribute("ID", "")] = it.Current.GetAttribute("DisplayName", "");
            }
            return result;
        }

        private void FileChange(object sender, FileSystemEventArgs e)
        {
            try
            {
                System.Threading.Thread.Sleep(1000);
                LoadFromFile(e.FullPath);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("FileChange: Exception: {0}", ex.ToString());
            }
        }
    }

    /// <summary>One loaded wrapper per file (and language), shared by every caller; null when the file can't be loaded (callers test for it).</summary>
    public static class XmlResourceManager
    {
        private static readonly ILog s_log = LogManager.GetLogger(typeof(XmlResourceManager));
        private static readonly Dictionary<string, XmlWrapper> s_resources = new Dictionary<string, XmlWrapper>();

        private static T Get<T>(string key, string file, Func<T> create) where T : XmlWrapper
        {
            lock (s_resources)
            {
                XmlWrapper wrapper;
                if (!s_resources.TryGetValue(key, out wrapper))
                {
                    wrapper = create();
                    try
                    {
                        wrapper.LoadFromFile(file);
                    }
                    catch (Exception ex)
                    {
                        s_log.ErrorFormat("Cannot load {0}: {1}", file, ex.Message);
                        return null;
                    }
                    s_resources[key] = wrapper;
                }
                return (T)wrapper;
            }
        }

        public static StringTableXmlWrapper GetStringTableResource(string file, string language)
        {
            return Get("StringTable|" + file + "|" + language, file, () => new StringTableXmlWrapper(language));
        }

        public static IDMappingWrapper GetIDMappingResource(string file)
        {
            return Get("IDMapping|" + file, file, () => new IDMappingWrapper());
        }

        public static PermissionControlXmlWrapper GetPermissionControlResource(string file)
        {
            return Get("PermissionControl|" + file, file, () => new PermissionControlXmlWrapper());
        }
    }
}
