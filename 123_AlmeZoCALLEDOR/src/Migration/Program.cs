/*
 * Parses command-line switches and runs one of three modes: applying environment settings by
 * running mode, writing a new run-on version into a job settings XML file, or running the
 * migration jobs. All arguments are read in one pass into locals, and the branch order afterwards
 * decides which mode wins, with -ApplyEnvSettings taking precedence. Exceptions from the apply and
 * job-run modes are logged and turned into the exit code. A -d switch redirects the log file
 * before any later message is written.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Principal;
using System.Xml.Serialization;
using System.Globalization;

using log4net;
using log4net.Appender;

using AlmeZo.CALLEDOR.Migration70;

namespace AlmeZo.CALLEDOR.Migration
{
    class Program
    {
        private static ILog m_log = Logger.Instance;
        private static string m_dbg = "Main";
        /// <summary>
        /// Allows surrounding whitespace, a sign and a decimal point but no thousands separator, so
        /// " 6.03 " parses while "6,03" fails.
        /// </summary>
        private static NumberStyles numberStyle = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite
                                          | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint;
        /// <summary>
        /// Fixed en-US culture makes '.' the decimal separator whatever the machine's locale is.
        /// </summary>
        private static CultureInfo cultureEN = CultureInfo.CreateSpecificCulture("en-US");

        private static void PrintHelp()
        {
            Console.WriteLine("The syntax of this command is:");
            Console.WriteLine("");
            Console.WriteLine("MigrationJobExecutor.NET.exe");
            Console.WriteLine("     [ -f=[migration xml file name] ");
            Console.WriteLine("       -set_run_on_version=[version] ]");
            Console.WriteLine("       -d=[debug log path] ]");
            Console.WriteLine("");
            Console.WriteLine("Ex:");
            Console.WriteLine("1) Run all jobs from MigrationJobSetting.xml with debug log path");
            Console.WriteLine("MigrationJobExecutor.NET.exe -f=MigrationJobSetting.xml -d=c:\\");
            Console.WriteLine("");
            Console.WriteLine("2) Set run_on_version to 6.03 without running any jobs");
            Console.WriteLine("MigrationJobExecutor.NET.exe -f=MigrationJobSetting.xml -set_run_on_version=6.03");
            Console.WriteLine("");
            Console.WriteLine("3) Apply environment settings according to the CALLEDOR server running mode(OnPremise)");
            Console.WriteLine("MigrationJobExecutor.NET.exe -ApplyEnvSettings");
            Console.WriteLine("");
            Console.WriteLine("4) Apply environment settings according to the CALLEDOR server running mode(SaaS)");
            Console.WriteLine("MigrationJobExecutor.NET.exe -ApplyEnvSettings -set_package_build_number=[hotfix build number]");
        }

        /// <summary>
        /// Returns 0 on success, 1 for no arguments or a rejected version, otherwise an exception's
        /// HResult.
        /// </summary>
        static int Main(string[] args)
        {
            int returnCode = 0; //0: Success, not 0: Fail
            if (args.Length < 1)
            {
                PrintHelp();
                return 1;
            }

            StringBuilder strParms = new StringBuilder();
            string jobSetXmlFile = string.Empty;
            // Used only as the TryParse output; the XML receives the original string, not this
            // float.
            float run_on_version = -1f;
            string set_run_on_version = string.Empty;
            string set_package_build_number = string.Empty;
            bool b_ApplyEnvSettings = false;
            
            // Prefix checks are case-sensitive except -ApplyEnvSettings, which must match whole
            // but ignores case; a repeated switch keeps its last value, and unknown ones are still
            // appended to the logged parameters.
            foreach (string a in args)
            {
                if (a.StartsWith("-f="))
                {
                    jobSetXmlFile = a.Substring(3);
                }
                else if (a.StartsWith("-d="))
                {
                    string debugPath = a.Substring(3);
                    string debugLogName = "CALLEDOR_MigrationJobExecutor.log";
                    // The cast requires the first appender of the default repository to be a
                    // FileAppender; ActivateOptions reopens it at the new path, e.g. "-d=c:\" logs
                    // to c:\CALLEDOR_MigrationJobExecutor.log.
                    FileAppender fileAppender = (FileAppender)LogManager.GetRepository().GetAppenders()[0];
                    fileAppender.File = System.IO.Path.Combine(debugPath, debugLogName);
                    fileAppender.ActivateOptions();
                }
                else if (a.StartsWith("-set_run_on_version="))
                {
                    // 20 is the length of "-set_run_on_version=", so "-set_run_on_version=6.03"
                    // yields "6.03".
                    set_run_on_version = a.Substring(20);
                }
                else if (a.StartsWith("-installshield_path="))
                {
                    string installshield_path = a.Substring(20);
                    // Sets the variable for this process, so code run later in it can read the
                    // path.
                    Environment.SetEnvironmentVariable("INSTALLSHIELD_PATH", installshield_path);
                }
                else if (a.ToLower() == "-ApplyEnvSettings".ToLower()) 
                {
                    b_ApplyEnvSettings = true;
                }
                else if (a.StartsWith("-set_package_build_number=")) 
                {
                    // 26 is the length of "-set_package_build_number="; the value stays empty when
                    // the switch is absent.
                    set_package_build_number = a.Substring(26);
                }
                else
                {
                    m_log.WarnFormat("Unknown option \"{0}\", ignore it.", a);
                    Console.WriteLine(string.Format("Unknown option \"{0}\", ignore it.", a));
                }
                strParms.Append(a + " ");
            }

            m_log.InfoFormat("[{0}] Parms: {1}", m_dbg, strParms.ToString());

            // When set, -f and -set_run_on_version are ignored.
            if (b_ApplyEnvSettings)
            {
                try
                {
                    MigUtil.ApplyEnvSettingsByRunningMode(set_package_build_number);
                }
                catch (Exception expn)
                {
                    m_log.WarnFormat("[{0}] Exception: {1}", m_dbg, expn.ToString());
                    // Prefers the inner exception's HResult, so a wrapped failure reports its
                    // underlying cause.
                    returnCode = expn.InnerException != null ? expn.InnerException.HResult : expn.HResult;
                }
            }
            else if (!string.IsNullOrEmpty(set_run_on_version) && !string.IsNullOrEmpty(jobSetXmlFile) &&
                     float.TryParse(set_run_on_version, numberStyle, cultureEN, out run_on_version))
            {
                // Just Set run_on_version
                m_log.InfoFormat("[{0}] Set run_on_version={1} to {2}", m_dbg, set_run_on_version, jobSetXmlFile);
                // Reads, changes one field and writes the whole file back; exceptions here are not
                // caught and return 0 is reached only on success.
                Migration mig = JobXmlUtil.ReadFromFile(jobSetXmlFile);
                mig.Env.Run_on_version = set_run_on_version;
                JobXmlUtil.WriteToFile(jobSetXmlFile, mig);
                return 0;
            }
            else if (!string.IsNullOrEmpty(set_run_on_version))
            {
                // Reached when a version was given but -f is missing or the value does not parse,
                // e.g. "abc".
                m_log.WarnFormat("[{0}] Invalid -set_run_on_version=\"{1}\" or missing -f option.", m_dbg, set_run_on_version);
                Console.WriteLine(string.Format("Invalid -set_run_on_version=\"{0}\" or missing -f option.", set_run_on_version));
                PrintHelp();
                return 1;
            }
            else
            {
                try
                {
                    // Without -f the empty file name is passed on unchanged.
                    MigrationJobMaster mjm = new MigrationJobMaster(jobSetXmlFile);
                    mjm.DoJobs();

                    MigrationJobs mjs = new MigrationJobs();
                    // Runs only after DoJobs returns; an exception from DoJobs skips it.
                    mjs.Execute();
                }
                catch (Exception e)
                {
                    m_log.WarnFormat("[{0}] Exception: {1}", m_dbg, e.ToString());
                    returnCode = e.InnerException != null ? e.InnerException.HResult : e.HResult;
                }
            }

            return returnCode;
        }
    }
}
