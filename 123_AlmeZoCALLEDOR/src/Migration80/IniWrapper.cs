/*
 * Reads and writes INI-style configuration files through the Windows kernel32 private-profile
 * functions. IniWrapper holds one IniFile for the path given at construction and forwards reads,
 * writes and listings to it. It adds two things of its own: an error log entry when a write fails,
 * and a helper that appends a separator block. IniFile calls the native functions directly for
 * single values, and it parses the null-separated buffers they fill when listing section names or
 * a whole section. Appending lines uses ordinary file I/O and does nothing when the file is
 * absent.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Collections;
using Logger = AlmeZo.CALLEDOR.Migration.Logger;

namespace AlmeZo.CALLEDOR.Migration80
{
    /// <summary>
    /// An implement for IniFile.cs
    /// </summary>
    class IniWrapper
    {
        string _strFileName;
        protected IniFile ConfigFile;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="strFileName"></param>
        public IniWrapper(string strFileName)
        {
            _strFileName = strFileName;
            ConfigFile = new IniFile(_strFileName);
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~IniWrapper()
        {
        }

        public bool IsFileExist()
        {
            return ConfigFile.CheckFileExist();
        }

        public bool GetValue(string section, string key, ref string value)
        {
            // Returns true unconditionally, because IniReadValue supplies "" as the default. A
            // missing section or key therefore shows up only as an empty string.
            value = ConfigFile.IniReadValue(section, key);
            return true;
        }

        public bool GetIntValue(string section, string key, ref int value)
        {
            // int.TryParse overwrites value with 0 on empty or non-numeric text. The caller's
            // prior value is lost even when this returns false.
            return int.TryParse(ConfigFile.IniReadValue(section, key), out value);
        }

        /// <summary>
        /// Set
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool SetValue(string section, string key, string value)
        {
            if (ConfigFile.IniWriteValue(section, key, value))
                return true;
            else
            {
                // FileName is the path given at construction, so the log names the exact file the
                // write was aimed at.
                Logger.Instance.ErrorFormat("[Write action failed] File : {0}, Section : {1}, Key : {2}, Value : {3}", ConfigFile.FileName, section, key, value);
                return false;
            }
        }

        public int GetAllKeyValue(string section, out string[] keys, out string[] values)
        {
            return ConfigFile.GetAllKeyValues(section, out keys, out values);
        }

        public int GetAllSectionNames(out string[] sections)
        {
            return ConfigFile.GetAllSectionNames(out sections);
        }

        public void AppendNewSetting()
        {
            ConfigFile.AppendNewLine("");
            // Builds ';' followed by 50 '=' characters, which an INI parser treats as a comment
            // line. Both appends, including the preceding blank line, are skipped when the file
            // does not exist.
            string newRow = string.Format(";{0}", new string('=', 50));
            ConfigFile.AppendNewLine(newRow);
        }
    }

    class IniFile
    {
        private readonly string strIniPath;

        /// <summary>
        /// No CharSet is given, so strings marshal as ANSI. This matches the Encoding.Default
        /// decoding used on the byte buffers below.
        /// </summary>
        [DllImport("kernel32")]
        private static extern bool WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileSectionNames(Byte[] lpszReturnBuffer, int nSize, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileSection(string lpAppName, Byte[] lpReturnedString, int nSize, string filePath);
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="strPath"></param>
        public IniFile(string strPath)
        {
            strIniPath = strPath;
        }
        /// <summary>
        /// Destructor
        /// </summary>
        ~IniFile()
        {

        }
        public string FileName
        {
            get { return strIniPath; }
        }
        public bool CheckFileExist()
        {
            return File.Exists(strIniPath);
        }
        public bool IniWriteValue(string Section, string Key, string Value)
        {
            return WritePrivateProfileString(Section, Key, Value, strIniPath);
        }
        public string IniReadValue(string Section, string Key)
        {
            // The buffer holds 255 characters, so longer values come back cut off. The count the
            // native call returns is not used.
            StringBuilder temp = new StringBuilder(255);
            GetPrivateProfileString(Section, Key, "", temp, 255, strIniPath);
            return temp.ToString();
        }
        /// <summary>
        /// [section name] of the ini file
        /// </summary>
        /// <param name="sections">Returned array</param>
        /// <returns>Count of section</returns>
        public int GetAllSectionNames(out string[] sections)
        {
            // The native call writes names separated by single nulls, ends the list with an extra
            // null and leaves the rest of the buffer zeroed. Names beyond 1024 bytes do not fit.
            byte[] buffer = new byte[1024];
            GetPrivateProfileSectionNames(buffer, buffer.Length, strIniPath);
            string[] s1 = System.Text.Encoding.Default.GetString(buffer).Split('\0');

            // take the names up to the first empty string in s1.
            int i = 0;
            // For a buffer of "A\0B\0\0..." the split gives "A", "B", "" and more empty strings.
            // The loop stops at the first empty string, so i is 2 and only "A" and "B" are copied.
            foreach (string s in s1)
            {
                if (s == "")
                    break;
                ++i;
            }
            sections = new string[i];
            Array.Copy(s1, sections, i);
            return i;
        }
        /// <summary>
        /// read all keys with corresponding values.
        /// </summary>
        /// <param name="section"></param>
        /// <param name="keys"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public int GetAllKeyValues(string section, out string[] keys, out string[] values)
        {
            //read section of file
            byte[] buffer = new byte[65535];
            // The buffer is filled with null-separated "key=value" entries for the section, up to
            // 65535 bytes.
            GetPrivateProfileSection(section, buffer, buffer.Length, strIniPath);

            System.Collections.ArrayList vLines = new System.Collections.ArrayList();
            // Dropping empty pieces discards both the list terminator and the zero fill after it.
            foreach (string l in System.Text.Encoding.Default.GetString(buffer).Split('\0'))
                if (l != string.Empty)
                    vLines.Add(l);

            keys = new string[vLines.Count];
            values = new string[vLines.Count];

            for (int i = 0; i < vLines.Count; i++)
            {
                // A split limit of 2 breaks only at the first '='. "Path=a=b" gives the key "Path"
                // and the value "a=b", while an entry with no '=' becomes a key with an empty
                // value.
                string[] split = vLines[i].ToString().Split(new char[] { '=' }, 2);
                if (split.Length == 2)
                {
                    keys[i] = split[0].Trim();
                    values[i] = split[1].Trim();
                }
                else if (split.Length == 1)
                {
                    keys[i] = split[0].Trim();
                    values[i] = "";
                }
                else if (split.Length == 0)
                {
                    keys[i] = "";
                    values[i] = "";
                }
            }

            // The returned count equals the length of both arrays, and index i pairs keys[i] with
            // values[i].
            return vLines.Count;
        }

        /// <summary>
        /// Append a new line at the end of the file.
        /// </summary>
        /// <param name="newLine"></param>
        public void AppendNewLine(string newLine)
        {
            if (CheckFileExist())
            {
                // The using block disposes the writer, which flushes the line to disk before the
                // method returns.
                using (StreamWriter writer = File.AppendText(strIniPath))
                { writer.WriteLine(newLine); }
            }
        }
    }
}
