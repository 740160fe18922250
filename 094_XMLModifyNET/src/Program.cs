/*
 * Loads an XML file, selects elements by the path in the second argument, and either sets
 * attributes from key=value arguments or replaces the elements' inner XML with literal text or a
 * file's text, then saves the file. Main gives the document from XMLModifier to XmlSectionByXPath,
 * which edits that same object, and then XMLModifier writes it back. An exception skips the save,
 * prints a timestamped message, appends it to a log on the system drive when the log opened, and
 * yields exit code -500.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

namespace XMLModify.NET
{
    class Program
    {
        // Constants
        const int nReturnSuccess = 0;
        /// <summary>
        /// Returned when loading, editing or saving throws.
        /// </summary>
        const int nReturnErrorMinus500 = -500;
        /// <summary>
        /// Returned for too few arguments, before the log or XML file is opened.
        /// </summary>
        const int nReturnError1_DoNothing = 1;

        /// <summary>
        /// Major program entrance
        /// </summary>
        /// <param name="args"></param>
        static int Main(string[] args)
        {
            int nExitCode = nReturnSuccess;

            //[xxxx.exe] [xmlPath] [tag xpath] [key=value] [key=value] ... or [value in string file]
            if( args.Length < 3 )
            {
                printHelp();
                return nReturnError1_DoNothing;
            }

            string strPath = Environment.GetEnvironmentVariable("SystemDrive") + "\\XMLModify.NET.exe.log";
            string strFormat = "yyyy-MM-dd HH:mm:ss";
            string strErrorMsg = null;
            TextWriter twLog = null;
            string strXmlFile = args[(int)Parameter.argsFilePath];
            string strXpath = args[(int)Parameter.argsXPath];

            try
            {
                twLog = new StreamWriter(strPath, true);
                XMLModifier xmlModifier = new XMLModifier(strXmlFile);
                XmlDocument xmlDoc = xmlModifier.GetXmlDocument();
                // One slot for each argument from index 2 on; for example, five arguments give
                // three key/value slots.
                string[] aryKey = new string[args.Length - 2];
                string[] aryValue = new string[args.Length - 2];

                // The section object holds the same XmlDocument that xmlModifier later writes, so
                // its edits reach the saved file.
                XmlSectionByXPath xmlSecByXPath = new XmlSectionByXPath(strXpath, ref xmlDoc);

                // Only args[2] picks the mode, and in the two value modes any arguments after it
                // are ignored.
                if (args[2].Contains("="))//["key", "value"] ["key"]=[value] ...
                {
                    // nCount is always nIndex - 2, the array slot for the current argument.
                    for (int nIndex = 2, nCount = 0; nIndex < args.Length; nIndex++, nCount++)
                    {
                        // A pair with no '=' gives a one-element split, so strSplit[1] throws.
                        // Text after the first '=' is kept as the value.
                        string[] strSplit = args[nIndex].Split(new char[] { '=' }, 2);
                        aryKey.SetValue(strSplit[0], nCount);
                        aryValue.SetValue(strSplit[1], nCount);
                    }
                    xmlSecByXPath.SetAttributes(aryKey, aryValue);
                }
                else if (File.Exists(args[2]))
                {
                    string strFileContent = File.ReadAllText(args[2]);
                    // The file text is assigned as inner XML, so markup in it becomes child nodes.
                    xmlSecByXPath.SetValue(strFileContent);
                }
                else
                {
                    // Not an existing file path, so the argument itself becomes the inner XML.
                    xmlSecByXPath.SetValue(args[2]);
                }
                xmlModifier.WriteToFile();
            }
            catch (Exception e)
            {
                strErrorMsg = "[" + DateTime.Now.ToString(strFormat) + "] " + e.GetType().ToString() + ":" + e.ToString();
                // twLog is still null if the log file could not be opened, so the message goes
                // only to the console.
                if (twLog != null)
                {
                    twLog.WriteLine(strErrorMsg);
                }
                Console.WriteLine(strErrorMsg);
                nExitCode = nReturnErrorMinus500;
            }

            // Runs on success and on failure, so the log is flushed and closed either way.
            if (twLog != null)
            {
                twLog.Flush();
                twLog.Dispose();
            }

            return nExitCode;

        }

        /// <summary>
        /// Positions of the fixed arguments in args.
        /// </summary>
        private enum Parameter
        {
            argsFilePath = 0,
            argsXPath = 1,
        }

        /// <summary>
        /// Print command for help
        /// </summary>
        static void printHelp()
        {
            Console.WriteLine("Update attribute in XML file: [XML FileName] [XPath] [Key-Value pair] [Key-Value pair] ...");
            Console.WriteLine("Ex: XMLModify.NET.exe \"C:\\Program Files (x86)\\AlmeZo\\Control Manager\\WebUI\\WebApp\\widget\\ProductInfo.xml\" ProductInfo/Product Id=CALLEDOR version=5.5\n");

            Console.WriteLine("Update value in XML file: [XML FileName] [XPath] [Value]");
            Console.WriteLine("Ex: XMLModify.NET.exe \"C:\\Program Files (x86)\\AlmeZo\\Control Manager\\ScheduleJobSetting.xml\" Job/JobStep[@name=\\\"CanGoOnOfflineBatch?\\\"] AlmeZo.CALLEDOR.LogProcessor.OfflineBatch::Throttle.CanGoOnOfflineBatch\n");


            Console.WriteLine("Update value in XML file: [XML FileName] [XPath] [File with value content]");
            Console.WriteLine("Ex: XMLModify.NET.exe \"C:\\Program Files (x86)\\AlmeZo\\Control Manager\\WebUI\\WebApp\\App_Data\\CorporateMapping.xml\" APIs/API[@KPIID=\\\"1406\\\"] ScannedClientsNum.txt");
        }
    }
}
