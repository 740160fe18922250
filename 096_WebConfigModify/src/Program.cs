/*
 * Command-line entry point that loads one XML configuration file, applies a single edit chosen by
 * the numeric second argument, and writes the document back. The loaded XmlDocument is handed by
 * reference to one section helper per mode, and each helper edits it in place. The final
 * WriteToFile call then saves whatever those helpers changed. Mode 2 is the exception: on an IIS 6
 * machine it also loads, backs up and saves the system MetaBase.xml through a second loader and
 * logs to a file on the system drive, while on later IIS versions it edits the given file like the
 * other modes.
 */
using System;
using Microsoft.Win32;
using System.IO;

namespace WebConfigModify
{
    class Program
    {
        /// <summary>
        /// Mode numbers come from declaration order: AppSection is 0, GlobalizationSection 1,
        /// WebServerSection 2, ChangeTimeoutValue 3, WebConfigByPath 4, Assemblies 5 and
        /// OnlyCheckElement 6. Main compares the parsed second argument with these casts, so
        /// reordering the members changes what each number on the command line does.
        /// </summary>
        private enum SessionType
        {
            AppSection,
            GlobalizationSection,
            WebServerSection,
            ChangeTimeoutValue,
            WebConfigByPath,
            Assemblies,
            OnlyCheckElement
        };

        private enum Parameter
        {
            argsFilePath,		// the first paramrter
            argsCommandType,	// the second paramrter
            argsKey,			// the third paramrter
            argsValue			// the fourth paramrter
        };


        /// <summary>
        /// MaxParameters (4) fixes where key=value pairs begin for modes 4 and 6: they start at
        /// index MaxParameters - 1, so with 6 arguments, indexes 3, 4 and 5 give three pairs.
        /// CmdTypeParameter (2) and ChangeTimeoutParameter (3) serve as the argument indexes of the
        /// key or XPath and of the value in every mode that takes them.
        /// </summary>
        private const int MaxParameters = 4;
        private const int CmdTypeParameter = 2;
        private const int ChangeTimeoutParameter = 3;

        // Expected command line: [config-file] [0 | 1] [section-name] [value]
        // 0:: AppSettings, 1:: Globalization
        // ex: WebConfigModiy "d:\Web.Config" 0 charSet MaxCharacterCode

        // Expected command line: [config-file] [2]
        // 2:: Add EmulateIE7 in Web.Server
        // ex: WebConfigModiy "d:\Web.Config" 2

        // Expected command line: [config-file] [3] [Value]
        // 3:: Change timeout value
        // ex: WebConfigModiy "d:\Web.Config" 3 60
        public static Version GetIisVersion()
        {
            // Open the IIS registry key.
            using (RegistryKey regIISVersionKey = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\InetStp"))
            {
                // When the InetStp key is absent, OpenSubKey returns null and the method falls
                // through to version 0.0.
                if (regIISVersionKey != null)
                {
                    // Get the major and minor version numbers.
                    int nMajorVersion = (int)(regIISVersionKey.GetValue("MajorVersion", -1));
                    // Each value defaults to -1 when absent, and the next test treats -1 as not
                    // found, so both values must exist to build a real version.
                    int nMinorVersion = (int)(regIISVersionKey.GetValue("MinorVersion", -1));

                    if ((nMajorVersion != -1) && (nMinorVersion != -1))
                    {
                        return new Version(nMajorVersion, nMinorVersion);
                    }
                }
                // Version 0.0 matches neither the Major == 6 branch nor the Major > 6 branch in
                // mode 2, so on such a machine that mode edits nothing.
                return new Version(0, 0);
            }
        }





        /// <summary>
        /// Prints one usage line for each of modes 0 to 5, plus the key=value format. Callers
        /// continue after it returns, so printing help does not stop the final save in Main.
        /// </summary>
        private static void printHelp()
        {
            System.Console.WriteLine("Update Web.Config setting: [XML FileName] [0: AppSection, 1: globalization section] [XML Field Name] [Value]");
            System.Console.WriteLine("Update Web.Config setting: [XML FileName] [2: Create item EmulateIE7 to WebServerSection]");
            System.Console.WriteLine("Update Web.Config setting: [XML FileName] [3: change timeout value] [Value of timeout]");
            System.Console.WriteLine("Update Web.Config setting: [XML FileName] [4: Update via XPath] [XPath] [Key-Value pair] [Key-Value pair] ...");
            System.Console.WriteLine("Update Web.Config setting: [XML FileName] [5: Assemblies][Assembly name] [Value]");
            System.Console.WriteLine("[Key-Value pair] list, ex: verb=* path=TestConnect.aspx type=AlmeZo.CALLEDOR.Utilities.TestConnectHandler");
            return;
        }

        static void Main( string[] args )
        {
            // The log path is built from SystemDrive, so a value of C: gives
            // C:\WebConfigModify.exe.log. The writer is opened only in mode 2.
            string logFile = Environment.GetEnvironmentVariable( "SystemDrive" ) + "\\WebConfigModify.exe.log";
            string logTimeFormat = "yyyy-MM-dd HH:mm:ss";

            TextWriter log = null;
            // With fewer than two arguments nothing is loaded or written; this is the only early
            // return in Main.
            if( args.Length < 2 )
            {
                printHelp();
                return;
            }

            string webConfigFilePath;
            webConfigFilePath = args[0];

            // A non-numeric mode makes int.Parse throw before the file is loaded. A number outside
            // 0 to 6 matches no case, so the file is only loaded and rewritten.
            int sessionType = int.Parse( args[1] );

            String strKey = null;
            String strValue = null;

            // create WebConfigSection object
            WebConfigModifier webConfigModifier = new WebConfigModifier( webConfigFilePath );
            // This is the loader's own document object, so the edits the section helpers below
            // make to it are exactly what WriteToFile saves at the end.
            System.Xml.XmlDocument xmlDoc = webConfigModifier.GetXmlDocument();

            // satisfy fortify scan. close this against XPE attack
            xmlDoc.XmlResolver = null;

            // Each case checks its own argument count. A wrong count prints help but still reaches
            // the final WriteToFile, so the file is reformatted even when no setting changed.
            switch (sessionType)
            {
                case (int)SessionType.AppSection:
                    {
                        if (args.Length != 4)
                        {
                            printHelp();
                        }
                        else
                        {
                            // Mode 0 example: arguments "d:\Web.Config" 0 charSet MaxCharacterCode
                            // set, or add, an appSettings entry with key charSet and value
                            // MaxCharacterCode.
                            WebAppSection appSection = new WebAppSection(ref xmlDoc);
                            strKey = args[CmdTypeParameter];
                            strValue = args[ChangeTimeoutParameter];
                            appSection.SetValue(strKey, strValue);
                        }
                    }
                    break;

                case (int) SessionType.GlobalizationSection:
                    {
                        if(args.Length != 4)
                        {
                            printHelp();
                        }
                        else
                        {
                            // Mode 1 sets the attribute named by args[2] on the globalization
                            // element, creating the element under system.web if needed.
                            GlobalizationSection globalizationSection = new GlobalizationSection(ref xmlDoc);
                            strKey = args[CmdTypeParameter];
                            strValue = args[ChangeTimeoutParameter];
                            globalizationSection.SetValue(strKey, strValue);
                        }
                    }
                    break;

                // Mode 3 takes exactly one extra argument.
                case (int)SessionType.ChangeTimeoutValue:
                    {
                        if(args.Length != 3) {
                            printHelp();
                        }
                        else {
                            // The timeout comes from index 2, the same index that holds the key in
                            // the other modes.
                            strValue = args[CmdTypeParameter];
                            System.Console.WriteLine("Change timeout value as " + strValue);

                            WebServerSection webServerSection = new WebServerSection(ref xmlDoc);
                            // SetTimeoutValue returns false only when no sessionState element
                            // exists under system.web.
                            if (webServerSection.SetTimeoutValue(strValue))
                                System.Console.WriteLine("Change timeout value SUCCESSFULLY");
                            else
                                System.Console.WriteLine("Change timeout value FAILED");
                        }
                    }
                    break;

                case (int)SessionType.WebServerSection:
                    {
                        // Mode 2 takes no key or value; the installed IIS major version decides
                        // which file receives the header.
                        if(args.Length != 2) {
                            printHelp();
                        }
                        else {

                            // show Message in log
                            // gettime
                            string strLogMessage = null;

                            Version csVer = GetIisVersion();
                            // open log file
                            log = new StreamWriter( logFile , true );
                            Console.WriteLine( "IIS Ver = " + csVer.Major + "." + csVer.Minor );

                            // IIS 6 keeps its site settings in MetaBase.xml under
                            // SystemRoot\system32\inetsrv, so this branch adds the header there.
                            // The file named on the command line is not edited here, but the final
                            // WriteToFile still saves it.
                            if(csVer.Major == 6) {

                                // For IIS 6.0,
                                // need to modify "MetaBase.xml" instead of "Web.config".
                                String strMetaBaseName = "MetaBase.xml";

                                // Get IIS path
                                string strIISPath = Environment.GetEnvironmentVariable( "SystemRoot" ) + "\\system32\\inetsrv";

                                // get Metabae.xml full path and file name
                                string strMetaBasePath = strIISPath + "\\" + strMetaBaseName;

                                // prepare to load Metabase
                                WebConfigModifier webConfigModifier_MetaBase;
                                System.Xml.XmlDocument xmlDoc_MetaBase;
                                // If MetaBase.xml cannot be loaded, the error is logged and
                                // printed.
                                try
                                {
                                    webConfigModifier_MetaBase = new WebConfigModifier( strMetaBasePath );
                                    xmlDoc_MetaBase = webConfigModifier_MetaBase.GetXmlDocument();
                                }
                                // if metabase load failed
                                catch(Exception e)
                                {

                                    // show error message: { GetType + ":" + Message }
                                    strLogMessage = "[" + DateTime.Now.ToString( logTimeFormat ) + "] ";
                                    strLogMessage += e.GetType() + ":" + e.Message;
                                    if(log != null)
                                    {
                                        log.WriteLine( strLogMessage );
                                    }
                                    Console.WriteLine( strLogMessage );

                                    // This break leaves the whole switch, skipping the header step
                                    // but not the final save of the command-line file.
                                    break;
                                }

                                // prepare to load Metabase
                                IISConfigSection IISConfigSection = new IISConfigSection( ref xmlDoc_MetaBase );

                                // add item
                                if( IISConfigSection.CreateEmulateIE7HttpHeader() )
                                {
                                    // prepare to save
                                    System.Xml.XmlWriterSettings xmlSetting = new System.Xml.XmlWriterSettings();
                                    // Reached only when the header was added in memory. A false
                                    // result means it was already present, so no backup is made
                                    // and nothing is written.
                                    xmlSetting.Indent = true;
                                    xmlSetting.NewLineChars = Environment.NewLine;
                                    xmlSetting.NewLineHandling = System.Xml.NewLineHandling.None;

                                    Console.WriteLine( "Add \"X-UA-Compatible: IE=EmulateIE7\" header" );

                                    // Backup MetaBase.Xml
                                    try
                                    {
                                        // The backup name adds a timestamp to the second, giving
                                        // MetaBase.xml.yyyy-MM-dd-HH-mm-ss.bak. Copy with
                                        // overwrite set to true replaces a backup made within the
                                        // same second.
                                        String strDate = ( DateTime.Now ).ToString( "yyyy-MM-dd-HH-mm-ss" );

                                        String strNewMetaBasePath = strIISPath + "\\" + strMetaBaseName + "." + strDate + ".bak";
                                        System.IO.File.Copy( strMetaBasePath, strNewMetaBasePath, true );

                                        // show log message
                                        strLogMessage = "[" + DateTime.Now.ToString( logTimeFormat ) + "] ";
                                        strLogMessage += "Backup " + strMetaBaseName + " as " + strNewMetaBasePath;
                                        if(log != null)
                                        {
                                            log.WriteLine( strLogMessage );
                                        }

                                        // The write follows the copy inside the same try. If the
                                        // backup fails, the metabase is not rewritten, and either
                                        // failure produces the permission message below.
                                        webConfigModifier_MetaBase.WriteToFile( xmlSetting );
                                    }
                                    catch (Exception e)
                                    {
                                        strLogMessage = "[" + DateTime.Now.ToString( logTimeFormat ) + "] ";
                                        strLogMessage += "No writing privilege of MetaBase.xml or " + strIISPath + " folder\n";
                                        strLogMessage += "Please make sure that IIS is fully stopped and the permissions of file/folder";

                                        if (log != null)
                                        {
                                            log.WriteLine(strLogMessage);
                                        }

                                        Console.WriteLine( strLogMessage );
                                        Console.WriteLine(e.GetType() + ":" + e.Message);
                                    }
                                }
                            }

                            // For IIS 7.x ~ 
                            // need to modify "Web.Config"
                            else if (csVer.Major > 6) {
                                // For IIS 7 and later, the header goes into the command-line file
                                // itself, which the final WriteToFile saves.
                                WebServerSection webServerSection = new WebServerSection(ref xmlDoc);
                                webServerSection.CreateEmulateIE7Header();
                            }

                        }
                    }
                    break;

                case (int)SessionType.WebConfigByPath:
                    {
                        if(args.Length < 4)
                        {
                            printHelp();
                        }
                        else
                        {
                            try
                            {
                                String strPath = args[CmdTypeParameter];
                                // The pair arrays hold args.Length - 3 slots, one for each
                                // argument from index 3 onward; for example, 6 arguments give 3
                                // pairs.
                                String[] aryKey = new String[args.Length - MaxParameters + 1];
                                String[] aryValue = new String[args.Length - MaxParameters + 1];
                                // The constructor splits the XPath at its last slash into a parent
                                // path and an element name.
                                WebConfigByXPath webConfigByPath = new WebConfigByXPath(strPath, ref xmlDoc);

                                int i = 0;
                                for (int j = MaxParameters - 1; j < args.Length; j++)
                                {
                                    // An argument without '=' throws when aryKvp[1] is read, which
                                    // prints help. Text after the first '=' is kept as the value.
                                    String[] aryKvp = args[j].Split(new char[] { '=' }, 2);	// key, value pair
                                    aryKey.SetValue(aryKvp[0], i);
                                    aryValue.SetValue(aryKvp[1], i);
                                    i++;
                                }

                                // A missing parent element throws InvalidOperationException, which
                                // the catch below turns into the exception text followed by help.
                                webConfigByPath.SetValue(aryKey, aryValue);
                            }
                            catch (Exception e)
                            {
                                // Errors are reported but not rethrown, so the final save still
                                // runs.
                                Console.WriteLine("Exception = {0}", e);
                                printHelp();
                            }
                        }                        
                    }
                    break;

                case (int)SessionType.Assemblies:
                    {
                        if(args.Length != 4)
                        {
                            printHelp();
                        }
                        else
                        {
                            // Mode 5: args[2] is text to look for inside a child of the assemblies
                            // element, and args[3] is the new value of that child's assembly
                            // attribute.
                            Assemblies assemblies = new Assemblies(ref xmlDoc);
                            strKey = args[CmdTypeParameter];
                            strValue = args[ChangeTimeoutParameter];
                            assemblies.SetValue(strKey, strValue);
                        }
                    }
                    break;
                // Mode 6 parses arguments the same way as mode 4. It matches the element by path
                // alone, then overwrites or adds the given attributes on it.
                case (int)SessionType.OnlyCheckElement:
                    {
                        if (args.Length < 4) {
                            printHelp();
                        }
                        else {
                            try {
                                String strPath = args [CmdTypeParameter];
                                String[] aryKey = new String[args.Length - MaxParameters + 1];
                                String[] aryValue = new String[args.Length - MaxParameters + 1];
                                WebConfigByXPath webConfigByPath = new WebConfigByXPath(strPath, ref xmlDoc);

                                int i = 0;
                                for (int j = MaxParameters - 1; j < args.Length; j++) {
                                    String[] aryKvp = args [j].Split(new char[] { '=' }, 2);	// key, value pair
                                    aryKey.SetValue(aryKvp [0], i);
                                    aryValue.SetValue(aryKvp [1], i);
                                    i++;
                                }

                                webConfigByPath.SetValue_OnlyCheckElement(aryKey, aryValue);
                            }
                            catch (Exception e) {
                                Console.WriteLine("Exception = {0}", e);
                                printHelp();
                            }
                        }
                    }
                    break;
            }
            // Runs for every mode, including after help or a caught error, and overwrites the
            // command-line file with the in-memory document.
            webConfigModifier.WriteToFile();

            if (log != null)
            {
                // The log is non-null only when mode 2 reached its argument-count else branch.
                log.Flush();
                log.Close();
            }
        }
    }
}
