/*
 * Merges per-product XML and text fragments, found anywhere under a resource folder, into one main
 * file, with the kind of merge chosen by the first command-line argument. Five kinds
 * (PermissionControl, IDMapping, UIMeta, Auditing, StringTable) work in two passes. A
 * GetProductMergeFile method reads the main file, empties the section being merged, and fills it
 * from every product file in turn, skipping or overwriting entries whose key repeats. A MainMerge
 * method then merges that result into a fresh read of the main file and writes the file back only
 * if no entry clashes with one already there. The schedule kinds edit job steps directly and write
 * without that clash check, and the Logger kind and the scheduler merge insert log4net appender
 * and logger entries into a config file. All data lives in local objects read from and written
 * back to disk; the only field is the log4net logger.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections.Generic;

namespace ProductXmlMerger
{
    /// <summary>
    /// Every member is static; each run performs one merge kind and then returns from Main.
    /// </summary>
    internal class Program
    {
        /// <summary>
        /// Taken from the shared Logger class when the type is initialised, so it exists before
        /// Main configures log4net; every method below writes its progress, warnings and errors
        /// through it.
        /// </summary>
        private static log4net.ILog m_logger = Logger.Instance;

        /// <summary>
        /// Entry point: any exception escaping the merge is caught here and logged instead of
        /// ending the process with an unhandled exception.
        /// </summary>
        private static void Main(string[] args)
        {
            try
            {
                // Loads the log4net settings from the application's config file; it has to run
                // before DoMerge so the merge messages reach the configured appenders.
                log4net.Config.XmlConfigurator.Configure();
                // The bool result is discarded, so a rejected argument list or a merge that found
                // clashes shows up only in the log.
                DoMerge(args);
            }
            catch (Exception ex)
            {
                // Anything thrown by a merge, such as a failed numeric conversion or a file that
                // cannot be read, lands here with its full stack trace.
                m_logger.ErrorFormat("Exception: {0}", ex.ToString());
            }

        }

        /// <summary>
        /// Parses the arguments and dispatches to one merge kind. It returns false for a wrong
        /// argument count, a missing main file, an unknown type, a missing language or no matching
        /// product files, and true after any merge that ran, even when that merge reported clashes
        /// and left the main file unchanged.
        /// </summary>
        private static bool DoMerge(string[] args)
        {
            string sType = "";
            string sMainXmlFile = "";
            string sProductResourceFolderPath = "";
            string sL10NType = "";

            // Three arguments are type, main file and product folder; a fourth, the language type,
            // is read only by Auditing and StringTable. Any other count goes to the else branch
            // and is rejected.
            if (args.Length >=3 && args.Length <=4)
            {
                sType = args[0];
                sMainXmlFile = args[1];
                sProductResourceFolderPath = args[2];
                // With three arguments the language stays empty, which the Auditing and
                // StringTable cases reject further down.
                sL10NType = args.Length==3 ? "" : args[3];
                // The main file must exist for every type, including Logger, where it is the
                // config file that receives the new entries.
                if (!File.Exists(sMainXmlFile))
                {
                    m_logger.ErrorFormat("[MainXmlFile]:\"{0}\"  does not exist.", sMainXmlFile);
                    return false;
                }
                    


                // The match is exact and case-sensitive, so "uimeta" falls through to the default
                // branch.
                switch (sType)
                {
                    case "Logger":
                        {
                            // Here the third argument, which the other kinds treat as a folder, is
                            // passed as the product name, with the fixed prefix "WebUI" and a
                            // folder depth of 2. For product "Foo" this adds appender
                            // "Appender_Foo" writing to "..\..\DebugLog\WebUI_Foo.log" and a
                            // logger named "Foo".
                            addLogger(sMainXmlFile,args[2],"WebUI",2);
                            break;
                        }
                    case "PermissionControl":
                        {
                            // The search is recursive, so a file with this exact name at any depth
                            // below the folder is picked up. Directory.GetFiles promises no order,
                            // and that order decides which product file is read first.
                            string[] filesOfReadOnly = Directory.GetFiles(sProductResourceFolderPath, "PermissionControl.xml", SearchOption.AllDirectories);
                            if (filesOfReadOnly.Length < 1)
                            {
                                m_logger.WarnFormat("[ProductResourceFolderPath]:\"{0}\"  does not found any files of PermissionControl.xml.", sProductResourceFolderPath);
                                return false;
                            }
                            // First pass builds the product-only resource list; second pass folds
                            // it into the main file.
                            ReadOnly.tmcm ReadOnlyMerged = ReadOnlyGetProductMergeFile(sMainXmlFile, filesOfReadOnly);
                            ReadOnlyMainMerge(sMainXmlFile, ReadOnlyMerged);
                            break;
                        }
                    case "IDMapping":
                        {
                            // Same recursive search; the IDMapping merge below fails with an
                            // exception if any of these files lacks the fixed category.
                            string[] filesOfIDMapping = Directory.GetFiles(sProductResourceFolderPath, "IDMapping.xml", SearchOption.AllDirectories);
                            if (filesOfIDMapping.Length < 1)
                            {
                                m_logger.WarnFormat("[ProductResourceFolderPath]:\"{0}\"  does not found any files of IDMapping.xml.", sProductResourceFolderPath);
                                return false;
                            }
                            // Two passes: merge all product files into one category, then merge
                            // that category into the main file.
                            IDMapping.IDMapping IDMappingMerged = IDMappingGetProductMergeFile(sMainXmlFile, filesOfIDMapping);
                            IDMappingMainMerge(sMainXmlFile, IDMappingMerged);
                            break;

                        }
                    case "UIMeta":
                        {
                            // Every match must carry an InformationMetaData entry with the fixed
                            // ProductID, or the first pass throws when it reads that file.
                            string[] filesOfUIMeta = Directory.GetFiles(sProductResourceFolderPath, "UIMeta.xml", SearchOption.AllDirectories);
                            if (filesOfUIMeta.Length < 1)
                            {
                                m_logger.WarnFormat("[ProductResourceFolderPath]:\"{0}\"  does not found any files of UIMeta.xml.", sProductResourceFolderPath);
                                return false;
                            }
                            // Two passes, as for IDMapping, but keyed by ValueSetID and item Id.
                            UIMeta.InformationMetaDatas UIMetaMerged = UIMetaGetProductMergeFile(sMainXmlFile, filesOfUIMeta);
                            UIMetaMainMerge(sMainXmlFile, UIMetaMerged);
                            break;

                        }
                    case "ScheduleJob":
                        {
                            // The scheduler merge has no intermediate pass; the file list goes
                            // straight to CMEFScheduleJobMainMerge, which rewrites the main file.
                            string[] filesOfScheduleJobs = Directory.GetFiles(sProductResourceFolderPath, "CMEFSchedulerSetting.xml", SearchOption.AllDirectories);
                            if (filesOfScheduleJobs.Length < 1)
                            {
                                m_logger.WarnFormat("[ProductResourceFolderPath]:\"{0}\"  does not found any files of CMEFScheduleJob.xml.", sProductResourceFolderPath);
                                return false;
                            }
                            // Product job ids are discarded there, and all jobs are renumbered
                            // from 1 in file order with the main file first.
                            CMEFScheduleJobMainMerge(sMainXmlFile, filesOfScheduleJobs);
                            break;
                        }
                    case "ScheduleJobSetting":
                        {
                            // Product job-setting files are found recursively by exact name; at
                            // least one is required before the main file is read.
                            string[] filesOfReadOnly = Directory.GetFiles(sProductResourceFolderPath, "ApexCentralScheduleJobSetting.xml", SearchOption.AllDirectories);
                            if (filesOfReadOnly.Length < 1)
                            {
                                m_logger.WarnFormat("[ProductResourceFolderPath]:\"{0}\"  does not found any files of ApexCentralScheduleJobSetting.xml.", sProductResourceFolderPath);
                                return false;
                            }

                            // The main schedule is read once; matching jobs in this object receive
                            // the new steps, and it is written back only if at least one job
                            // matched.
                            ScheduleJob.ScheduleJobSetting scheduleJobSettingMerged = ScheduleJob.ScheduleJobXmlUtil.ReadFromFile(sMainXmlFile);
                            // One helper instance reads every product file through its generic
                            // ReadFromFile.
                            ApexCentralScheduleJobSetting.ApexCentralScheduleJobSettingHelper apexCentralScheduleJobSettingHelper = new ApexCentralScheduleJobSetting.ApexCentralScheduleJobSettingHelper();
                            // Empty accumulator that collects product jobs by id across all files
                            // before anything touches the main schedule.
                            ApexCentralScheduleJobSetting.ScheduleJobSetting apexCentralScheduleJobSettingMerged = new ApexCentralScheduleJobSetting.ScheduleJobSetting();

                            // Each file has its own try, so a file that fails to read or parse is
                            // logged and skipped while the remaining files are still merged.
                            foreach (string fileName in filesOfReadOnly)
                            {
                                try
                                {
                                    m_logger.DebugFormat("Read file={0}", fileName);
                                    ApexCentralScheduleJobSetting.ScheduleJobSetting acScheduleJobSetting = apexCentralScheduleJobSettingHelper.ReadFromFile<ApexCentralScheduleJobSetting.ScheduleJobSetting>(fileName);
                                    m_logger.Debug("Read end");

                                    foreach (ApexCentralScheduleJobSetting.Job job in acScheduleJobSetting.job)
                                    {
                                        m_logger.DebugFormat("Scan temporary job >> job ID={0}", job.id.ToString());
                                        // A job with no steps adds nothing: it is neither appended
                                        // nor used to create an accumulator entry.
                                        if (job.jobStep.Count > 0)
                                        {
                                            m_logger.DebugFormat("The count of steps={0}", job.jobStep.Count.ToString());
                                            // FindIndex returns -1 when no job with this id has
                                            // been collected yet, which selects the add branch
                                            // below.
                                            int key = apexCentralScheduleJobSettingMerged.job.FindIndex(nj => nj.id == job.id);
                                            m_logger.DebugFormat("key={0}", key.ToString());
                                            if (key > -1)
                                            {
                                                // A job id that appears in several files gets one
                                                // accumulator entry, with steps in file order.
                                                // Example: job 7 with steps A, B in the first file
                                                // and C in the second ends up as one job 7 with A,
                                                // B, C.
                                                apexCentralScheduleJobSettingMerged.job[key].jobStep.AddRange(job.jobStep);
                                            }
                                            else
                                            {
                                                // The first occurrence is stored as it is; later
                                                // same-id steps are appended to this object's own
                                                // step list.
                                                apexCentralScheduleJobSettingMerged.job.Add(job);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    m_logger.Error(ex.ToString());
                                }
                            }
                            // With nothing collected (every file failed or held only step-less
                            // jobs), the main file is left untouched.
                            if (apexCentralScheduleJobSettingMerged.job.Count > 0)
                            {
                                // Counts main-file jobs that matched a collected job; it decides
                                // whether the file is rewritten.
                                int nUpdateJobs = 0;
                                foreach (ApexCentralScheduleJobSetting.Job job in apexCentralScheduleJobSettingMerged.job)
                                {
                                    // Matches the main job's string id against the collected job's
                                    // id turned into text. A collected job with no match in the
                                    // main schedule is dropped; no new jobs are created here.
                                    ScheduleJob.ScheduleJobSettingJob sameIdJob = scheduleJobSettingMerged.Job.FirstOrDefault(scheduleJob => scheduleJob.id == job.id.ToString());
                                    if (sameIdJob != null)
                                    {
                                        // New step ids start at 1 when the matched job has no
                                        // steps yet.
                                        int _jobStepIdCount = 1;

                                        if (sameIdJob.JobStep.Length != 0)
                                        {
                                            // The next id is one more than the largest numeric
                                            // step id. Example: existing ids "1", "3", "2" sort to
                                            // 1, 2, 3, so new steps start at 4. A non-numeric id
                                            // makes Convert.ToInt32 throw, and Main's catch logs
                                            // it.
                                            _jobStepIdCount = Convert.ToInt32(sameIdJob.JobStep.OrderBy(jobStep => Convert.ToInt32(jobStep.id)).Last().id) + 1;
                                        }

                                        // New steps are gathered here and appended in one go after
                                        // the loop, so existing steps keep their ids and order.
                                        List<ScheduleJob.ScheduleJobSettingJobJobStep> listScheduleJobSettingJobJobStep = new List<ScheduleJob.ScheduleJobSettingJobJobStep>();

                                        foreach (ApexCentralScheduleJobSetting.JobStep jobStep in job.jobStep)
                                        {
                                            m_logger.DebugFormat(
                                                "Add schedule step >> job ID={0}, step ID={1}, type={2}, function name={3}, dll name={4}",
                                                job.id.ToString(), _jobStepIdCount.ToString(), jobStep.type.ToString(), jobStep.functionName, jobStep.dllName);

                                            ScheduleJob.ScheduleJobSettingJobJobStep jStep = new ScheduleJob.ScheduleJobSettingJobJobStep();

                                            // Only types 1 and 2 are converted. Type 1 also
                                            // carries dllName, type 2 does not, and both get "1"
                                            // as success and fail action. Any other type is
                                            // skipped without using an id. Example: next id 4 with
                                            // types 1, 3, 2 gives ids 4 and 5, and the type-3 step
                                            // is dropped.
                                            if (jobStep.type == 1)
                                            {
                                                jStep.Value = jobStep.functionName;
                                                jStep.dllName = jobStep.dllName;
                                                jStep.id = _jobStepIdCount.ToString();
                                                jStep.name = jobStep.name;
                                                jStep.on_success_action = "1";
                                                jStep.on_fail_action = "1";
                                                jStep.type = jobStep.type.ToString();
                                                listScheduleJobSettingJobJobStep.Add(jStep);
                                                _jobStepIdCount++;
                                            }
                                            else if (jobStep.type == 2)
                                            {
                                                jStep.Value = jobStep.functionName;
                                                jStep.id = _jobStepIdCount.ToString();
                                                jStep.name = jobStep.name;
                                                jStep.on_success_action = "1";
                                                jStep.on_fail_action = "1";
                                                jStep.type = jobStep.type.ToString();
                                                listScheduleJobSettingJobJobStep.Add(jStep);
                                                _jobStepIdCount++;
                                            }
                                        }

                                        // The new steps go after the existing ones; existing steps
                                        // are not renumbered.
                                        sameIdJob.JobStep = sameIdJob.JobStep.Concat(listScheduleJobSettingJobJobStep).ToArray();

                                        // Counted even if no step was converted, so a matched job
                                        // whose steps are all of other types still causes the
                                        // rewrite below.
                                        nUpdateJobs++;
                                    }
                                }

                                // Rewrites the main schedule only when at least one job matched.
                                if (nUpdateJobs > 0)
                                {
                                    m_logger.Debug("Overwrite the old file");
                                    ScheduleJob.ScheduleJobXmlUtil.WriteToFile(sMainXmlFile, scheduleJobSettingMerged);
                                }
                            }
                            break;
                        }
                    case "LogPurge":
                        {
                            // Collects stored-procedure names from every list file found
                            // recursively under the product folder.
                            string[] logPurgeSPListFiles = Directory.GetFiles(sProductResourceFolderPath, "DataPurgeSPList.txt", SearchOption.AllDirectories);
                            // Keeps the names in first-seen order with duplicates removed, which
                            // is the order new steps are added in.
                            List<string> logPurgeSPFilesNames = new List<string>();

                            if (logPurgeSPListFiles.Length < 1)
                            {
                                m_logger.WarnFormat("[ProductResourceFolderPath]:\"{0}\"  does not found any files of DataPurgeSPList.txt.", sProductResourceFolderPath);
                                return false;
                            }

                            foreach (string fileName in logPurgeSPListFiles)
                            {
                                // Every line is a candidate name; a blank line becomes an empty
                                // name and is treated like any other.
                                foreach (string line in File.ReadAllLines(fileName))
                                {
                                    string processed_line = line;
                                    // Removes an exact ".sql" suffix, so "Purge_A.sql" and
                                    // "Purge_A" both become "Purge_A" and count as one name.
                                    if (processed_line.EndsWith(".sql"))
                                    {
                                        processed_line = processed_line.Substring(0, processed_line.Length - 4);
                                    }

                                    // List.Contains uses ordinary string equality, so names
                                    // differing only in case stay separate entries.
                                    if (!logPurgeSPFilesNames.Contains(processed_line))
                                    {
                                        logPurgeSPFilesNames.Add(processed_line);
                                    }
                                }
                            }

                            // Adds one schedule step per collected name that the purge job does
                            // not already hold.
                            LogPurgeScheduleMerge(sMainXmlFile, logPurgeSPFilesNames);

                            break;

                        }
                    case "Auditing":
                        {
                            // The language type selects which localized audit files take part, so
                            // Auditing needs the fourth argument.
                            if (sL10NType == "")
                            {
                                m_logger.WarnFormat("Need input params of [L10NType]  for  Auditing !");
                                return false;
                            }

                            string[] AuditingFiles = Directory.GetFiles(sProductResourceFolderPath, "AuditUserEventLog.xml", SearchOption.AllDirectories);
                            List<string> filesOfAuditing = new List<string>();

                            foreach (var _filename in AuditingFiles)
                            {
                                // A plain case-sensitive substring test on the full path. Example:
                                // "en_US" keeps "...\en_US\AuditUserEventLog.xml", but also any
                                // other path that contains that text.
                                if (_filename.Contains(sL10NType))
                                {
                                    filesOfAuditing.Add(_filename);
                                }
                            }
                            // Files exist but none match the language: no merge, and the call
                            // fails.
                            if (filesOfAuditing.Count < 1)
                            {
                                m_logger.WarnFormat("[ProductResourceFolderPath]:\"{0}\"  does not found any files of AuditUserEventLog.xml where L10NType = \"{1}\".", sProductResourceFolderPath, sL10NType);
                                return false;
                            }
                            // Two passes keyed by EVENT_ID.
                            Auditing.TMCM AuditingMerged = AuditingGetProductMergeFile(sMainXmlFile, filesOfAuditing);
                            AuditingMainMerge(sMainXmlFile, AuditingMerged);
                            break;
                        }

                    case "StringTable":
                        {
                            // StringTable also needs the language type; it selects both the files
                            // and the Language element merged.
                            if (sL10NType == "")
                            {
                                m_logger.WarnFormat("Need input params of [L10NType]  for  Auditing !");
                                return false;
                            }

                            string[] StringTableFiles = Directory.GetFiles(sProductResourceFolderPath, "StringTable.xml", SearchOption.AllDirectories);
                            List<string> filesOfStringTable = new List<string>();

                            foreach (var _filename in StringTableFiles)
                            {
                                // The same substring filter on the full path as for Auditing.
                                if (_filename.Contains(sL10NType))
                                {
                                    filesOfStringTable.Add(_filename);
                                }
                            }
                            if (filesOfStringTable.Count < 1)
                            {
                                m_logger.WarnFormat("[ProductResourceFolderPath]:\"{0}\"  does not found any files of StringTable.xml where L10NType = \"{1}\".", sProductResourceFolderPath, sL10NType);
                                return false;
                            }
                            // The language is passed to both passes, which read and write only the
                            // Language element of that type.
                            StringTable.StringTables StringTableMerged = StringTableGetProductMergeFile(sMainXmlFile, filesOfStringTable, sL10NType);
                            StringTableMainMerge(sMainXmlFile, StringTableMerged, sL10NType);
                            break;
                        }
                    default:
                        {
                            // An unknown type leaves every file untouched and fails the call.
                            m_logger.ErrorFormat("The input params of [type]:\"{0}\" was not defined!", sType);
                            return false;
                        }
                }
            }
            else 
            {
                m_logger.ErrorFormat("The format of input params was wrong!");
                return false;
            }

            // Reached after any merge that ran, whatever that merge returned.
            return true;
        }

        #region addLogger
        /// <summary>
        /// Builds one log4net appender fragment and one logger fragment for a product, inserts both
        /// under the log4net node of the given config file, and saves it. Returns false only when
        /// that update throws.
        /// </summary>
        private static bool addLogger(string strFileName, string strProductName, string strLogFilePrefixName, int nFolderDepth)
        {
            m_logger.InfoFormat("Enter addLogger, ConfigName:{0}, ProductName:{1}", strFileName, strProductName);

            bool blRet = true;
            // Both new fragments are placed under this node of the config file.
            string strXPath = "/configuration/log4net";
            StringBuilder sbPath = new StringBuilder();

            //Get correct LogFile path based on nFolderDepth
            for (int i = 0; i < nFolderDepth; i++)
            {
                // Each level adds "..\" to the log path. Depth 2 gives "..\..\"; depth 0 gives
                // nothing, so the log file lands in "DebugLog\" relative to the process.
                sbPath.Append(@"..\");
            }

            //Creating updating nodes.
            string strNewAppender =
                "<appender name=\"{0}\" type=\"log4net.Appender.RollingFileAppender\">" +
                "<file value=\"{2}DebugLog\\{1}.log\" />" +
                "<appendToFile value=\"true\" />" +
                "<maximumFileSize value=\"4MB\" />" +
                "<maxSizeRollBackups value=\"32\" />" +
                "<layout type=\"log4net.Layout.PatternLayout\">" +
                "<conversionPattern value=\"%date %timestamp [%thread] %-5level [%C{{1}}.%M] - %message [%file%line] %newline \" />" +
                "</layout>" +
                "</appender>";
            // additivity="false" keeps this logger's events out of parent loggers' appenders, and
            // level ALL lets every message through to the single referenced appender.
            string strNewLogger =
                "<logger name=\"{0}\" additivity=\"false\">" +
                "<level value=\"ALL\" />" +
                "<appender-ref ref=\"{1}\" />"
                + "</logger>";

            // Example: product "Foo" and prefix "WebUI" give appender "Appender_Foo", log file
            // name "WebUI_Foo" and logger "Foo".
            string strAppenderName = string.Format("Appender_{0}", strProductName);
            string strDebugFileName = string.Format("{0}_{1}", strLogFilePrefixName, strProductName); ;
            string strLoggerName = string.Format("{0}", strProductName);

            // Fills {0} with the appender name, {1} with the file name and {2} with the relative
            // path. The doubled braces in the pattern come out of string.Format as the
            // single-brace "%C{1}" that log4net expects.
            string strNode1 = string.Format(strNewAppender, strAppenderName, strDebugFileName, sbPath.ToString());
            // The logger's appender-ref must equal the appender name created above, or the logger
            // writes nowhere.
            string strNode2 = string.Format(strNewLogger, strLoggerName, strAppenderName);

            m_logger.InfoFormat("Add Logger [{0}] for Debug log file [{1}]", strLoggerName, strDebugFileName);

            //Start to update config file.
            try
            {
                // Save is reached only after both AddElement calls return, so an exception in
                // either one skips the save.
                ConfigUpdator configObj = new ConfigUpdator();
                configObj.ConfigFile = strFileName;

                configObj.AddElement(strXPath, strNode1);
                configObj.AddElement(strXPath, strNode2);

                configObj.Save();
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as false; callers in this class do not check
                // the result.
                m_logger.ErrorFormat("Exception: {0}", ex.ToString());
                blRet = false;
            }
            m_logger.InfoFormat("Leave addLogger:{0}", blRet);
            return blRet;
        }
        #endregion  addLogger

        #region Read Only MainMerge
        /// <summary>
        /// Builds the product-only part of the PermissionControl merge. It takes the main file's
        /// structure, empties its pages and resources, and adds each product file's resources in
        /// file order. A resource equal on all five key fields to one already added is skipped with
        /// a warning, so the first file wins.
        /// </summary>
        private static ReadOnly.tmcm ReadOnlyGetProductMergeFile(string MainXmlFile, string[] filesOfReadOnly)
        {
            m_logger.InfoFormat("==== [ReadOnlyGetProductMergeFile] function start =====");
            ReadOnly.tmcm ReadOnlyMainFile = ReadOnly.ReadOnlyXmlUtil.ReadFromFile(MainXmlFile);
            // Pages are emptied and not refilled; ReadOnlyMainMerge reads only resources from this
            // result, so the main file's pages come from its own fresh read.
            ReadOnlyMainFile.UIs.Pages.Page.Clear();
            // Emptied so that clashes found here are only between product files, not with the main
            // file.
            ReadOnlyMainFile.RestfulResources.Resource.Clear();
            int nFileCount = filesOfReadOnly.Count();

            for (int i = 0; i < nFileCount; i++)
            {
                ReadOnly.tmcm pReadOnly = ReadOnly.ReadOnlyXmlUtil.ReadFromFile(filesOfReadOnly[i]);

                foreach (var pResource in pReadOnly.RestfulResources.Resource)
                {
                    // The key is MenuID, Path, Method, Action and PermissionCheck together. Two
                    // entries that differ only in Action are both kept.
                    if (ReadOnlyMainFile.RestfulResources.Resource.Where(X => X.MenuID == pResource.MenuID && X.Path == pResource.Path && X.Method == pResource.Method && X.Action == pResource.Action && X.PermissionCheck == pResource.PermissionCheck).FirstOrDefault() == null)
                    {
                        ReadOnlyMainFile.RestfulResources.Resource.Add(pResource);
                    }
                    else
                    {
                        m_logger.WarnFormat("[ReadOnlyGetProductMergeFile]There are some duplicate tags in ProductXmls! MenuID => [{0}] Path => [{1}] Method => [{2}] Action => [{3}] PermissionCheck=>[{4}]. ", pResource.MenuID, pResource.Path, pResource.Method, pResource.Action, pResource.PermissionCheck);
                    }
                }
            }

            m_logger.InfoFormat("==== [ReadOnlyGetProductMergeFile] function End =====");

            return ReadOnlyMainFile;
        }

        /// <summary>
        /// Adds the merged product resources to a fresh read of the main file, using the same
        /// five-field key. A resource already in the main file is not overwritten but marks the
        /// merge as clashing, and any clash means nothing is written.
        /// </summary>
        private static bool ReadOnlyMainMerge(string MainXmlFile, ReadOnly.tmcm apMerged)
        {

            m_logger.InfoFormat("==== [ReadOnlyMainMerge] function start =====");
            // Read again from disk, independent of the intermediate object whose sections were
            // emptied.
            ReadOnly.tmcm pTcmJson = ReadOnly.ReadOnlyXmlUtil.ReadFromFile(MainXmlFile);
            bool bDuplicated = false;

            foreach (var pResource in apMerged.RestfulResources.Resource)
            {
                if (pTcmJson.RestfulResources.Resource.Where(X => X.MenuID == pResource.MenuID && X.Path == pResource.Path && X.Method == pResource.Method && X.Action == pResource.Action && X.PermissionCheck == pResource.PermissionCheck).FirstOrDefault() == null)
                {
                    pTcmJson.RestfulResources.Resource.Add(pResource);
                }
                else
                {
                    m_logger.WarnFormat("[ReadOnlyGetProductMergeFile]There are some duplicate tags between  MainXml and ProductXml! MenuID => [{0}] Path => [{1}] Method => [{2}]  Action => [{3}]. Action => [{3}] PermissionCheck => [{4}]. ",
                        pResource.MenuID,
                        pResource.Path,
                        pResource.Method,
                        pResource.Action,
                        pResource.PermissionCheck);

                    // One clash is enough to block the write, yet the loop goes on so every clash
                    // is logged.
                    bDuplicated = true;
                }
            }

            // With clashes the main file keeps its earlier content, and the false result is
            // ignored by DoMerge.
            if (!bDuplicated)
            {
                ReadOnly.ReadOnlyXmlUtil.WriteToFile(MainXmlFile, pTcmJson);
                m_logger.InfoFormat("[ReadOnlyMainMerge] Merge Complete!");
                m_logger.InfoFormat("==== [ReadOnlyMainMerge] function end =====");
                return true;
            }
            else
            {
                m_logger.WarnFormat("[ReadOnlyMainMerge] Merge Complete with duplicated items!");
                m_logger.InfoFormat("==== [ReadOnlyMainMerge] function end =====");
                return false;
            }
        }

        #endregion Read Only MainMerge

        #region IDMapping MainMerge
        /// <summary>
        /// Builds the merged ID-mapping category. It takes the main file's category with the fixed
        /// Type, empties its table mapping items, ID-mapping tables and message categories, and
        /// then folds in every product file's tables of that category. The returned object is a
        /// fresh read of the main file with this category swapped in.
        /// </summary>
        private static IDMapping.IDMapping IDMappingGetProductMergeFile(string MainXmlFile, string[] filesOfIDMapping)
        {
            m_logger.InfoFormat("==== [IDMappingGetProductMergeFile] function start =====");

            // FirstOrDefault gives null if the main file has no category of this Type, and the
            // Clear calls that follow would then throw.
            IDMapping.Category IDMappingResultTmp = IDMapping.IDMappingXmlUtil.ReadFromFile(MainXmlFile).Category.Where(X => X.Type == "SELDEVEX_PRODUCT_TVCS").FirstOrDefault();

            // Emptied so the result holds only product data; these two lists are not refilled
            // here.
            IDMappingResultTmp.TableMapping.Item.Clear();
            IDMappingResultTmp.IDMappingTable.Clear();
            IDMappingResultTmp.MessageIDMappingTable.MessageCategory.Clear();

            int nFileCount = filesOfIDMapping.Count();

            for (int i = 0; i < nFileCount; i++)
            {
                IDMapping.IDMapping pIDMapping = IDMapping.IDMappingXmlUtil.ReadFromFile(filesOfIDMapping[i]);

                IDMapping.Category IDMappingTmp = pIDMapping.Category.Where(x => x.Type == "SELDEVEX_PRODUCT_TVCS").FirstOrDefault();

                IDMapping.TableMapping pTableMapping = IDMappingTmp.TableMapping;
                IDMapping.MessageIDMappingTable pMessageIDMappingTable = pIDMapping.Category.Where(x => x.Type == "SELDEVEX_PRODUCT_TVCS").FirstOrDefault().MessageIDMappingTable;

                foreach (var pIDMappingTableTmp in IDMappingTmp.IDMappingTable)
                {
                    // A table name not yet seen is taken whole, with all its MapItems.
                    if (!IDMappingResultTmp.IDMappingTable.Select(X => X.Name).Contains(pIDMappingTableTmp.Name))
                    {
                        IDMappingResultTmp.IDMappingTable.Add(pIDMappingTableTmp);
                    }
                    else if(pIDMappingTableTmp.MapItem.Count>0)
                    {
                        // A repeated table name merges item by item; a repeated table with no
                        // items changes nothing.
                        foreach(IDMapping.MapItem pMapItem in pIDMappingTableTmp.MapItem)
                        {
                            // An item ID new to this table is appended to the table already
                            // collected.
                            if(!IDMappingResultTmp.IDMappingTable.Where(y => y.Name == pIDMappingTableTmp.Name).FirstOrDefault().MapItem.Select(X => X.ID).Contains(pMapItem.ID))
                            {
                                IDMappingResultTmp.IDMappingTable.Where(y => y.Name == pIDMappingTableTmp.Name).FirstOrDefault().MapItem.Add(pMapItem);
                            }
                            else
                            {
                                // A repeated ID takes the later file's Name and AliasName, and the
                                // earlier item's other fields stay. Example: ID 5 named "A" in
                                // file 1 and "B" in file 2 ends up as one item named "B".
                                IDMappingResultTmp.IDMappingTable.Where(y => y.Name == pIDMappingTableTmp.Name).FirstOrDefault().MapItem.Where(x => x.ID == pMapItem.ID).FirstOrDefault().Name = pMapItem.Name;
                                IDMappingResultTmp.IDMappingTable.Where(y => y.Name == pIDMappingTableTmp.Name).FirstOrDefault().MapItem.Where(x => x.ID == pMapItem.ID).FirstOrDefault().AliasName = pMapItem.AliasName;
                                m_logger.WarnFormat("[IDMappingGetProductMergeFile]There are some duplicate tags in ProductXmls ! <MapItem> ID => [{0}] has been overwrited.  ", pMapItem.ID);
                            }
                        }
                    }
                }
            }

            // A fresh read supplies the other categories unchanged.
            IDMapping.IDMapping IDMappingResult = IDMapping.IDMappingXmlUtil.ReadFromFile(MainXmlFile);
            // RemoveAll drops every category of this Type, and the single merged one is added back
            // at the end of the list.
            IDMappingResult.Category.RemoveAll(x => x.Type == "SELDEVEX_PRODUCT_TVCS");
            IDMappingResult.Category.Add(IDMappingResultTmp);


            m_logger.InfoFormat("==== [IDMappingGetProductMergeFile] function End =====");

            return IDMappingResult;
        }
        /// <summary>
        /// Folds the merged product tables into the main file's category of the fixed Type. New
        /// tables and new item IDs are added; an ID already in the main file's table of the same
        /// name is left as it is and marks a clash. The file is written only if there is no clash.
        /// </summary>
        private static bool IDMappingMainMerge(string MainXmlFile, IDMapping.IDMapping apMerged)
        {

            m_logger.InfoFormat("==== [IDMappingMainMerge] function start =====");
            bool bDuplicated = false;
            // The whole document and the category to edit come from two separate reads; the edited
            // category later replaces the document's own copy.
            IDMapping.IDMapping pTcmJson = IDMapping.IDMappingXmlUtil.ReadFromFile(MainXmlFile);
            IDMapping.Category pNowXml = IDMapping.IDMappingXmlUtil.ReadFromFile(MainXmlFile).Category.Where(X => X.Type == "SELDEVEX_PRODUCT_TVCS").FirstOrDefault();

            IDMapping.TableMapping pTableMapping = apMerged.Category.Where(x => x.Type == "SELDEVEX_PRODUCT_TVCS").FirstOrDefault().TableMapping;         
            // Only the IDMappingTable list of the merged category is used, so the table mapping
            // and message tables written back are the main file's own.
            IDMapping.Category IDMappingTmp = apMerged.Category.Where(x => x.Type == "SELDEVEX_PRODUCT_TVCS").FirstOrDefault();
            IDMapping.MessageIDMappingTable pMessageIDMappingTable = apMerged.Category.Where(x => x.Type == "SELDEVEX_PRODUCT_TVCS").FirstOrDefault().MessageIDMappingTable;
            
            foreach (var pIDMappingTableTmp in IDMappingTmp.IDMappingTable)
            {
                // A table name missing from the main category is added whole.
                if (!pNowXml.IDMappingTable.Select(X => X.Name).Contains(pIDMappingTableTmp.Name))
                {
                    pNowXml.IDMappingTable.Add(pIDMappingTableTmp);
                }
                else if(pIDMappingTableTmp.MapItem.Count>0)
                {
                    foreach (IDMapping.MapItem pMapItem in pIDMappingTableTmp.MapItem)
                    {
                        // Example: the main table "T" holds IDs 1 and 2 and the product "T" holds
                        // 2 and 3. ID 3 is added, ID 2 marks a clash, and the file is not written.
                        if (!pNowXml.IDMappingTable.Where(y => y.Name == pIDMappingTableTmp.Name).FirstOrDefault().MapItem.Select(X => X.ID).Contains(pMapItem.ID))
                        {
                            pNowXml.IDMappingTable.Where(y => y.Name == pIDMappingTableTmp.Name).FirstOrDefault().MapItem.Add(pMapItem);
                        }
                        else
                        {
                            m_logger.WarnFormat("[IDMappingGetProductMergeFile]There are some duplicate tags between  MainXml and ProductXml! <MapItem> ID => [{0}] has been overwrited.  ", pMapItem.ID);
                            bDuplicated = true;
                        }
                    }
                }
            }

            // The edited category replaces the one of the same Type and is moved to the end of the
            // category list.
            pTcmJson.Category.RemoveAll(x => x.Type == "SELDEVEX_PRODUCT_TVCS");
            pTcmJson.Category.Add(pNowXml);

            // Writes only when no item ID clashed; otherwise the main file stays as it was.
            if (!bDuplicated)
            {
                IDMapping.IDMappingXmlUtil.WriteToFile(MainXmlFile, pTcmJson);
                m_logger.InfoFormat("[IDMappingMainMerge] Merge Complete!");
                m_logger.InfoFormat("==== [IDMappingMainMerge] function end =====");
                return true;
            }
            else
            {
                m_logger.WarnFormat("[IDMappingMainMerge] Merge Complete with duplicated items!");
                m_logger.InfoFormat("==== [IDMappingMainMerge] function end =====");
                return false;
            }
        }

        #endregion IDMapping MainMerge

        #region UIMeta MainMerge
        /// <summary>
        /// Builds the merged value sets for the InformationMetaData with the fixed ProductID. It
        /// empties the main file's sets and folds in every product file's sets, keyed by ValueSetID
        /// and then by item Id. A repeated item takes the later Value, IdMappingCategory and
        /// StrTableCategory.
        /// </summary>
        private static UIMeta.InformationMetaDatas UIMetaGetProductMergeFile(string MainXmlFile, string[] filesOfUIMeta)
        {
            m_logger.InfoFormat("==== [UIMetaGetProductMergeFile] function start =====");

            // The main file must have an InformationMetaData with this ProductID, or
            // FirstOrDefault returns null and the property access throws.
            UIMeta.ValueSets UIMetaResult = UIMeta.UIMetaXmlUtil.ReadFromFile(MainXmlFile).InformationMetaData.Where(X => X.ProductID == "SELDEVEX_PRODUCT_TVCS").FirstOrDefault().ValueSets;

            UIMetaResult.ValueSet.Clear();
            int nFileCount = filesOfUIMeta.Count();

            for (int i = 0; i < nFileCount; i++)
            {
                // Each product file must also contain that ProductID entry, or reading it throws.
                UIMeta.ValueSets pValueSets = UIMeta.UIMetaXmlUtil.ReadFromFile(filesOfUIMeta[i]).InformationMetaData.Where(X => X.ProductID == "SELDEVEX_PRODUCT_TVCS").FirstOrDefault().ValueSets;

                foreach (var pValueSet in pValueSets.ValueSet)
                {
                    if (!UIMetaResult.ValueSet.Select(X => X.ValueSetID).Contains(pValueSet.ValueSetID))
                    {
                        // A new set is copied field by field with an empty item list rather than
                        // added as it is. This lets a repeated Id inside one product set overwrite
                        // the first item instead of appearing twice. Example: items 1, 2, 1 become
                        // two items, and item 1 holds the later values.
                        UIMeta.ValueSet pValueSet_tmp = new UIMeta.ValueSet();

                        pValueSet_tmp.ValueSetID = pValueSet.ValueSetID.ToString();
                        pValueSet_tmp.GenType = pValueSet.GenType.ToString();
                        pValueSet_tmp.IdMappingCategory = pValueSet.IdMappingCategory.ToString();
                        pValueSet_tmp.StrTableCategory = pValueSet.StrTableCategory.ToString();
                        pValueSet_tmp.RunAs = pValueSet.RunAs.ToString();
                        pValueSet_tmp.GenCode = pValueSet.GenCode.ToString();
                        pValueSet_tmp.ValueItem = new List<UIMeta.ValueItem>();


                        // Added before its items so that the lookups by ValueSetID below find this
                        // copy.
                        UIMetaResult.ValueSet.Add(pValueSet_tmp);

                        if (pValueSet.ValueItem.Count > 0)
                        {
                            foreach (UIMeta.ValueItem pValueItem in pValueSet.ValueItem)
                            {
                                if (!UIMetaResult.ValueSet.Where(x => x.ValueSetID == pValueSet.ValueSetID).FirstOrDefault().ValueItem.Select(X => X.Id).Contains(pValueItem.Id))
                                {
                                    UIMetaResult.ValueSet.Where(x => x.ValueSetID == pValueSet.ValueSetID).FirstOrDefault().ValueItem.Add(pValueItem);
                                }
                                else
                                {
                                    // Within one set, a repeated Id updates three fields of the
                                    // item already kept; any other fields stay as first read.
                                    UIMetaResult.ValueSet.Where(x => x.ValueSetID == pValueSet.ValueSetID).FirstOrDefault().ValueItem.Where(y => y.Id == pValueItem.Id).FirstOrDefault().Value = pValueItem.Value;
                                    UIMetaResult.ValueSet.Where(x => x.ValueSetID == pValueSet.ValueSetID).FirstOrDefault().ValueItem.Where(y => y.Id == pValueItem.Id).FirstOrDefault().IdMappingCategory = pValueItem.IdMappingCategory;
                                    UIMetaResult.ValueSet.Where(x => x.ValueSetID == pValueSet.ValueSetID).FirstOrDefault().ValueItem.Where(y => y.Id == pValueItem.Id).FirstOrDefault().StrTableCategory = pValueItem.StrTableCategory;
                                    m_logger.InfoFormat("[UIMetaGetProductMergeFile]There are some duplicate tags in One ProductXml ! <ValueItem> id => [{0}] has been overwrited.  ", pValueItem.Id);
                                }
                            }
                        }
                    }
                    else if (pValueSet.ValueItem.Count > 0)
                    {
                        // A set already collected from an earlier file is merged item by item
                        // under the same overwrite rule.
                        foreach (UIMeta.ValueItem pValueItem in pValueSet.ValueItem)
                        {
                            if (!UIMetaResult.ValueSet.Where(x => x.ValueSetID == pValueSet.ValueSetID).FirstOrDefault().ValueItem.Select(X => X.Id).Contains(pValueItem.Id))
                            {
                                UIMetaResult.ValueSet.Where(x => x.ValueSetID == pValueSet.ValueSetID).FirstOrDefault().ValueItem.Add(pValueItem);
                            }
                            else
                            {
                                UIMetaResult.ValueSet.Where(x => x.ValueSetID == pValueSet.ValueSetID).FirstOrDefault().ValueItem.Where(y => y.Id == pValueItem.Id).FirstOrDefault().Value = pValueItem.Value;
                                UIMetaResult.ValueSet.Where(x => x.ValueSetID == pValueSet.ValueSetID).FirstOrDefault().ValueItem.Where(y => y.Id == pValueItem.Id).FirstOrDefault().IdMappingCategory = pValueItem.IdMappingCategory;
                                UIMetaResult.ValueSet.Where(x => x.ValueSetID == pValueSet.ValueSetID).FirstOrDefault().ValueItem.Where(y => y.Id == pValueItem.Id).FirstOrDefault().StrTableCategory = pValueItem.StrTableCategory;
                                m_logger.InfoFormat("[UIMetaGetProductMergeFile]There are some duplicate tags in ProductXmls ! <ValueItem> id => [{0}] has been overwrited.  ", pValueItem.Id);
                            }
                        }
                    }
                }
            }

            // A fresh read of the main file keeps the other InformationMetaData entries as they
            // are; only the matching entry's ValueSets is replaced.
            UIMeta.InformationMetaDatas UIMetaResultTmp = UIMeta.UIMetaXmlUtil.ReadFromFile(MainXmlFile);
            UIMetaResultTmp.InformationMetaData.Where(X => X.ProductID == "SELDEVEX_PRODUCT_TVCS").FirstOrDefault().ValueSets = UIMetaResult;


            m_logger.InfoFormat("==== [UIMetaGetProductMergeFile] function End =====");

            return UIMetaResultTmp;
        }
        /// <summary>
        /// Folds the merged product value sets into a fresh read of the main file's sets for the
        /// fixed ProductID. New sets and new item Ids are added; an Id already in the main file's
        /// set marks a clash. The file is written only if there is no clash.
        /// </summary>
        private static bool UIMetaMainMerge(string MainXmlFile, UIMeta.InformationMetaDatas apMerged)
        {

            m_logger.InfoFormat("==== [UIMetaMainMerge] function start =====");
            bool bDuplicated = false;
            UIMeta.InformationMetaDatas pTcmJson = UIMeta.UIMetaXmlUtil.ReadFromFile(MainXmlFile);
            // The sets to edit come from a second read, and the edited object is later assigned
            // back into the first read's entry.
            UIMeta.ValueSets pNowXml = UIMeta.UIMetaXmlUtil.ReadFromFile(MainXmlFile).InformationMetaData.Where(X => X.ProductID == "SELDEVEX_PRODUCT_TVCS").FirstOrDefault().ValueSets;

            foreach (var pValueSet in apMerged.InformationMetaData.Where(X => X.ProductID == "SELDEVEX_PRODUCT_TVCS").FirstOrDefault().ValueSets.ValueSet)
            {
                if (!pNowXml.ValueSet.Select(X => X.ValueSetID).Contains(pValueSet.ValueSetID))
                {
                    // A ValueSetID the main file lacks is added whole.
                    pNowXml.ValueSet.Add(pValueSet);
                }
                else if(pValueSet.ValueItem.Count>0)
                {
                    foreach (UIMeta.ValueItem pValueItem in pValueSet.ValueItem)
                    {
                        // An item Id already present in the main file's set is left unchanged and
                        // marks a clash instead of being overwritten.
                        if (!pNowXml.ValueSet.Where(x => x.ValueSetID == pValueSet.ValueSetID).FirstOrDefault().ValueItem.Select(X => X.Id).Contains(pValueItem.Id))
                        {
                            pNowXml.ValueSet.Where(x => x.ValueSetID == pValueSet.ValueSetID).FirstOrDefault().ValueItem.Add(pValueItem);
                        }
                        else
                        {
                            m_logger.WarnFormat("[UIMetaMainMerge]There are some duplicate tags in ProductXmls ! <String> ID => [{0}].  ", pValueItem.Id);
                            bDuplicated = true;
                        }
                    }
                }
            }

            // The edited sets replace those of the matching entry in the object that is written.
            pTcmJson.InformationMetaData.Where(X => X.ProductID == "SELDEVEX_PRODUCT_TVCS").FirstOrDefault().ValueSets = pNowXml;

            

            // Any clash leaves the main file unchanged.
            if (!bDuplicated)
            {
                UIMeta.UIMetaXmlUtil.WriteToFile(MainXmlFile, pTcmJson);
                m_logger.InfoFormat("[UIMetaMainMerge] Merge Complete!");
                m_logger.InfoFormat("==== [UIMetaMainMerge] function end =====");
                return true;
            }
            else
            {
                m_logger.WarnFormat("[UIMetaMainMerge] Merge Complete with duplicated items!");
                m_logger.InfoFormat("==== [UIMetaMainMerge] function end =====");
                return false;
            }
        }

        #endregion UIMeta MainMerge

        #region LogPurge ScheduleJob merge

        /// <summary>
        /// Adds one step per stored-procedure name to the purge job of the main schedule and
        /// rewrites the file. Existing steps are kept in numeric id order, names already present as
        /// a step Value are skipped, and new steps get ids following the existing ones. Always
        /// returns true.
        /// </summary>
        static bool LogPurgeScheduleMerge(string MainXmlFile, List<string> logPurgeSPFilesNames)
        {
            m_logger.InfoFormat("==== [LogPurgeScheduleMerge] function start =====");

            ScheduleJob.ScheduleJobSetting ScheduleJobMerged = ScheduleJob.ScheduleJobXmlUtil.ReadFromFile(MainXmlFile);
            int _jobStepIdCount = 1;
            // All new steps go to the job with id "11"; no other job is changed.
            ScheduleJob.ScheduleJobSettingJob LogPurgeJob = ScheduleJobMerged.Job.FirstOrDefault(job => job.id == "11");
            List<ScheduleJob.ScheduleJobSettingJobJobStep> listJobSteps = new List<ScheduleJob.ScheduleJobSettingJobJobStep>();

            // A job with no steps keeps an empty list and numbering starts at 1.
            if (LogPurgeJob.JobStep != null && LogPurgeJob.JobStep.Length != 0)
            {
                // Existing steps are sorted by numeric id, so the file lists them in that order
                // after the rewrite.
                listJobSteps = LogPurgeJob.JobStep.OrderBy(jobStep => Convert.ToInt32(jobStep.id)).ToList();
                // The next id is one more than the id of the step last in the file's order.
                // Example: steps "1", "2", "3" give 4.
                _jobStepIdCount = Convert.ToInt32(LogPurgeJob.JobStep.Last().id) + 1;
            }

            foreach (string spName in logPurgeSPFilesNames)
            {
                // Compares against each step's Value, so a name already scheduled keeps its step
                // and id. Names added earlier in this loop count as well.
                if (!listJobSteps.Exists(jobSteps => jobSteps.Value == spName))
                {
                    ScheduleJob.ScheduleJobSettingJobJobStep jStep = new ScheduleJob.ScheduleJobSettingJobJobStep();
                    jStep.Value = spName;
                    // Post-increment: with a next id of 4, names B and C get "4" and "5".
                    jStep.id = _jobStepIdCount++.ToString();
                    jStep.name = spName;
                    jStep.on_success_action = "1";
                    jStep.on_fail_action = "1";
                    // Every added step uses the procedure name as both Value and name, type "2",
                    // and "1" for both actions.
                    jStep.type = "2";

                    listJobSteps.Add(jStep);
                }
            }

            // Existing steps in numeric order come first, followed by the new ones.
            LogPurgeJob.JobStep = listJobSteps.ToArray();

            // Written every time, even when no name was new.
            ScheduleJob.ScheduleJobXmlUtil.WriteToFile(MainXmlFile, ScheduleJobMerged);

            m_logger.InfoFormat("==== [LogPurgeScheduleMerge] function end =====");
            return true;
        }

        #endregion LogPurge ScheduleJob merge

        #region CMEF ScheduleJob merge

        /// <summary>
        /// Rebuilds the scheduler file from its own jobs plus every product scheduler file,
        /// renumbering all jobs and steps and setting fixed start, action and type values. For each
        /// file with jobs, it also adds a log4net logger to the scheduler config in the main file's
        /// folder. Always returns true.
        /// </summary>
        static bool CMEFScheduleJobMainMerge(string MainXmlFile, string[] filesOfScheduleJob)
        {
            m_logger.InfoFormat("==== [CMEFScheduleJobMainMerge] function start =====");
            // The config receiving the per-file loggers sits in the same folder as the main file.
            string sCMEFSchedulerConfigPath = Path.Combine(Path.GetDirectoryName(MainXmlFile), "CMEFScheduler.NET.exe.config");
            CMEFScheduleJob.ScheduleJobSetting ScheduleJobMerged = new CMEFScheduleJob.ScheduleJobSetting();
            int _jobStepIdCount = 1;
            List<CMEFScheduleJob.ScheduleJobSettingJob> listJobs = new List<CMEFScheduleJob.ScheduleJobSettingJob>();
            List<string> fullFilesOfScheduleJob = new List<string>(filesOfScheduleJob);
            // The main file is read first, so its jobs keep the lowest new ids.
            fullFilesOfScheduleJob.Insert(0, MainXmlFile);

            foreach (string fileName in fullFilesOfScheduleJob)
            {
                CMEFScheduleJob.ScheduleJobSetting ScheduleJobFile = CMEFScheduleJob.ScheduleJobXmlUtil.ReadFromFile(fileName);

                // A file with no Job element adds no jobs and no logger.
                if (ScheduleJobFile.Job != null)
                {
                    foreach (CMEFScheduleJob.ScheduleJobSettingJob job in ScheduleJobFile.Job)
                    {
                        // Job ids in the files are discarded and numbered across all files.
                        // Example: 2 main jobs and 3 product jobs become ids 1 to 5.
                        job.id = (_jobStepIdCount++).ToString();
                        job.start = "1";
                        // Step ids restart at 1 inside each job.
                        int _jobStepIdCountPerJob = 1;

                        foreach (CMEFScheduleJob.ScheduleJobSettingJobJobStep jobStep in job.JobStep)
                        {
                            jobStep.id = (_jobStepIdCountPerJob++).ToString();
                            // Every step is given the same fixed success action, fail action and
                            // type, whatever the file held.
                            jobStep.on_success_action = "2";
                            jobStep.on_fail_action = "3";
                            jobStep.type = "1";
                        }

                        listJobs.Add(job);
                    }

                    // The logger is named after the folder holding the file, so the main file's
                    // own folder also gets one. Depth 0 puts the log under "DebugLog\" with the
                    // fixed prefix and that folder name, for example "DebugLog\<prefix>_Foo.log".
                    addLogger(sCMEFSchedulerConfigPath, new FileInfo(fileName).Directory.Name, "CMEFScheduler", 0);
                }
            }

            // The result is written from a new object, so only the collected Job array is carried
            // over from the files read.
            ScheduleJobMerged.Job = listJobs.ToArray();

            CMEFScheduleJob.ScheduleJobXmlUtil.WriteToFile(MainXmlFile, ScheduleJobMerged);

            m_logger.InfoFormat("[CMEFScheduleJobMainMerge] Merge Complete!");
            m_logger.InfoFormat("==== [CMEFScheduleJobMainMerge] function end =====");
            return true;
        }

        #endregion CMEF ScheduleJob merge

        #region Auditing MergeMain

        /// <summary>
        /// Builds the merged audit events. It takes the main file's structure, empties its EVENT
        /// list, and adds every product file's events by EVENT_ID; a repeated EVENT_ID keeps the
        /// first event but takes the later file's Description.
        /// </summary>
        private static Auditing.TMCM AuditingGetProductMergeFile(string MainXmlFile, List<string> filesOfAuditing)
        {
            m_logger.InfoFormat("==== [AuditingGetProductMergeFile] function start =====");

            Auditing.TMCM AuditingResultTmp = Auditing.AuditingXmlUtil.ReadFromFile(MainXmlFile);
            // Emptied so that only product events are compared here; clashes with the main file
            // are found in AuditingMainMerge.
            AuditingResultTmp.EVENT.Clear();
            int nFileCount = filesOfAuditing.Count();


            for (int i = 0; i < nFileCount; i++)
            {
                Auditing.TMCM pAuditing = Auditing.AuditingXmlUtil.ReadFromFile(filesOfAuditing[i]);

                foreach (var pEvent in pAuditing.EVENT)
                {
                    if (!AuditingResultTmp.EVENT.Select(X => X.EVENT_ID).Contains(pEvent.EVENT_ID))
                    {
                        AuditingResultTmp.EVENT.Add(pEvent);
                    }
                    else
                    {
                        // Example: EVENT_ID 100 with Description "X" in file 1 and "Y" in file 2
                        // gives one event 100 described as "Y".
                        AuditingResultTmp.EVENT.Where(X => X.EVENT_ID == pEvent.EVENT_ID).FirstOrDefault().Description = pEvent.Description;
                        m_logger.WarnFormat("[AuditingGetProductMergeFile]There are some duplicate tags in ProductXmls ! EVENT_ID => [{0}] has recover it by [{1}].  ", pEvent.EVENT_ID, pEvent.Description);
                    }
                }


            }

            m_logger.InfoFormat("==== [AuditingGetProductMergeFile] function End =====");

            return AuditingResultTmp;
        }
        /// <summary>
        /// Adds the merged product events to a fresh read of the main file. An EVENT_ID already
        /// present is not overwritten but marks a clash, and any clash means nothing is written.
        /// </summary>
        private static bool AuditingMainMerge(string MainXmlFile, Auditing.TMCM apMerged)
        {
            m_logger.InfoFormat("==== [AuditingMainMerge] function start =====");
            Auditing.TMCM pAuditingJson = Auditing.AuditingXmlUtil.ReadFromFile(MainXmlFile);
            bool bDuplicated = false;

            foreach (var pEvent in apMerged.EVENT)
            {
                // New EVENT_IDs are appended after the main file's existing events.
                if (!pAuditingJson.EVENT.Select(X => X.EVENT_ID).Contains(pEvent.EVENT_ID))
                {
                    pAuditingJson.EVENT.Add(pEvent);
                }
                else 
                {
                    m_logger.WarnFormat("[AuditingMainMerge] There are some duplicate tags between  MainXml and ProductXml!  EVENT_ID => {0}", pEvent.EVENT_ID);
                    bDuplicated = true;
                }
            }

            // Any clash leaves the main file unchanged.
            if (!bDuplicated)
            {
                Auditing.AuditingXmlUtil.WriteToFile(MainXmlFile, pAuditingJson);
                m_logger.InfoFormat("[AuditingMainMerge] Merge Complete!");
                m_logger.InfoFormat("==== [AuditingMainMerge] function end =====");
                return true;
            }
            else
            {
                m_logger.WarnFormat("[AuditingMainMerge] Merge Complete with duplicated items!");
                m_logger.InfoFormat("==== [AuditingMainMerge] function end =====");
                return false;
            }
        }
        #endregion Auditing MergeMain


        #region StringTable MergeMain
        /// <summary>
        /// Builds the merged string tables for one language. It takes the main file's category of
        /// the fixed Type under that language, empties its tables, and folds in each product file's
        /// tables, keyed by Name and then by string ID. The result is a fresh read of the main file
        /// with that category swapped in.
        /// </summary>
        private static StringTable.StringTables StringTableGetProductMergeFile(string MainXmlFile, List<string> filesOfStringTable, string L10NType)
        {
            m_logger.InfoFormat("==== [StringTableGetProductMergeFile] function start =====");
            // The returned document and the category being edited come from two separate reads of
            // the main file.
            StringTable.StringTables StringTableResult = StringTable.StringTableXmlUtil.ReadFromFile(MainXmlFile);
            // Needs the language and the category to exist in the main file; otherwise
            // FirstOrDefault returns null and the chained access throws.
            StringTable.Category StringTableResultTmp = StringTable.StringTableXmlUtil.ReadFromFile(MainXmlFile).Language.Where(x => x.Type == L10NType).FirstOrDefault().Category.Where(y => y.Type == "SELDEVEX_PRODUCT_TVCS").FirstOrDefault();

            StringTableResultTmp.StringTable.Clear();
            int nFileCount = filesOfStringTable.Count();

            for (int i = 0; i < nFileCount; i++)
            {
                StringTable.StringTables pStringTables = StringTable.StringTableXmlUtil.ReadFromFile(filesOfStringTable[i]);

                // Each product file must contain the same language and category, or reading it
                // throws here.
                foreach (var pStringTable in pStringTables.Language.Where(x => x.Type == L10NType).FirstOrDefault().Category.Where(y => y.Type == "SELDEVEX_PRODUCT_TVCS").FirstOrDefault().StringTable)
                {
                    // A table name not yet seen is taken whole, with all its strings.
                    if (!StringTableResultTmp.StringTable.Select(X => X.Name).Contains(pStringTable.Name))
                    {
                        StringTableResultTmp.StringTable.Add(pStringTable);
                    }
                    else
                    {
                        if (pStringTable.String.Count > 0)
                        {
                            foreach (StringTable.String pString in pStringTable.String)
                            {
                                if (!StringTableResultTmp.StringTable.Where(x => x.Name == pStringTable.Name).FirstOrDefault().String.Select(X => X.ID).Contains(pString.ID))
                                {
                                    StringTableResultTmp.StringTable.Where(x => x.Name == pStringTable.Name).FirstOrDefault().String.Add(pString);
                                }
                                else
                                {
                                    // A repeated string ID takes the later file's DisplayName,
                                    // Comment and AliasName; its other fields stay as first read.
                                    StringTableResultTmp.StringTable.Where(x => x.Name == pStringTable.Name).FirstOrDefault().String.Where(y => y.ID == pString.ID).FirstOrDefault().DisplayName = pString.DisplayName;
                                    StringTableResultTmp.StringTable.Where(x => x.Name == pStringTable.Name).FirstOrDefault().String.Where(y => y.ID == pString.ID).FirstOrDefault().Comment = pString.Comment;
                                    StringTableResultTmp.StringTable.Where(x => x.Name == pStringTable.Name).FirstOrDefault().String.Where(y => y.ID == pString.ID).FirstOrDefault().AliasName = pString.AliasName;
                                    m_logger.InfoFormat("[StringTableGetProductMergeFile]There are some duplicate tags in ProductXmls ! <String> ID => [{0}] has been overwrited.  ", pString.ID);
                                }
                            }
                        }
                    }
                }
            }

            StringTable.Language Tmp_Language = new StringTable.Language();
            StringTable.Category Tmp_category = new StringTable.Category();
            // If the language were missing, a new Language holding only the merged category would
            // be added; otherwise the old category of the fixed Type is replaced.
            if (!StringTableResult.Language.Select(X => X.Type).Contains(L10NType))
            {
                Tmp_Language.Type = L10NType;
                Tmp_Language.Category.Add(StringTableResultTmp);
                StringTableResult.Language.Add(Tmp_Language);
            }
            else
            {
                // RemoveAll drops every category of that Type under the language before the merged
                // one is added back.
                StringTableResult.Language.Where(x => x.Type == L10NType).FirstOrDefault().Category.RemoveAll(x => x.Type == "SELDEVEX_PRODUCT_TVCS");
                StringTableResult.Language.Where(x => x.Type == L10NType).FirstOrDefault().Category.Add(StringTableResultTmp);

            }

            m_logger.InfoFormat("==== [StringTableGetProductMergeFile] function End =====");

            return StringTableResult;

        }
        /// <summary>
        /// Folds the merged product tables into a fresh read of the main file for one language. New
        /// tables and new string IDs are added; an ID already in the main file's table marks a
        /// clash. The file is written only if there is no clash.
        /// </summary>
        private static bool StringTableMainMerge(string MainXmlFile, StringTable.StringTables apMerged, string L10NType)
        {

            m_logger.InfoFormat("==== [StringTableMainMerge] function start =====");
            bool bDuplicated = false;

            StringTable.StringTables pStringTableMain = StringTable.StringTableXmlUtil.ReadFromFile(MainXmlFile);
            StringTable.Category pNowXml = new StringTable.Category();

            // If the main file lacks the language, the en_US category serves as the starting
            // point. It comes from a separate read, so the en_US entry in the written document is
            // not changed. Example: with only en_US present and "ja_JP" requested, the en_US
            // tables plus new product tables are saved under a new ja_JP language.
            if (!pStringTableMain.Language.Select(X => X.Type).Contains(L10NType))
            {
                //Get default language (default = en_US)
                pNowXml = StringTable.StringTableXmlUtil.ReadFromFile(MainXmlFile).Language.Where(x => x.Type == "en_US").FirstOrDefault().Category.Where(y => y.Type == "SELDEVEX_PRODUCT_TVCS").FirstOrDefault();
            }
            else
            {
                pNowXml = StringTable.StringTableXmlUtil.ReadFromFile(MainXmlFile).Language.Where(x => x.Type == L10NType).FirstOrDefault().Category.Where(y => y.Type == "SELDEVEX_PRODUCT_TVCS").FirstOrDefault();

            }
            // Reads the requested language from the merged input, which
            // StringTableGetProductMergeFile always fills.
            foreach (var pStringTable in apMerged.Language.Where(x => x.Type == L10NType).FirstOrDefault().Category.Where(y => y.Type == "SELDEVEX_PRODUCT_TVCS").FirstOrDefault().StringTable)
            {
                // A table name missing from the main category is added whole.
                if (!pNowXml.StringTable.Select(X => X.Name).Contains(pStringTable.Name))
                {
                    pNowXml.StringTable.Add(pStringTable);
                }
                else if (pStringTable.String.Count > 0)
                {
                    foreach (StringTable.String pString in pStringTable.String)
                    {
                        // A string ID already in the main file's table is left unchanged and marks
                        // a clash.
                        if (!pNowXml.StringTable.Where(x => x.Name == pStringTable.Name).FirstOrDefault().String.Select(X => X.ID).Contains(pString.ID))
                        {
                            pNowXml.StringTable.Where(x => x.Name == pStringTable.Name).FirstOrDefault().String.Add(pString);
                        }
                        else
                        {
                            m_logger.WarnFormat("[StringTableMainMerge]There are some duplicate tags in ProductXmls ! <String> ID => [{0}] ",  pString.ID);
                            bDuplicated = true;
                        }
                    }
                }
            }
            StringTable.Language Tmp_Language = new StringTable.Language();
            StringTable.Category Tmp_category = new StringTable.Category();
            // The same membership test as above on the unchanged main document, so both checks
            // take the same branch.
            if (!pStringTableMain.Language.Select(X => X.Type).Contains(L10NType))
            {
                Tmp_Language.Type = L10NType;
                Tmp_Language.Category.Add(pNowXml);
                pStringTableMain.Language.Add(Tmp_Language);
            }
            else
            {
                // Replaces the language's category of the fixed Type with the edited one.
                pStringTableMain.Language.Where(x => x.Type == L10NType).FirstOrDefault().Category.RemoveAll(x => x.Type == "SELDEVEX_PRODUCT_TVCS");
                pStringTableMain.Language.Where(x => x.Type == L10NType).FirstOrDefault().Category.Add(pNowXml);

            }
            // Any clash leaves the main file unchanged.
            if (!bDuplicated)
            {
                StringTable.StringTableXmlUtil.WriteToFile(MainXmlFile, pStringTableMain);
                m_logger.InfoFormat("[StringTableMainMerge] Merge Complete!");
                m_logger.InfoFormat("==== [StringTableMainMerge] function end =====");
                return true;
            }
            else
            {
                m_logger.WarnFormat("[StringTableMainMerge] Merge Complete with duplicated items!");
                m_logger.InfoFormat("==== [StringTableMainMerge] function end =====");
                return false;
            }
        }
        #endregion StringTable MergeMain

    }
}
