/*
 * Reads settings from this program's own config section named on the command line, where one key
 * gives the path of a second config file holding the sender and output settings. It then runs the
 * exporter on that second file and blocks until it exits. It then loads the exported XML and
 * launches one sender process per SuspiciousObject element in parallel on the thread pool, filling
 * in each command line from that element's attributes. Once every sender has exited, it renames
 * the XML file to .txt. ReadAppSettings must run first, because LaunchSOExporter and Main read the
 * static DicAppSettings it fills.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;

namespace SOMigrationTool
{
    class Program
    {
        static Dictionary<string, string> DicPreviousStore = new Dictionary<string, string>();
        /// <summary>
        /// Filled once by ReadAppSettings with the keys ConfigFilePath, SOFilePath, Sender and
        /// Arguments. Add throws on a duplicate key, so a second fill would fail and be reported as
        /// bad settings.
        /// </summary>
        static Dictionary<string, string> DicAppSettings = new Dictionary<string, string>();
        /// <summary>
        /// XPath that matches SuspiciousObject elements at any depth, not only under the root.
        /// </summary>
        static string Attribute_SuspiciousObject = "//SuspiciousObject";
        static string SOexporter = "SuspiciousObjectExporter.exe";
        /// <summary>
        /// Fixed exporter switches; LaunchSOExporter appends the quoted config file path after
        /// them.
        /// </summary>
        static string DefaultArgument = "/s 0 /e 0 /f n /p";
        static string Sender = "Sender";
        static string Arguments = "Arguments";
        static string ConfigFilePath = "ConfigFilePath";
        static string SOFilePath = "SOFilePath";
        /// <summary>
        /// Keys in the OutputSettings section; their three values are joined into the exported file
        /// path.
        /// </summary>
        static string RootFloderPath = "outputRootFloderPath";
        static string OutputFloderName = "outputFloderName";
        static string OutputFileName = "outputFile";
        static string OutputSection = "OutputSettings";
        static string Pusher = "SOPusher";

        /// <summary>
        /// Reopens the mapped config file on every call and reads one key from an appSettings-style
        /// section. A missing section gives "". A missing key throws on .Value, and that is caught
        /// along with open or cast errors, so every failure also comes back as "".
        /// </summary>
        static string GetCustomizedSettingByName(string name, string section, string ConfigFilePath)
        {

            try
            {
                AppSettingsSection appSettings = (AppSettingsSection)ConfigurationManager.OpenMappedExeConfiguration(
                    new ExeConfigurationFileMap { ExeConfigFilename = ConfigFilePath },
                    ConfigurationUserLevel.None).GetSection(section);
                return (appSettings != null) ? appSettings.Settings[name].Value : "";
            }
            catch (Exception)
            {
                return "";
            }

        }
        /// <summary>
        /// Returns true only when the sender, the arguments and all three output parts are
        /// non-empty. The ConfigFilePath value itself is not checked. If the section is absent, it
        /// returns false without printing the message.
        /// </summary>
        static bool ReadAppSettings(string strSection)
        {
            Boolean blnResult = false;
            try
            {
                AppSettingsSection appSettings = (AppSettingsSection)ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).GetSection(strSection);
                if (appSettings != null)
                {
                    DicAppSettings.Add(ConfigFilePath, appSettings.Settings[ConfigFilePath].Value != null ? appSettings.Settings[ConfigFilePath].Value : "");

                    var strSender = GetCustomizedSettingByName(Sender, Pusher, DicAppSettings[ConfigFilePath]);
                    var strArguments = GetCustomizedSettingByName(Arguments, Pusher, DicAppSettings[ConfigFilePath]);

                    var outputRootFloderPath = GetCustomizedSettingByName(RootFloderPath, OutputSection, DicAppSettings[ConfigFilePath]);
                    var outputFloderName = GetCustomizedSettingByName(OutputFloderName, OutputSection, DicAppSettings[ConfigFilePath]);
                    var outputFile = GetCustomizedSettingByName(OutputFileName, OutputSection, DicAppSettings[ConfigFilePath]);
                    // For example, root "C:\out", folder "so" and file "list.xml" combine to
                    // "C:\out\so\list.xml".
                    DicAppSettings.Add(SOFilePath, Path.Combine(Path.Combine(outputRootFloderPath, outputFloderName), outputFile));

                    DicAppSettings.Add(Sender, strSender);
                    DicAppSettings.Add(Arguments, strArguments);

                    if (strSender != "" && strArguments != "" && outputRootFloderPath != "" && outputFloderName != "" && outputFile != "")
                    {
                        blnResult = true;
                    }
                    else
                    {
                        Console.WriteLine("Please ensure that the “SOPusher.exe.config” settings are correct.");
                    }
                }
            }
            catch (Exception)
            {
                Console.WriteLine("Please ensure that the “SOPusher.exe.config” settings are correct.");
            }

            return blnResult;
        }
        /// <summary>
        /// Quotes a value by the usual Windows command-line parsing rules. A value with no
        /// whitespace or quote is returned unchanged, and an empty value stays empty, so it adds
        /// nothing to the command line.
        /// </summary>
        static string QuoteArgument(string value)
        {
            if (string.IsNullOrEmpty(value) || value.IndexOfAny(new[] { ' ', '\t', '\n', '\v', '"' }) < 0)
            {
                return value;
            }

            StringBuilder quoted = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                // Backslashes are counted rather than copied, because their meaning depends on
                // whether a quote follows them.
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    // Backslashes before a quote are doubled, and one more escapes the quote
                    // itself. For example, a\"b becomes a\\\"b inside the quotes.
                    quoted.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    quoted.Append('\\', backslashes);
                }
                backslashes = 0;
                quoted.Append(c);
            }
            // Trailing backslashes are doubled so the closing quote is not read as escaped. For
            // example, "a b\" becomes "a b\\".
            quoted.Append('\\', backslashes * 2);
            quoted.Append('"');
            return quoted.ToString();
        }
        /// <summary>
        /// Runs the exporter hidden and blocks until it exits. Only exit code 0 counts as success;
        /// a start failure is caught and reported as false.
        /// </summary>
        static bool LaunchSOExporter()
        {
            bool blnResult = false;
            Process exporterProcess = new Process();
            exporterProcess.StartInfo.UseShellExecute = false;
            exporterProcess.StartInfo.CreateNoWindow = true;
            exporterProcess.StartInfo.RedirectStandardError = false;
            exporterProcess.StartInfo.RedirectStandardOutput = false;
            exporterProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            exporterProcess.StartInfo.Arguments = DefaultArgument + " " + QuoteArgument(DicAppSettings[ConfigFilePath]);
            exporterProcess.StartInfo.FileName = SOexporter;
            try
            {
                exporterProcess.Start();
                exporterProcess.WaitForExit();
                Console.WriteLine("Exit code from process : {0}", exporterProcess.ExitCode);
                if (exporterProcess.ExitCode == 0)
                {
                    blnResult = true;
                }
            }
            catch (Exception)
            {
                Console.WriteLine("Failed to export SuspiciousObject file");
            }

            return blnResult;
        }
        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Please enter a configuration filename after the command.");
                return;
            }

            if (!ReadAppSettings(args[0]))
            {
                Console.WriteLine("Please ensure that the configuration file exists.");
                return;
            }


            DateTime dtmStart = DateTime.Now;

            // Same path with only the extension changed, for example list.xml becomes list.txt.
            // This is where the file is renamed after all senders finish.
            string strSOFilePath = Path.ChangeExtension(DicAppSettings[SOFilePath], ".txt");
            string xmlFile = DicAppSettings[SOFilePath];
            string process = DicAppSettings[Sender];

            // Senders run only after a successful export, because they read the file the exporter
            // writes.
            if (LaunchSOExporter() == true)
            {
                // count active threads    
                // The main thread holds one count while it queues senders.
                int threadCount = 1;
                ManualResetEvent resetEvent = new ManualResetEvent(false);

                // Each work item blocks in WaitForExit for its whole sender, so every running
                // sender holds a pool thread. The minimum of 20 lets 20 senders start without
                // thread-injection delay, and the maximum of 100 caps how many run at once.
                ThreadPool.SetMinThreads(20, 20);
                ThreadPool.SetMaxThreads(100, 100);

                if (File.Exists(xmlFile) == true)
                {
                    // A null resolver keeps Load from fetching any external DTD or entity the file
                    // refers to.
                    XmlDocument xmlFiles = new XmlDocument() { XmlResolver = null };
                    xmlFiles.Load(xmlFile);
                    XmlNodeList xmlNodes = xmlFiles.SelectNodes(Attribute_SuspiciousObject);
                    // With no elements no callback ever runs, so the event is set here.
                    if (xmlNodes.Count == 0)
                    {
                        resetEvent.Set();
                    }

                    foreach (XmlNode xmlNode in xmlNodes)
                    {
                        try
                        {
                            XmlElement xmlElement = (XmlElement)xmlNode;
                            string arguments = "";

                            var proc = new Process();
                            proc.StartInfo.FileName = process;

                            // Splitting with an empty separator array splits on whitespace. A
                            // token containing % is replaced by the attribute named by the token
                            // with every % removed. For example, "-t %type%" with type="IP" gives
                            // "-t IP". A missing attribute gives "", so that token drops out.
                            foreach (string argument in DicAppSettings[Arguments].Split(new char[0], StringSplitOptions.RemoveEmptyEntries))
                            {
                                if (argument.Contains("%"))
                                {
                                    string argName = argument.Replace("%", "");
                                    arguments = arguments + QuoteArgument(xmlElement.GetAttribute(argName)) + " ";
                                }
                                else
                                {
                                    arguments = arguments + argument + " ";
                                }
                            }

                            proc.StartInfo.Arguments = arguments.Trim();
                            proc.StartInfo.CreateNoWindow = true;
                            proc.StartInfo.UseShellExecute = false;

                            // The count is raised before queuing, so it already covers this item
                            // if its callback finishes at once.
                            Interlocked.Increment(ref threadCount);
                            // proc is declared inside the loop, so each callback captures its own
                            // process.
                            ThreadPool.QueueUserWorkItem((e) =>
                            {
                                try
                                {
                                    proc.Start();
                                    proc.WaitForExit();
                                    // The printed count is a snapshot that may include the main
                                    // thread's own hold.
                                    Console.WriteLine("Processors:{0}", threadCount);
                                }
                                catch (Exception)
                                {
                                    Console.WriteLine("Failed to launch :{0} {1} .", proc.StartInfo.FileName, proc.StartInfo.Arguments);
                                }
                                finally
                                {
                                    // Only the callback that brings the count to zero signals, so
                                    // the main thread wakes once every queued sender has finished,
                                    // failed or not. The main thread holds one count until all
                                    // items are queued, which keeps an early-finishing sender from
                                    // reaching zero while later items are still being added.
                                    if (Interlocked.Decrement(ref threadCount) == 0)
                                    {
                                        resetEvent.Set();
                                    }
                                }
                            });

                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                    }

                    // This releases the main thread's hold. If every sender has already exited,
                    // this decrement reaches zero and the main thread sets the event itself. With
                    // no elements, the event was set earlier and setting it again has no effect.
                    if (Interlocked.Decrement(ref threadCount) == 0)
                    {
                        resetEvent.Set();
                    }

                    // wait for all threads to complete
                    resetEvent.WaitOne();

                    //.xml -> .txt
                    File.Delete(strSOFilePath);
                    // The earlier Delete does nothing when the .txt file is absent. It is needed
                    // because Move fails when the destination already exists.
                    File.Move(xmlFile, strSOFilePath);

                    // Timing starts after settings are read, so it includes the export as well as
                    // all senders.
                    TimeSpan tspExecution = DateTime.Now - dtmStart;
                    Console.WriteLine("Total execution time:{0}", tspExecution.TotalSeconds.ToString());
                }
                else
                {
                    Console.WriteLine("Suspicious object file: {0} does not exist", xmlFile);
                }
            }
            else
            {
                Console.WriteLine("Please ensure that the SuspiciousObjectExporter.exe.config settings are correct.");
            }
        }
    }
}
