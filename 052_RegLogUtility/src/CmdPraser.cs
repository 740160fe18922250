/*
 * Parses the command line into a dictionary of known keys, where each argument has the form
 * -key=value. The only accepted key is sourceDir, and exactly one argument is allowed. Any other
 * argument count, a missing leading '-' or '=', an unknown key or a repeated key prints the usage
 * text and returns null. Main treats that null as a signal to exit.
 */
using System;
using System.Collections.Generic;

namespace RegLogUtility
{
    class CmdPraser
    {
        public static void PrintHelp()
        {
            Console.WriteLine("[Usage]: \nRegLogUtility.exe -sourceDir=.\\DebugLog\\RegLog");
        }

        public static Dictionary<string, string> Parse(string[] args)
        {
            if (args.Length != 1)
            {
                PrintHelp();
                return null;
            }

            Dictionary<string, string> dictPara = new Dictionary<string, string>();
            // Seeding the known keys with empty values is how unknown and repeated keys are
            // detected below.
            dictPara.Add("sourceDir", string.Empty);

            foreach (string strTemp in args)
            {
                if (!strTemp.Trim().StartsWith("-"))
                {
                    Console.WriteLine("Error: A wrong arg:" + strTemp);
                    PrintHelp();
                    return null;
                }

                if (strTemp.IndexOf("=") == -1)
                {
                    Console.WriteLine("Error: A wrong arg:" + strTemp);
                    Console.WriteLine("missing a '=' after it");
                    PrintHelp();
                    return null;
                }

                // The key is the text between the leading '-' and the first '='. The value is
                // everything after that '=', so '-sourceDir=a=b' gives key 'sourceDir' and value
                // 'a=b'.
                string strKey = strTemp.Trim().Substring(1, strTemp.Trim().IndexOf("=") - 1);
                string strValue = strTemp.Trim().Substring(strTemp.Trim().IndexOf("=") + 1, strTemp.Trim().Length - strTemp.Trim().IndexOf("=") - 1);

                if (dictPara.ContainsKey(strKey))
                {
                    if (string.IsNullOrEmpty(dictPara[strKey]))
                    {
                        dictPara[strKey] = strValue;
                        continue;
                    }
                    else
                    {
                        Console.WriteLine("Error: Duplicate keys:" + strKey);
                        PrintHelp();
                        return null;
                    }
                }
                else
                {
                    Console.WriteLine("Error: Unknown key:" + strKey);
                    PrintHelp();
                    return null;
                }
            }
            return dictPara;
        }
    }
}
