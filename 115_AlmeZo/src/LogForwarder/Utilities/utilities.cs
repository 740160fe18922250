using System;
using System.Text;
using System.IO;
using log4net;

namespace LogForwarder.Utilities
{
    /// <summary>
    /// A thin wrapper over the Win32 private profile API for a single INI file path. The path is
    /// passed on each call, so the file is never held open.
    /// </summary>
    public class IniFile
    {
        string strIniPath;

        #region Windows Kernel Entry
        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern bool WritePrivateProfileString(string section, string key, string val, string filePath);

        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, System.Text.StringBuilder retVal, int size, string filePath);

        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern int GetPrivateProfileSectionNames(byte[] lpszReturnBuffer, int nSize, string filePath);

        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern int GetPrivateProfileSection(string lpAppName, byte[] lpReturnedString, int nSize, string filePath);
        #endregion

        /// <summary>
        /// Constructor, giving a file to operate
        /// </summary>
        /// <param name="strPath">file name that want to manipulate</param>
        public IniFile(string strPath)
        {
            strIniPath = strPath;
        }

        /// <summary>
        /// destructor, nothing to do.
        /// </summary>
        ~IniFile()
        {
        }

        /// <summary>
        /// attribute, giving ini file path
        /// </summary>
        public string FileName 
        {
            get { return strIniPath; }
        }
 
        /// <summary>
        /// check whether the file exists, mainly for other user, e.g. sample use.
        /// </summary>
        /// <returns></returns>
        public bool CheckFileExist()
        {
            return Utilities.CheckFileExist(strIniPath);
        }

        /// <summary>
        /// write a key-value pair under specifed section
        /// </summary>
        /// <param name="Section">section name</param>
        /// <param name="Key">key</param>
        /// <param name="Value">value</param>
        /// <returns></returns>
        public bool IniWriteValue(string Section, string Key, string Value)
        {
            return WritePrivateProfileString(Section, Key, Value, strIniPath);
        }

        /// <summary>
        /// read specifed key of specifed section
        /// </summary>
        /// <param name="Section">section name</param>
        /// <param name="Key">key</param>
        /// <returns></returns>
        public string IniReadValue(string Section, string Key)
        {
            // Values longer than 254 characters are truncated by the 255-character buffer, and a
            // missing key reads as an empty string.
            System.Text.StringBuilder temp = new System.Text.StringBuilder(255);
            {
                // get value
                GetPrivateProfileString(Section, Key, "", temp, 255, strIniPath);
            }
            return temp.ToString();

        }
        
        public int GetAllSectionNames(out string[] sections)
        {
            // The Win32 call returns names separated by '\0' and ending with "\0\0". Names beyond
            // the 1024-byte buffer are cut off.
            byte[] bytesSections = new byte[1024];
            {
                GetPrivateProfileSectionNames(bytesSections, bytesSections.Length, strIniPath);
            }
            string[] tmpSections = System.Text.Encoding.Default.GetString(bytesSections).Split(new char[] { '\0' });
            
            int iCount = 0;
            foreach (var item in tmpSections)
            {
                // The first empty entry marks the double-null end of the list, so anything after
                // it (the unused zeroed buffer) is ignored.
                if (item == "")
                {
                    break;
                }
                iCount ++;
            }

            sections = new string[iCount];
            Array.Copy(tmpSections, sections, iCount);

            return iCount;
        }

        public int GetAllKeyValues(string section, out string[] keys, out string[] values)
        {
            // Section data larger than the 65535-byte buffer is truncated. Entries come back as
            // "key=value" separated by '\0'.
            byte[] bytes = new byte[65535];
            {
                GetPrivateProfileSection(section, bytes, bytes.Length, strIniPath);
            }
            string[] tmpKeyValueList = System.Text.Encoding.Default.GetString(bytes).Split(new char[] { '\0' });

            System.Collections.ArrayList keyValueList = new System.Collections.ArrayList();
            foreach (var keyValue in tmpKeyValueList)
            {
                if(keyValue != string.Empty)
                {
                    keyValueList.Add(keyValue);
                }
            }

            keys = new string[keyValueList.Count];
            values = new string[keyValueList.Count];
            for (int index = 0; index < keyValueList.Count; index++)
            {
                // Only the first '=' separates key from value, so a value may itself contain '='.
                string[] tmpStr = keyValueList[index].ToString().Split(new char[] { '=' }, 2);
                if (2 == tmpStr.Length)
                {
                    keys[index] = tmpStr[0].Trim();
                    values[index] = tmpStr[1].Trim();
                }
                else if (1 == tmpStr.Length)
                {
                    keys[index] = tmpStr[0].Trim();
                    values[index] = "";
                }
                else if (0 == tmpStr.Length)
                {
                    keys[index] = "";
                    values[index] = "";
                }
                
            }
            return keyValueList.Count;
        }// end of GetAllKeyValue

        /// <summary>
        /// Does nothing if the file does not exist, so it cannot create a new file.
        /// </summary>
        public void AppendNewLine(string newLine)
        {
            if (CheckFileExist())
            {
                // to use the using statement to ensure the StreamWriter object is closed
                // by the time the program goes out of using block
                using (StreamWriter sw = File.AppendText(strIniPath))
                {
                    sw.WriteLine(newLine);
                }
            }
        }
    }

    public class Utilities
    {
        /// <summary>
        /// check file whether exist, wrapper function
        /// </summary>
        /// <param name="strPath"></param>
        /// <returns></returns>
        public static bool CheckFileExist(string strPath)
        {
            Logger.Instance.DebugFormat("Ini file : {0}",strPath);

            // A null path is reported as not existing rather than throwing.
            return (strPath != null && File.Exists(strPath));
        }

        /// <summary>
        /// For removing to comment string. Ex: 1;Other services.
        /// </summary>
        /// <returns></returns>
        public static string StripCommentString(string value)
        {
            // Null and empty are returned unchanged. Only the text before the first ';' is kept,
            // with no trimming, so "1 ;x" becomes "1 ".
            if (string.IsNullOrEmpty(value)) return value;

            string result = value;

            int end = value.IndexOf(';');
            if (end >= 0)
            {
                result = value.Substring(0, end);
            }

            return result;
        }
    }
}
