/*
 * Downloads a hotfix package named on the command line, unpacks it into a timestamped folder under
 * C:\ and runs the packaged executables in the order and with the settings from the
 * ExecutableOrder configuration section. Main reads -durl, -dusn and -dpsw and accepts only .zip
 * or .exe URLs. It downloads with up to three attempts and extracts the package and its nested
 * zips. Then, for each enabled configured name found among the extracted executables, it compares
 * a build number from the package with a registry version to decide whether to install. After an
 * install it reads the registry again and requires it to equal the package build. Each return from
 * Main prints a JSON status line and goes through HandleReturnAction, which removes the temp
 * folder before the status becomes the exit code.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Diagnostics;
using Microsoft.Win32;

namespace IxbeRex
{
    class Program
    {
        static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(Program));

        /// <summary>
        /// This is the file name the downloaded zip is saved under inside the temp folder.
        /// Nested-zip scanning skips files with this name.
        /// </summary>
        static string HotFixTempZipName = "ApplyHotfixTemp.zip";

        /// <summary>
        /// Main appends a seconds timestamp to this name at startup, before any cleanup or folder
        /// creation. Every later path built from it therefore points at the current run's folder.
        /// </summary>
        static string HotFixTempFolderName = "ApplyHotfixTemp";
        static string HotFixTempFolderRoot = @"C:\";
        /// <summary>
        /// This is the folder of the running executable. The bundled 7za.exe and __DeleteTempFiles
        /// both resolve paths against it.
        /// </summary>
        static string CurrentDirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);

        /// <summary>
        /// This counts total attempts, not extra retries: DownloadFile calls TryToDownload at most
        /// this many times.
        /// </summary>
        static int downloadRetryTimes = 3;

        /// <summary>
        /// These values are both the process exit code and the ret_code in the printed JSON.
        /// Success is 0 and every other member is a nonzero failure.
        /// </summary>
        enum Status
        {
            Success = 0,
            UnsupportedOperation = 1,
            CannotDeleteTempFiles = 2,
            CannotCreateTempFolder = 3,
            CannotCreateSubTempFolder = 4,
            UnsupportFileFormat = 5,
            CannotDownloadHotfixFile = 6,
            CannotExtractHotfixZipFile = 7,
            CannotExtractSubHotfixZipFile = 8,
            CannotFindExecutableHotfix = 9,
            CannotExtractHotfix = 10,
            CannotGetHotfixNumber = 11,
            CannotFindTMPatch = 12,
            ExecuteTMPatchFailed = 13,
            UpgradeFailed = 14,
            UpgradeToolFailed = 15
        }

        /// <summary>
        /// Removes leftovers next to the executable: the temp zip, and an "ApplyHotfixTemp" folder
        /// without a timestamp. It empties the folder by mirroring an empty folder onto it with
        /// robocopy /purge, then deletes both folders. It returns false on a robocopy failure or
        /// any exception.
        /// </summary>
        static private bool __DeleteTempFiles()
        {
            string hotfixTempDirectory = @"\ApplyHotfixTemp";
            
            try
            {
                //1. delete temp. zip file
                string tempZip = CurrentDirectory + @"\" + Program.HotFixTempZipName;
                if (File.Exists(tempZip))
                {
                    Logger.DebugFormat("[{0}] Deleting {1}", System.Reflection.MethodInfo.GetCurrentMethod().Name, tempZip);
                    File.Delete(tempZip);
                }

                //2. delete temporary directory
                string temporaryDirectory = CurrentDirectory + hotfixTempDirectory;
                string emptyDirectory = Path.Combine(CurrentDirectory, "EmptyFolder");
                if (System.IO.Directory.Exists(temporaryDirectory))
                {
                    Logger.DebugFormat("[{0}] Deleting {1}", System.Reflection.MethodInfo.GetCurrentMethod().Name, temporaryDirectory);

                    if (!System.IO.Directory.Exists(emptyDirectory))
                        System.IO.Directory.CreateDirectory(emptyDirectory);

                    MiscUtility util = new MiscUtility();
                    string command = string.Format("robocopy \"{0}\" \"{1}\" /purge", emptyDirectory, temporaryDirectory);
                    string workDir = CurrentDirectory;
                    int iRetCode = util.ExecuteCommand(command, workDir);
                    // robocopy reports successful runs with codes below 16, so only 16 and above
                    // counts as failure. In that case EmptyFolder is left in place.
                    if (iRetCode >= 16)
                    {
                        return false;
                    }
                    // Directory.Delete without recursion needs each folder to be empty, and the
                    // purge has just emptied the temp folder.
                    System.IO.Directory.Delete(emptyDirectory);
                    System.IO.Directory.Delete(temporaryDirectory);
                }
                return true;
            }
            catch(Exception ex)
            {
                Logger.ErrorFormat("[{0}] Exception: {1} \n{2}", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, ex.StackTrace);
                return false;
            }
        }
        /// <summary>
        /// Cleans up the current run under C:\: a temp zip directly at the root, and the
        /// timestamped temp folder. The zip that Main downloads is saved inside the timestamped
        /// folder, so it is removed by the folder purge.
        /// </summary>
        static private bool DeleteTempFiles()
        {
            try
            {
                //1. delete temp. zip file
                var tempZip = Path.Combine(HotFixTempFolderRoot, Program.HotFixTempZipName);
                if (File.Exists(tempZip))
                {
                    Logger.DebugFormat("[{0}] Deleting {1}", System.Reflection.MethodInfo.GetCurrentMethod().Name, tempZip);
                    File.Delete(tempZip);
                }

                //2. delete temporary directory
                var hotfixTempDirectory = Path.Combine(HotFixTempFolderRoot, Program.HotFixTempFolderName);
                var emptyDirectory = Path.Combine(HotFixTempFolderRoot, "EmptyFolder");
                if (Directory.Exists(hotfixTempDirectory))
                {
                    Logger.DebugFormat("[{0}] hotfixTempDirectory={1}", System.Reflection.MethodInfo.GetCurrentMethod().Name, hotfixTempDirectory);

                    if (!Directory.Exists(emptyDirectory))
                        Directory.CreateDirectory(emptyDirectory);

                    MiscUtility util = new MiscUtility();
                    // Mirroring an empty folder onto the temp folder with /purge deletes all of
                    // its files and subfolders, including the per-hotfix extraction folders.
                    string command = string.Format("robocopy \"{0}\" \"{1}\" /purge", emptyDirectory, hotfixTempDirectory);
                    string workDir = HotFixTempFolderRoot;
                    int iRetCode = util.ExecuteCommand(command, workDir);
                    if(iRetCode>=16)
                    {
                        return false;
                    }
                    Directory.Delete(emptyDirectory);
                    // These deletes run only after a successful purge. If either one throws, the
                    // catch returns false and HandleReturnAction prints CannotDeleteTempFiles.
                    Directory.Delete(hotfixTempDirectory);
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat("[{0}] Exception: {1} \n{2}", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, ex.StackTrace);
                return false;
            }
        }
        /// <summary>
        /// Creates the folder and any missing parents when it is absent. An existing folder counts
        /// as success, and any exception is logged and returns false.
        /// </summary>
        static private bool CreateTempFolder(string tempFolder)
        {
            try
            {
                //create temp folder
                if (!Directory.Exists(tempFolder))
                {
                    Logger.DebugFormat("[{0}] Create {1}", System.Reflection.MethodInfo.GetCurrentMethod().Name, tempFolder);
                    Directory.CreateDirectory(tempFolder);
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat("[{0}] Exception: {1} \n{2}", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, ex.StackTrace);
                return false;
            }
        }
        /// <summary>
        /// Tests the URL's suffix without regard to case, and also accepts a query string after the
        /// extension. For example, "p.ZIP?sig=1" matches through ".zip?", while trailing text that
        /// does not start with "?" matches nothing.
        /// </summary>
        static private bool IsZipFormat(string url)
        {
            var lowerInput = url.Trim().ToLower();
            return lowerInput.EndsWith(".zip") || lowerInput.Contains(".zip?");
        }
        /// <summary>
        /// Applies the same suffix and query-string rule as IsZipFormat, for the .exe extension.
        /// </summary>
        static private bool IsExeFormat(string url)
        {
            var lowerInput = url.Trim().ToLower();
            return lowerInput.EndsWith(".exe") || lowerInput.Contains(".exe?");
        }

        /// <summary>
        /// Calls TryToDownload until an attempt returns true or downloadRetryTimes attempts have
        /// been made, with no pause between attempts. For example, fail, fail, succeed returns true
        /// after three calls, and three failures return false.
        /// </summary>
        static private bool DownloadFile(string url, string destination, string username, string password)
        {
            Logger.DebugFormat("[{0}] Start", System.Reflection.MethodInfo.GetCurrentMethod().Name);

            int retryTimes = 0;
            bool result = false;
            while (retryTimes < downloadRetryTimes && result == false)
            {
                Logger.DebugFormat("[{0}] Retry times = {1}", System.Reflection.MethodInfo.GetCurrentMethod().Name, retryTimes);
                result = Program.TryToDownload(url, destination, username, password);
                retryTimes++;
            }

            Logger.DebugFormat("[{0}] End. Result = {1}", System.Reflection.MethodInfo.GetCurrentMethod().Name, result);
            return result;
        }

        /// <summary>
        /// Makes one download attempt with WebClient, logging the URL, destination and username but
        /// not the password. Credentials are set only when both username and password are nonempty.
        /// Any exception is logged and reported as false.
        /// </summary>
        static private bool TryToDownload(string url, string destination, string username, string password)
        {
            try
            {
                Logger.DebugFormat("[{0}] Url({1}), Destination({2}), UserName({3})",
                    System.Reflection.MethodInfo.GetCurrentMethod().Name, url, destination, username);

                var client = new WebClient();

                if (!String.IsNullOrEmpty(username) && !String.IsNullOrEmpty(password))
                    client.Credentials = new NetworkCredential(username, password);
                client.DownloadFile(url, destination);
                return true;
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat("[{0}] Exception: {1} \n{2}", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Extraction throws when a file of the same name already exists in the destination, and
        /// the catch turns that, like any other error, into false.
        /// </summary>
        static private bool ExtractZipFile(string source, string destination)
        {
            try
            {
                Logger.DebugFormat("[{0}] Source({1}, Destination({2}))",
                    System.Reflection.MethodInfo.GetCurrentMethod().Name, source, destination);
                ZipFile.ExtractToDirectory(source, destination);
                return true;
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat("[{0}] Exception: {1} \n{2}", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, ex.StackTrace);
                return false;
            }
        }
        /// <summary>
        /// Lists the top-level *.zip files in the folder without recursion and returns their full
        /// paths. It skips the downloaded package by comparing the last path segment with
        /// HotFixTempZipName, ignoring case. On an exception it returns whatever was collected so
        /// far.
        /// </summary>
        static private List<string> GetAllZipFilePathes(string sourceDir)
        {
            List<string> filePathes = new List<string>();
            try
            {
                string[] sourceFiles = Directory.GetFiles(sourceDir, "*.zip");
                foreach (string file in sourceFiles)
                {
                    // Splitting on both separators and taking the last piece yields the bare file
                    // name, e.g. "C:\t\a.zip" gives "a.zip".
                    string[] fileDate = file.Split('\\', '/');
                    string zipName = fileDate.Length == 0 ? String.Empty : fileDate[fileDate.Length - 1];
                    if (!zipName.ToLower().Equals(HotFixTempZipName.ToLower()))
                    {
                        Logger.DebugFormat("[{0}] Zipfile:({1})", System.Reflection.MethodInfo.GetCurrentMethod().Name, file);
                        filePathes.Add(file);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat("[{0}] Exception: {1} \n{2}", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, ex.StackTrace);
            }
            return filePathes;
        }
        /// <summary>
        /// Returns bare file names, not paths, of the top-level *.exe files in the folder. Main
        /// matches them against Executor.Name by exact, case-sensitive equality. On an exception
        /// the list collected so far is returned, and an empty list leads Main to
        /// CannotFindExecutableHotfix.
        /// </summary>
        static private List<string> GetAllHotfixExecutableNames(string sourceDir)
        {
            List<string> hotfixExecutables = new List<string>();
            try
            {
                string[] sourceFiles = Directory.GetFiles(sourceDir, "*.exe");
                foreach (string file in sourceFiles)
                {
                    string[] fileDate = file.Split('\\', '/');
                    string exeName = fileDate.Length == 0 ? String.Empty : fileDate[fileDate.Length - 1];
                    if (!exeName.ToLower().Equals(HotFixTempZipName.ToLower()))
                    {
                        Logger.DebugFormat("[{0}] HotfixExecutableFile:({1})", System.Reflection.MethodInfo.GetCurrentMethod().Name, file);
                        if (exeName.ToLower().Contains("tool"))
                        {
                            hotfixExecutables.Insert(hotfixExecutables.Count, exeName);
                        }
                        else
                        {
                            hotfixExecutables.Add(exeName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat("[{0}] Exception: {1} \n{2}", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, ex.StackTrace);
            }
            return hotfixExecutables;
        }
        /// <summary>
        /// Returns the first path Directory.GetFiles reports for *.exe in the folder, or null when
        /// there is none.
        /// </summary>
        static private string GetHotfixExecutablePath(string targetDirectory)
        {
            var executableFiles = Directory.GetFiles(targetDirectory, "*.exe");
            foreach(string filePath in executableFiles)
            {
                string executableFilePath = filePath;

                Logger.DebugFormat("[{0}] Hotfix executable path is ({1})",
                    System.Reflection.MethodInfo.GetCurrentMethod().Name, executableFilePath);
                return executableFilePath;
            }
            return null;
        }
        /// <summary>
        /// Starts the program through the shell with a hidden window and waits for it to end. The
        /// exit code is not read, so true only means the process started and ended. Only an
        /// exception, such as a missing file, gives false.
        /// </summary>
        static private bool ExecuteProcess(string processPath, string arguments)
        {
            Logger.DebugFormat("[{0}] Process ({1}), Arguments({2}))",
                    System.Reflection.MethodInfo.GetCurrentMethod().Name,  processPath, arguments);

            var startInfo = new ProcessStartInfo();
            startInfo.UseShellExecute = true;
            startInfo.FileName = processPath;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.Arguments = arguments;

            try
            {
                using (Process process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat("[{0}] Exception: {1} \n{2}", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, ex.StackTrace);
                return false;
            }
        }
        /// <summary>
        /// Reads Hotfix.ini in the given folder. SkipWhile drops lines until one contains
        /// "ServerBuild=" or "ServerBuild = ", and First takes that line. Splitting on '=' and
        /// trimming piece 1 turns "ServerBuild = 1234" into "1234". A file without the key gives an
        /// empty string. A missing file or any other error is logged and also gives an empty
        /// string, which Main reports as CannotGetHotfixNumber.
        /// </summary>
        static private string GetHotfixNumber(string directory)
        {
            try
            {
                string hotfixIni = directory + @"\Hotfix.ini";
                Logger.DebugFormat("[{0}] Get Hotfix number from ({1}))",
                    System.Reflection.MethodInfo.GetCurrentMethod().Name, hotfixIni);

                var hotfixNumber = string.Empty;
                var lines = File.ReadLines(hotfixIni)
                    .SkipWhile(line => !line.Contains("ServerBuild=") && !line.Contains("ServerBuild = "))
                    .TakeWhile(line => line.Contains("ServerBuild=") || line.Contains("ServerBuild = "));

                if (lines.Count() > 0)
                    hotfixNumber = lines.First().Split('=')[1].Trim();

                Logger.DebugFormat("[{0}] Hotfix number is ({1}))",
                    System.Reflection.MethodInfo.GetCurrentMethod().Name, hotfixNumber);
                return hotfixNumber;
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat("[{0}] Exception: {1} \n{2}", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, ex.StackTrace);
                return string.Empty;
            }
        }  
        /// <summary>
        /// Reads the HotfixVersion string from a fixed HKLM key. When the key is absent, OpenSubKey
        /// yields null and the resulting exception is caught, so the method returns an empty
        /// string. A present key without the value returns null, which callers treat like empty
        /// through IsNullOrEmpty.
        /// </summary>
        static private string GetSystemHotfixVersion()
        {
            try
            {
                Logger.DebugFormat("[{0}] Get system Hotfix version from registry)",
                    System.Reflection.MethodInfo.GetCurrentMethod().Name);

                var currentHotfixVersion = (string)Registry.LocalMachine.OpenSubKey(@"SOFTWARE\AlmeZo\TVCS\HOTFIX").GetValue("HotfixVersion");

                Logger.DebugFormat("[{0}] System Hotfix version is ({1}))",
                    System.Reflection.MethodInfo.GetCurrentMethod().Name, currentHotfixVersion);
                return currentHotfixVersion;
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat("[{0}] Exception: {1} \n{2}", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, ex.StackTrace);
                return string.Empty;
            }
        }
        /// <summary>
        /// Reads the tool version from its own HKLM key. Unlike GetSystemHotfixVersion, an absent
        /// key gives "0" rather than an empty string. With "0", any package build above 0 fails
        /// Main's "already installed" test and is installed.
        /// </summary>
        static private string GetSystemToolHotfixVersion()
        {
            try
            {
                Logger.DebugFormat("[{0}] Get system Tool Hotfix version from registry)",
                    System.Reflection.MethodInfo.GetCurrentMethod().Name);

                string currentHotfixVersion = "0";
                //SaaSTool
                RegistryKey Key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\AlmeZo\TVCS\SaaSTool");
                if (null != Key)
                {
                    currentHotfixVersion = (string)Key.GetValue("SaaSToolVersion");
                }
                Logger.DebugFormat("[{0}] System Tool Hotfix version is ({1}))",
                    System.Reflection.MethodInfo.GetCurrentMethod().Name, currentHotfixVersion);
                return currentHotfixVersion;
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat("[{0}] Exception: {1} \n{2}", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, ex.StackTrace);
                return string.Empty;
            }
        }
        /// <summary>
        /// Doubled braces are literal braces in string.Format, and "" is a quote inside a verbatim
        /// string. For example, Status.UnsupportFileFormat yields
        /// {"settings":{"ret_code":"5","ret_message":"UnsupportFileFormat"}}.
        /// </summary>
        static private string ConvertStatusToJsonString(Status status)
        {
            return string.Format(@"{{""settings"":{{""ret_code"":""{0}"",""ret_message"":""{1}""}}}}", (int)status, status);
        }
        /// <summary>
        /// Removes the current run's temp files, then returns the given status as an int. A cleanup
        /// failure prints an extra CannotDeleteTempFiles JSON line but leaves the returned code
        /// unchanged.
        /// </summary>
        static private int HandleReturnAction(Status returnStatusCode)
        {
            //1. clean temp files and folders
            if (!DeleteTempFiles())
            {
                Console.WriteLine(ConvertStatusToJsonString(Status.CannotDeleteTempFiles));
                Logger.WarnFormat("[{0}] Can't delete temporary folder", System.Reflection.MethodInfo.GetCurrentMethod().Name);
            }

            return Convert.ToInt32(returnStatusCode);
        }
        /// <summary>
        /// Compares the registry version read after an install with the package build as strings,
        /// and returns 0 on an exact match. On an empty registry value or a mismatch it prints
        /// UpgradeFailed, cleans up through HandleReturnAction and returns the UpgradeFailed code,
        /// 14. Because the comparison is textual, "0123" and "123" count as different.
        /// </summary>
        static private int CheckHotfixBuillNumber(string currentHotfixNumber, string ExecutorHotfixNumber)
        {
            int returncode = 0;

            //2. get system version
            if(string.IsNullOrEmpty(currentHotfixNumber))
            {
                Logger.ErrorFormat("[{0}] Cannot get system Hotfix version, end process", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                Console.WriteLine(ConvertStatusToJsonString(Status.UpgradeFailed));
                returncode = HandleReturnAction(Status.UpgradeFailed);
            }
            //3. check system version
            if (!ExecutorHotfixNumber.Equals(currentHotfixNumber))
            {
                Logger.ErrorFormat("[{0}] Hotfix number does not equal to system Hotfix version, upgrade failed, end process", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                Console.WriteLine(ConvertStatusToJsonString(Status.UpgradeFailed));
                returncode = HandleReturnAction(Status.UpgradeFailed);
            }
            return returncode;
        }
        /// <summary>
        /// Runs the whole flow and returns a Status value as the exit code. It parses options,
        /// prepares the temp folder, validates, downloads and extracts the URL, then installs each
        /// matching configured entry in Id order.
        /// </summary>
        static int Main(string[] args)
        {
            //1. configure log4net
            log4net.Config.XmlConfigurator.Configure(new FileInfo("./ApplyHotfix.exe.config"));
            //1.1 create timestamp for temp folder name
            DateTime localDateTime = DateTime.Now;
            // Takes seconds since 1970 from local time, rounded by Convert.ToInt32 to the nearest
            // second. The value serves only to give each run its own temp folder name.
            TimeSpan t1 = localDateTime.Subtract(new DateTime(1970, 1, 1));
            int timeStamp = Convert.ToInt32(t1.TotalSeconds);
            Logger.DebugFormat("[{0}] The timeStamp (TotalSeconds) is ={1}", System.Reflection.MethodInfo.GetCurrentMethod().Name, timeStamp.ToString());
            // Every later path built from HotFixTempFolderName now uses this run's folder,
            // including the cleanup in HandleReturnAction.
            HotFixTempFolderName = HotFixTempFolderName + timeStamp.ToString();
            Logger.DebugFormat("[{0}] New temp folder name is ={1}", System.Reflection.MethodInfo.GetCurrentMethod().Name, HotFixTempFolderName);

            //2. get params from command
            if (args.Length == 0)
            {
                // The cleanup in HandleReturnAction still runs here, but no timestamped folder
                // exists yet.
                Logger.DebugFormat("[{0}] No command, end process", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                Console.WriteLine(ConvertStatusToJsonString(Status.UnsupportedOperation));
                return HandleReturnAction(Status.UnsupportedOperation);
            }

            var cmd = string.Empty;

            string downloadUrl = string.Empty;
            string downloadUsername = string.Empty;
            string downloadPassword = string.Empty;

            // Builds a loggable copy of the command line and picks up option values. Options match
            // without regard to case and take the following argument, and a repeated option
            // overrides the earlier one. The argument after -dpsw is masked, so "-durl u -dpsw s"
            // is logged as "-durl u -dpsw *** ".
            for (var i = 0; i < args.Length; i++)
            {
                cmd += (i > 0 && args[i - 1].ToLower().Equals("-dpsw") ? "***" : args[i]) + " ";
                if (args[i].ToLower().Equals("-durl") && (i + 1) < args.Length)
                {
                    downloadUrl = args[i + 1];
                }
                else if (args[i].ToLower().Equals("-dusn") && (i + 1) < args.Length)
                {
                    downloadUsername = args[i + 1];
                }
                else if (args[i].ToLower().Equals("-dpsw") && (i + 1) < args.Length)
                {
                    downloadPassword = args[i + 1];
                }
            }

            Logger.DebugFormat("[{0}] Received cmd = {1}", System.Reflection.MethodInfo.GetCurrentMethod().Name, cmd);

            //3. make sure to delete temp. files and folder
            __DeleteTempFiles();
            // The result of the leftover cleanup above is ignored, so a failed cleanup does not
            // stop the run. This run's folder is created here, and the URL checks that follow come
            // after it.
            if (!CreateTempFolder(Path.Combine(HotFixTempFolderRoot, Program.HotFixTempFolderName)))
            {
                Console.WriteLine(ConvertStatusToJsonString(Status.CannotCreateTempFolder));
                return HandleReturnAction(Status.CannotCreateTempFolder);
            }

            //4. check the artifacts format
            if (String.IsNullOrEmpty(downloadUrl))
            {
                Logger.ErrorFormat("[{0}] Download Url is empty, end process", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                Console.WriteLine(ConvertStatusToJsonString(Status.UnsupportedOperation));
                return HandleReturnAction(Status.UnsupportedOperation);
            }
            // An empty URL has already been rejected. Only URLs that IsZipFormat or IsExeFormat
            // accept go on to the download.
            if (!Program.IsZipFormat(downloadUrl) && !Program.IsExeFormat(downloadUrl))
            {
                Logger.ErrorFormat("[{0}] Download Url format is invalid, end process", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                Console.WriteLine(ConvertStatusToJsonString(Status.UnsupportFileFormat));
                return HandleReturnAction(Status.UnsupportFileFormat);
            }

            //5. download hotfix artifacts
            if (Program.IsZipFormat(downloadUrl) && !DownloadFile(downloadUrl, Path.Combine(HotFixTempFolderRoot, Program.HotFixTempFolderName, Program.HotFixTempZipName), downloadUsername, downloadPassword))
            {
                Logger.ErrorFormat("[{0}] Download file failed, end process", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                Console.WriteLine(ConvertStatusToJsonString(Status.CannotDownloadHotfixFile));
                return HandleReturnAction(Status.CannotDownloadHotfixFile);
            }

            // A zip is saved as ApplyHotfixTemp.zip and an exe as patch.exe inside the temp
            // folder. A downloaded exe is therefore run only if the configuration has an enabled
            // entry named exactly patch.exe.
            if (Program.IsExeFormat(downloadUrl) && !DownloadFile(downloadUrl, Path.Combine(HotFixTempFolderRoot, Program.HotFixTempFolderName, "patch.exe"), downloadUsername, downloadPassword))
            {
                Logger.ErrorFormat("[{0}] Download file failed, end process", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                Console.WriteLine(ConvertStatusToJsonString(Status.CannotDownloadHotfixFile));
                return HandleReturnAction(Status.CannotDownloadHotfixFile);
            }
           
            //6. extract zip files
            if (Program.IsZipFormat(downloadUrl) && !ExtractZipFile(Path.Combine(HotFixTempFolderRoot, Program.HotFixTempFolderName, Program.HotFixTempZipName), Path.Combine(HotFixTempFolderRoot, Program.HotFixTempFolderName)))
            {
                Logger.ErrorFormat("[{0}] Extract zip file failed, end process", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                Console.WriteLine(ConvertStatusToJsonString(Status.CannotExtractHotfixZipFile));
                return HandleReturnAction(Status.CannotExtractHotfixZipFile);
            }

            // Zips at the top level of the temp folder are extracted into that same folder, and
            // zips inside them are not extracted further. An extracted file whose name already
            // exists makes ExtractZipFile fail and ends the run with
            // CannotExtractSubHotfixZipFile.
            var zipFilePathes = GetAllZipFilePathes(Path.Combine(HotFixTempFolderRoot, Program.HotFixTempFolderName));
            foreach (string zipFilePath in zipFilePathes)
            {
                if (!ExtractZipFile(zipFilePath, Path.Combine(HotFixTempFolderRoot, Program.HotFixTempFolderName)))
                {
                    Console.WriteLine(ConvertStatusToJsonString(Status.CannotExtractSubHotfixZipFile));
                    return HandleReturnAction(Status.CannotExtractSubHotfixZipFile);
                }
            }
            
            //7. check hotfix list
            List<string> hotfixlist = GetAllHotfixExecutableNames(Path.Combine(HotFixTempFolderRoot, Program.HotFixTempFolderName));
            // An empty folder and an error during listing both arrive here as an empty list.
            if (hotfixlist.Count <= 0)
            {
                Console.WriteLine(ConvertStatusToJsonString(Status.CannotFindExecutableHotfix));
                return HandleReturnAction(Status.CannotFindExecutableHotfix);
            }

            //8. execute by hotfix list order
            ExecutableOrder orderList = (ExecutableOrder)ConfigurationManager.GetSection("ExecutableOrder");
            List<Executor> executeList = orderList.ExecutorList;
            foreach(Executor executor in executeList)
            {
                if(executor.Enable && hotfixlist.FindIndex(n => n == executor.Name) > -1)
                {
                    string hotfixName = executor.Name;
                    // Each entry gets its own extraction folder inside the temp folder; for
                    // example, an entry named a.exe gets Temp_a.exe.
                    string hotfixFilePath = Path.Combine(HotFixTempFolderRoot, Program.HotFixTempFolderName, hotfixName);
                    //8.1 create hotfix temp sub folder
                    string subTempFolder = Path.Combine(HotFixTempFolderRoot, Program.HotFixTempFolderName, "Temp_" + hotfixName);
                    //create temp folder
                    if (!CreateTempFolder(subTempFolder))
                    {
                        Console.WriteLine(ConvertStatusToJsonString(Status.CannotCreateSubTempFolder));
                        return HandleReturnAction(Status.CannotCreateSubTempFolder);
                    }
                    //8.2 check hotfix is compressed
                    bool isHotfixTool = false;
                    string hotfixNumber = string.Empty;
                    // Compressed entries are unpacked with the bundled 7za.exe: "x" extracts with
                    // paths, -y answers prompts with yes, and -o sets the output folder. Their
                    // build comes from Hotfix.ini, and "tool" in the name, ignoring case, selects
                    // the tool registry version.
                    if (executor.Compressed)
                    {
                        //8.2.1 extract hotfix
                        if (!ExecuteProcess(CurrentDirectory + @"\7za.exe", "x \"" + hotfixFilePath + "\" -y -o\"" + subTempFolder + "\""))
                        {
                            Logger.ErrorFormat("[{0}] Cannot extract hotfix, end process", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                            Console.WriteLine(ConvertStatusToJsonString(Status.CannotExtractHotfix));
                            return HandleReturnAction(Status.CannotExtractHotfix);
                        }
                        isHotfixTool = hotfixName.ToLower().Contains("tool");
                        hotfixNumber = GetHotfixNumber(subTempFolder);
                    }
                    else
                    {
                        FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(hotfixFilePath);
                        if (myFileVersionInfo != null)
                        {
                            hotfixNumber = myFileVersionInfo.FilePrivatePart.ToString();
                        }
                    }

                    //8.3 get Hotfix number
                    if (string.IsNullOrEmpty(hotfixNumber))
                    {
                        Logger.ErrorFormat("[{0}] Cannot get Hotfix number, end process", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                        Console.WriteLine(ConvertStatusToJsonString(Status.CannotGetHotfixNumber));
                        return HandleReturnAction(Status.CannotGetHotfixNumber);
                    }
                    //8.4 check upgrade or not
                    bool isNoUpgradeNeeded = false;
                    string originalHotfixVersion = string.Empty;
                    // The tool version is read only for compressed entries whose name contains
                    // "tool"; all other entries use the main hotfix version.
                    if (isHotfixTool)
                    {
                        originalHotfixVersion = GetSystemToolHotfixVersion();
                    }
                    else
                    {
                        originalHotfixVersion = GetSystemHotfixVersion();
                    }
                    //8.5 upgrade or not
                    if (!string.IsNullOrEmpty(originalHotfixVersion) && Convert.ToInt32(originalHotfixVersion) >= Convert.ToInt32(hotfixNumber))
                    {
                        isNoUpgradeNeeded = true;
                        Logger.ErrorFormat("[{0}] A newer package (build: {1}) has already been installed.", System.Reflection.MethodInfo.GetCurrentMethod().Name, originalHotfixVersion);
                    }
                    // The install is skipped when the registry version is nonempty and parses to
                    // at least the package build: registry 120 with package 118 skips, and 117
                    // with 118 installs. An empty registry version always installs. A skipped
                    // entry is logged, and the loop moves on to the next entry.
                    if (!isNoUpgradeNeeded)
                    {
                        // Compressed entries are installed by running the patch program extracted
                        // into the sub folder with /S. Uncompressed entries run the downloaded
                        // file itself with executor.Parameter.
                        if (executor.Compressed)
                        {
                            //8.6 apply the extracted hotfix
                            if (!ExecuteProcess(Path.Combine(subTempFolder, "TMPatch.exe"), "/S"))
                            {
                                Logger.ErrorFormat("[{0}] Execute TMPatch failed, end process", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                                Console.WriteLine(ConvertStatusToJsonString(Status.ExecuteTMPatchFailed));
                                return HandleReturnAction(Status.ExecuteTMPatchFailed);
                            }
                            // After an install the registry is read again and must equal the
                            // package build as text. A mismatch returns UpgradeFailed at once, and
                            // later entries are not run.
                            if (isHotfixTool)
                            {
                                int checkHotfixNumber = CheckHotfixBuillNumber(GetSystemToolHotfixVersion(), hotfixNumber);
                                if (checkHotfixNumber != 0)
                                {
                                    return checkHotfixNumber;
                                }
                                Logger.DebugFormat("[{0}] Apply Tool Hotfix success!!", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                            }
                            else
                            {
                                int checkHotfixNumber = CheckHotfixBuillNumber(GetSystemHotfixVersion(), hotfixNumber);
                                if (checkHotfixNumber != 0)
                                {
                                    return checkHotfixNumber;
                                }
                                Logger.DebugFormat("[{0}] Apply Hotfix success!!", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                            }
                        }
                        else
                        {
                            //8.6 apply the hotfix executable
                            if (!ExecuteProcess(hotfixFilePath, executor.Parameter))
                            {
                                Logger.ErrorFormat("[{0}] Execute Hotfix (AlmeZo Apex Central.exe) failed, end process", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                                Console.WriteLine(ConvertStatusToJsonString(Status.ExecuteTMPatchFailed));
                                return HandleReturnAction(Status.ExecuteTMPatchFailed);
                            }
                            // Uncompressed entries are always checked against the main hotfix
                            // registry value, never the tool value.
                            int checkHotfixNumber = CheckHotfixBuillNumber(GetSystemHotfixVersion(), hotfixNumber);
                            if (checkHotfixNumber != 0)
                            {
                                return checkHotfixNumber;
                            }
                            Logger.DebugFormat("[{0}] Apply Hotfix (AlmeZo Apex Central.exe) success!!", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                        }
                    }
                }            
            }

           
            //*. return SUCCESS
            Console.WriteLine(ConvertStatusToJsonString(Status.Success));
            // Control reaches here once every matching entry has been installed or skipped.
            // Success is printed and returned even when no configured entry matched an extracted
            // exe.
            return HandleReturnAction(Status.Success);
        }
    }
}
