/*
 * Reads an INI file through the Win32 GetPrivateProfileString API: it lists section names, lists
 * the key names in one section, or fetches one value. Each reader starts with a fixed buffer and
 * doubles it until the returned length shows the data fit. The file path is set once in the
 * constructor and used by every call.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;


namespace INI
{
    public class IniFileName
    {
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string Section, string Key, string Value, StringBuilder Result, int Size, string FileName);

        /// <summary>
        /// Passing 0 as the int Key sends a null key pointer. In that mode the API writes every key
        /// name in the section into the byte buffer, separated by NUL characters.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string Section, int Key, string Value, [MarshalAs(UnmanagedType.LPArray)]byte[] Result, int Size, string FileName);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(int Section, string Key, string Value, [MarshalAs(UnmanagedType.LPArray)]byte[] Result, int Size, string FileName);
        public string path;
        public IniFileName(string INIPath)
        {
            path = INIPath;
        }

        public string[] GetSectionNames()
        {
            for (int maxsize = 500; true; maxsize *= 2)
            {
                byte[] bytes = new byte[maxsize];
                int size = GetPrivateProfileString(0, "", "", bytes, maxsize, path);

                // For list requests the API returns the buffer size minus 2 when the list was cut
                // off, so any shorter result means the list fit. For example, a 500-byte buffer
                // that returns 498 leads to a retry with 1000 bytes.
                if (size < maxsize - 2)
                {
                    // The returned count includes the NUL after the last name, so dropping one
                    // char turns "a\0b\0" into "a\0b" and Split yields ["a","b"]. An empty list
                    // yields one empty string.
                    string sections = Encoding.ASCII.GetString(bytes, 0, size - (size > 0 ? 1 : 0));
                    return sections.Split(new char[] { '\0' });
                }
            }
        }

        public string[] GetEntryNames(string section)
        {
            for (int maxsize = 500; true; maxsize *= 2)
            {
                byte[] bytes = new byte[maxsize];
                int size = GetPrivateProfileString(section, 0, "", bytes, maxsize, path);

                if (size < maxsize - 2)
                {
                    string sections = Encoding.ASCII.GetString(bytes, 0, size - (size > 0 ? 1 : 0));
                    return sections.Split(new char[] { '\0' });
                }
            }
        }

        public object GetEntryValue(string section, string entry)
        {
            for (int maxsize = 250; true; maxsize *= 2)
            {
                StringBuilder stringBuilder = new StringBuilder(maxsize);
                int size = GetPrivateProfileString(section, entry, "", stringBuilder, maxsize, path);
                // For a single value the API returns the size minus 1 when the value was
                // truncated. A missing entry yields the empty default.
                if (size < maxsize - 1)
                {
                    return stringBuilder.ToString();
                }
            }
        }
    }
}
