/*
 * Wraps the Win32 private-profile functions to read and write key=value entries in one INI file,
 * whose path is fixed at construction.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace PHPHelper
{
    class IniFile   //create ini file class  
    {
        string m_strPath;

        [DllImport("kernel32")]  //use WINAPI,we need to impot kernel32.dll  
        private static extern int WritePrivateProfileString(string section,string key,string val,string filePath);

        [DllImport("kernel32")]  //use WINAPI,we need to impot kernel32.dll  
        private static extern int GetPrivateProfileString(string section, string key, string def,StringBuilder retVal, int size, string filePath);

        public IniFile(string strIniPath)      //constructor,initialize file path  
        {
            m_strPath = strIniPath;
        }
        //write
        public void WriteIniValue(string strSection, string strKey, string strValue)
        {
            // The API adds the section or key as needed. The success message appears only when the
            // call returns 1; any other result passes silently.
            int realyWrite = WritePrivateProfileString(strSection, strKey, strValue, m_strPath);

            if (realyWrite == 1)
            {
                Console.WriteLine("Write {0}={1} in section {2} successfully!",
                                    strKey, strValue, strSection);
            }
        }

        //read
        public string ReadIniValue(string strSection, string strKey)
        {
            StringBuilder resultbuildString = new StringBuilder(255);
            // The empty default makes a missing key or section return an empty string. Values
            // longer than the 255-character buffer come back truncated.
            GetPrivateProfileString(strSection, strKey, "", resultbuildString, 255, m_strPath);

            return resultbuildString.ToString();
        }
    }
}
