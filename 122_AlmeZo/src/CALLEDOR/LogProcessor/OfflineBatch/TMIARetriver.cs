/*
 * Runs a native lookup engine over detection rows that have not been processed yet, and writes the
 * results back to the database. ScheduleTask first makes sure the DB folder exists and creates the
 * engine wrapper with its logging callbacks. InitialBeforeExecuting then upgrades or rolls back
 * the engine file and loads and initializes it, and UpdatePatternIfNeed imports a new pattern if a
 * marker file is present. After that, ScheduleTask fills a DataSet from a stored procedure, looks
 * up each row's destination, writes a status and the parsed fields into the row, and batch-updates
 * the table and a checkpoint watermark. IsAPTCnC repeats the same setup and then does a single
 * lookup and reads one JSON flag. All state is static and carries across calls, so
 * SetConnectionPool must run before ScheduleTask.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

using log4net;
using Newtonsoft.Json.Linq;

namespace AlmeZo.CALLEDOR.LogProcessor.OfflineBatch
{
    class TMIARetriver
    {
        /// <summary>
        /// Shared by the instance-free callbacks below, so engine messages appear in this class's
        /// log with the level the engine chose.
        /// </summary>
        private static ILog m_log = LogManager.GetLogger(typeof(TMIARetriver));

        /// <summary>
        /// The one engine wrapper for the process. InitialBeforeExecuting sets it back to null
        /// after a failed initialization, so the next CreateTMIAEngineObjIfNeed builds a new one.
        /// </summary>
        private static TMIAEngineWrapper m_TMIAEngine = null;
        private static bool m_bNewPatternFound = false;
        /// <summary>
        /// Set when Upgrade2NewEngine succeeds. It forces InitialBeforeExecuting to initialize
        /// again even when the engine already reports itself initialized. It is cleared once
        /// initialization succeeds or a rollback is done.
        /// </summary>
        private static bool m_bUseNewEngineInFirstTime = false;
        /// <summary>
        /// Rows sent per round trip when the adapter writes the modified rows back.
        /// </summary>
        private static int m_iBatchUpdateSize = 5000;
        /// <summary>
        /// Joined straight onto m_strEngineFolder and the pattern marker path with no separator in
        /// between, so it must end with a path separator. An empty value makes
        /// InitialBeforeExecuting read it from configuration.
        /// </summary>
        private static string m_strCALLEDORRootFolder = String.Empty;
        /// <summary>
        /// Built anew on each UpdateEngineIfNeed call. Its CurrentEngine path is the file that
        /// InitialTMIAEngine loads.
        /// </summary>
        private static EngineVerController m_EngineCtrl = null;

        //TMIA Module Variables
        private static fnType_CB_TMIA_LOG_FUNC m_fn_Log_CB = null;
        /// <summary>
        /// Both callback delegates are created once, kept in static fields and handed to the
        /// wrapper's constructor, so they stay reachable for as long as the wrapper may call them.
        /// </summary>
        private static fnType_CB_TMIA_LOG_CHECK m_fn_LogCheck_CB = null;
        /// <summary>
        /// Stays null until SetConnectionPool runs. ScheduleTask takes its connection from here
        /// without checking for null.
        /// </summary>
        private static IConnectionPool m_dbConnPool = null;

        /// <summary>
        /// File name that EngineVerController looks for under the engine folder.
        /// </summary>
        private const string m_strEngineFileName = "TMIA.dll";
        /// <summary>
        /// Relative to m_strCALLEDORRootFolder. The DB and pattern paths further down are based on
        /// the current directory instead.
        /// </summary>
        private const string m_strEngineFolder = @"ProductData\TMIA";

        // 113's copy adds this (its tool roots the engine at the current directory).
        internal static void SetCALLEDORRootFolder(string strCALLEDORRootFolder)
        {
            // Only useful before the first InitialBeforeExecuting call. Once the field is
            // non-empty, the configuration lookup there is skipped.
            m_strCALLEDORRootFolder = strCALLEDORRootFolder;
        }

        /// <summary>
        /// TMIA function callbacks
        /// </summary>
        private static Int32 TMIA_ENG_LOG_CB(Int32 iLogLevel, string cszFuncname, string cszFilename, UInt32 ui32LineNo, string cszModule, Int32 eErrorCode, string cszMessage, UInt32 ui32MsgLen)
        {
            // Returns 1 for every level, including levels it does not recognize.
            Int32 iRet = 1;
            // Placeholders in order: module, engine error code, message, source file, source line.
            string strForamt = "[*TMIA_Engine*]:[Module:{0}][RetCode:{1}] {2} [{3}:{4}]";

            // Levels outside 0 to 4 fall to default and the message is dropped without being
            // logged.
            switch (iLogLevel)
            {
                case TMIALogLevel.TMIA_LOG_DEBUG:
                    {
                        m_log.DebugFormat(strForamt, cszModule, eErrorCode, cszMessage, cszFilename, ui32LineNo);
                        break;
                    }
                case TMIALogLevel.TMIA_LOG_INFO:
                    {
                        m_log.InfoFormat(strForamt, cszModule, eErrorCode, cszMessage, cszFilename, ui32LineNo);
                        break;
                    }
                case TMIALogLevel.TMIA_LOG_WARN:
                    {
                        m_log.WarnFormat(strForamt, cszModule, eErrorCode, cszMessage, cszFilename, ui32LineNo);
                        break;
                    }
                case TMIALogLevel.TMIA_LOG_ERROR:
                    {
                        m_log.ErrorFormat(strForamt, cszModule, eErrorCode, cszMessage, cszFilename, ui32LineNo);
                        break;
                    }
                case TMIALogLevel.TMIA_LOG_FATAL:
                    {
                        m_log.FatalFormat(strForamt, cszModule, eErrorCode, cszMessage, cszFilename, ui32LineNo);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }///switch (iLogLevel)

            return iRet;
        }///static Int32 TMIA_ENG_LOG_CB(...)

        /// <summary>
        /// Lets the engine ask whether a level is enabled before it builds a message. It follows
        /// the log4net switches, and any level not in TMIALogLevel answers false.
        /// </summary>
        private static bool TMIA_ENG_LOG_CHECK_CB(Int32 iLogLevel)
        {
            switch (iLogLevel)
            {
                case TMIALogLevel.TMIA_LOG_DEBUG:
                    {
                        return m_log.IsDebugEnabled;
                    }
                case TMIALogLevel.TMIA_LOG_INFO:
                    {
                        return m_log.IsInfoEnabled;
                    }
                case TMIALogLevel.TMIA_LOG_WARN:
                    {
                        return m_log.IsWarnEnabled;
                    }
                case TMIALogLevel.TMIA_LOG_ERROR:
                    {
                        return m_log.IsErrorEnabled;
                    }
                case TMIALogLevel.TMIA_LOG_FATAL:
                    {
                        return m_log.IsFatalEnabled;
                    }
                default:
                    {
                        return false;
                    }
            }///switch (iLogLevel)
        }///static bool TMIA_ENG_LOG_CHECK_CB(Int32 iLogLevel)

        /// <summary>
        /// Sets connection pool
        /// </summary>
        /// <param name="connPool"></param>
        public static void SetConnectionPool(TmConnectionPool connPool)
        {
            // Takes the concrete TmConnectionPool but stores it as IConnectionPool. Calling it
            // again replaces the pool for all later runs.
            m_dbConnPool = connPool;
            m_log.Info("[TMIARetriver]: Set connection pool.");
        }

        /// <summary>
        /// Converts CCCA_DEST to TMIA_Type
        /// </summary>
        /// <param name="cccaDest">CCCA_DEST</param>
        /// <returns>TMIA_Type</returns>
        private static TMIA_Type cccaDest_to_tmiaType(CCCA_DEST cccaDest)
        {
            // Only the email format maps to TMIA_kEMail. Every other value, including
            // SLF_CCCA_DEST_INVALID and above, maps to TMIA_kURL, so callers reject invalid values
            // before they get here.
            switch (cccaDest)
            {
                case CCCA_DEST.SLF_CCCA_DEST_FORMAT_EMAIL:
                    {
                        return TMIA_Type.TMIA_kEMail;
                    }
                default:
                    {
                        //SLF_CCCA_DEST_FORMAT_URL
                        //SLF_CCCA_DEST_FORMAT_IP
                        return TMIA_Type.TMIA_kURL;
                    }
            }
        }///private static TMIA_Type cccaDest_to_tmiaType(CCCA_DEST cccaDest)

        /// <summary>
        /// Updates tb_CnCDetection table
        /// </summary>
        /// <param name="ds"></param>
        private static bool UpdateDatabaseRecord(ref SqlDataAdapter sqlAdapter, ref DataSet ds, ref SqlConnection conn)
        {
            // Returns false if either the batch update or the checkpoint update throws. The
            // exception is logged and not rethrown.
            bool bRet = true;
            SqlCommand cmdUpdateRecord = null;

            try
            {
                // Builds the statement that writes the seven result columns back, keyed on ID.
                System.Text.StringBuilder strSQLBuilder = new System.Text.StringBuilder("");
                strSQLBuilder.Append("Update tb_CnCDetection Set");
                strSQLBuilder.Append("   SLF_LastSeen = @p_SLF_LastSeen");
                strSQLBuilder.Append(" , SLF_FirstSeen = @p_SLF_FirstSeen");
                strSQLBuilder.Append(" , CnCGroups = @p_CnCGroups");
                strSQLBuilder.Append(" , SLF_CnCServer_Country = @p_SLF_CnCServer_Country");
                strSQLBuilder.Append(" , SLF_CnCServer_City = @p_SLF_CnCServer_City");
                strSQLBuilder.Append(" , MalwareFamilies = @p_MalwareFamilies");
                strSQLBuilder.Append(" , SLF_Status = @p_SLF_Status");
                strSQLBuilder.Append(" WHERE ID = @p_PK_ID");

                cmdUpdateRecord = new SqlCommand();
                cmdUpdateRecord.Connection = conn;
                cmdUpdateRecord.CommandText = strSQLBuilder.ToString();
                // Each value parameter takes the Current version of its column, which holds what
                // the processing loop wrote into the row.
                cmdUpdateRecord.Parameters.Add(new SqlParameter("@p_SLF_LastSeen", SqlDbType.DateTime));
                cmdUpdateRecord.Parameters["@p_SLF_LastSeen"].SourceColumn = "SLF_LastSeen";
                cmdUpdateRecord.Parameters["@p_SLF_LastSeen"].SourceVersion = DataRowVersion.Current;
                cmdUpdateRecord.Parameters.Add(new SqlParameter("@p_SLF_FirstSeen", SqlDbType.DateTime));
                cmdUpdateRecord.Parameters["@p_SLF_FirstSeen"].SourceColumn = "SLF_FirstSeen";
                cmdUpdateRecord.Parameters["@p_SLF_FirstSeen"].SourceVersion = DataRowVersion.Current;
                cmdUpdateRecord.Parameters.Add(new SqlParameter("@p_CnCGroups", SqlDbType.VarChar, 1024));
                cmdUpdateRecord.Parameters["@p_CnCGroups"].SourceColumn = "CnCGroups";
                cmdUpdateRecord.Parameters["@p_CnCGroups"].SourceVersion = DataRowVersion.Current;
                cmdUpdateRecord.Parameters.Add(new SqlParameter("@p_SLF_CnCServer_Country", SqlDbType.VarChar, 128));
                cmdUpdateRecord.Parameters["@p_SLF_CnCServer_Country"].SourceColumn = "SLF_CnCServer_Country";
                cmdUpdateRecord.Parameters["@p_SLF_CnCServer_Country"].SourceVersion = DataRowVersion.Current;
                cmdUpdateRecord.Parameters.Add(new SqlParameter("@p_SLF_CnCServer_City", SqlDbType.VarChar, 128));
                cmdUpdateRecord.Parameters["@p_SLF_CnCServer_City"].SourceColumn = "SLF_CnCServer_City";
                cmdUpdateRecord.Parameters["@p_SLF_CnCServer_City"].SourceVersion = DataRowVersion.Current;
                cmdUpdateRecord.Parameters.Add(new SqlParameter("@p_MalwareFamilies", SqlDbType.VarChar, 1024));
                cmdUpdateRecord.Parameters["@p_MalwareFamilies"].SourceColumn = "MalwareFamilies";
                cmdUpdateRecord.Parameters["@p_MalwareFamilies"].SourceVersion = DataRowVersion.Current;
                cmdUpdateRecord.Parameters.Add(new SqlParameter("@p_SLF_Status", SqlDbType.Int));
                cmdUpdateRecord.Parameters["@p_SLF_Status"].SourceColumn = "SLF_Status";
                cmdUpdateRecord.Parameters["@p_SLF_Status"].SourceVersion = DataRowVersion.Current;
                cmdUpdateRecord.Parameters.Add(new SqlParameter("@p_PK_ID", SqlDbType.Int, 36));
                cmdUpdateRecord.Parameters["@p_PK_ID"].SourceColumn = "ID";
                // ID takes the Original version, so the WHERE clause matches the key as it was
                // loaded, even if ID were edited.
                cmdUpdateRecord.Parameters["@p_PK_ID"].SourceVersion = DataRowVersion.Original;

                // Only an UpdateCommand is set, so Update sends rows in the Modified state and
                // skips rows the loop left unchanged.
                sqlAdapter.UpdateCommand = cmdUpdateRecord;
                //use batch command
                sqlAdapter.UpdateBatchSize = m_iBatchUpdateSize;
                // Gives each batched update 180 seconds.
                sqlAdapter.UpdateCommand.CommandTimeout = 180;
                // ADO.NET requires UpdatedRowSource to be None or OutputParameters when
                // UpdateBatchSize is not 1. It also means no values are read back into the rows.
                cmdUpdateRecord.UpdatedRowSource = UpdateRowSource.None;
                // If this throws, the catch runs before the checkpoint statement, so the watermark
                // is not moved.
                sqlAdapter.Update(ds);

                // ScheduleTask returns before calling this when there are zero rows, so
                // iTotalRecords - 1 is at least 0 here.
                int iTotalRecords = ds.Tables["tb_CnCDetection"].Rows.Count;
                // The watermark is the ID of the last row in the table whatever its status. Rows
                // with IDs 10, 11 and 15 set the watermark to 15.
                int iLastID = (int)ds.Tables["tb_CnCDetection"].Rows[iTotalRecords - 1]["ID"];

                // Targets only the checkpoint row named tb_CnCDetection_TMIA. The ID goes in as
                // integer text and the time comes from a database function.
                string strSQLStmt1 = "UPDATE tb_journalcheckpoint SET watermark={0}, lutontmcm=dbo.fn_GetCALLEDORLocalTime() WHERE name = 'tb_CnCDetection_TMIA'";
                strSQLStmt1 = string.Format(strSQLStmt1, Convert.ToString(iLastID));
                m_log.Info("[TMIARetriver]: strSQLStmt=" + strSQLStmt1);
                var cmd0 = new SqlCommand()
                {
                    CommandType = CommandType.Text,
                    CommandText = strSQLStmt1,
                    Connection = conn
                };

                // Runs on the same connection as the batch update, and after it.
                cmd0.ExecuteNonQuery();
                cmd0.Dispose();

            }
            catch (Exception ex)
            {
                m_log.Error("[TMIARetriver]: UpdateDatabaseRecord() failed", ex);
                bRet = false;
            }

            return bRet;
        }///private static bool UpdateDatabaseRecord(ref DataSet ds)
        
        /// <summary>
        /// Gets log from database to do TMIA query
        /// </summary>
        /// <param name="sqlAdapter"></param>
        /// <param name="ds"></param>
        /// <returns></returns>
        private static bool GetLogFromDataBase(ref SqlDataAdapter sqlAdapter, ref DataSet ds, ref SqlConnection conn)
        {
            // Returns false if building the command or Fill throws. In that case ds may hold no
            // table.
            bool bRet = true;
            SqlCommand selectCmd = null;

            //clean sqlAdapter if it is not null
            if (sqlAdapter != null)
            {
                // The adapter is passed by ref, so an adapter from an earlier call is disposed and
                // replaced, and the caller gets the new one.
                sqlAdapter.Dispose();
                sqlAdapter = null;
            }

            try
            {
                selectCmd = new SqlCommand("sp_CnC_GetUnProcessedCnCDecetionLog", conn);
                selectCmd.CommandType = CommandType.StoredProcedure;

                // The pattern flag is used once: @iNewPattern = 1 is sent and the flag is cleared,
                // so only this fetch looks at older data.
                if (m_bNewPatternFound == true)
                {
                    m_log.Info("[TMIARetriver]: !! New pattern found !!, check older data in this round");
                    m_bNewPatternFound = false;

                    SqlParameter para0 = new SqlParameter("@iNewPattern", SqlDbType.Int);
                    para0.Value = 1;
                    selectCmd.Parameters.Add(para0);
                }

                // The adapter keeps the select command and its connection. UpdateDatabaseRecord
                // later sets its UpdateCommand on the same connection.
                sqlAdapter = new SqlDataAdapter(selectCmd);
                // Maps the procedure's first result set to the name tb_CnCDetection, which every
                // other method in this class uses to find it.
                sqlAdapter.TableMappings.Add("Table", "tb_CnCDetection");

                //fill database record
                sqlAdapter.Fill(ds);

            }
            catch (Exception ex)
            {
                m_log.Error("[TMIARetriver]: GetLogFromDataBase() failed", ex);
                bRet = false;
            }

            return bRet;
        }///private static bool GetLogFromDataBase(ref SqlDataAdapter sqlAdapter, ref DataSet ds)

        /// <summary>
        /// Initial TMIA engine
        /// </summary>
        /// <returns></returns>
        private static bool InitialTMIAEngine()
        {
            // Stays false on every failure path. It only becomes true from the wrapper's Initial
            // result.
            bool bRet = false;
            int iRet = 0;

            m_log.Info("[TMIARetriver]: Enter InitialTMIAEngine()");
            // Rebuilds the wrapper if a failed initialization set it to null.
            CreateTMIAEngineObjIfNeed();

            // Loading is skipped when the wrapper reports the DLL is already loaded, and the code
            // goes straight to initialization.
            if (false == m_TMIAEngine.IsLoaded)
            {
                try
                {
                    m_log.Info("[TMIARetriver]: DLL file - [" + m_EngineCtrl.CurrentEngine + "]");

                    // Here 0 means success. That differs from the lookup calls, where TMIA_SUCCESS
                    // is 1.
                    iRet = m_TMIAEngine.LoadDll(m_EngineCtrl.CurrentEngine);

                    if (0 == iRet)
                    {
                        // From here the code falls through to initialization.
                        m_log.InfoFormat("[TMIARetriver]: Load TMIA engine successfully");
                    }
                    else
                    {
                        m_log.ErrorFormat("[TMIARetriver]: Load TMIA engine failed! retult = {0}", iRet);
                        // A non-zero load result returns false without trying Initial.
                        return bRet;
                    }

                }
                catch (System.Runtime.CompilerServices.RuntimeWrappedException Rve)
                {
                    // Each typed catch below only changes the log text. All of them return false.
                    m_log.ErrorFormat("[TMIARetriver]: Load TMIA engine failed! (RuntimeWrappedException) {0}", Rve.Message);
                    return bRet;
                }
                catch (NullReferenceException ne)
                {
                    m_log.Error("[TMIARetriver]: Load TMIA engine failed! (NullReferenceException)", ne);
                    return bRet;
                }
                catch (TargetInvocationException te)
                {
                    m_log.Error("[TMIARetriver]: Load TMIA engine failed! (TargetInvocationException)", te);
                    return bRet;
                }
                catch (System.Runtime.InteropServices.SEHException she)
                {
                    m_log.Error("[TMIARetriver]: Load TMIA engine failed! (SEHException)", she);
                    return bRet;
                }
                catch (Win32Exception we)
                {
                    m_log.Error("[TMIARetriver]: Load TMIA engine failed! (Win32Exception)", we);
                    return bRet;
                }
                catch (Exception ex)
                {
                    m_log.Error("[TMIARetriver]: Load TMIA engine failed! (Exception)", ex);
                    return bRet;
                }
                
            }///if (false == m_TMIAEngine.IsLoaded)

            // Reached when the DLL was already loaded or has just loaded.
            m_log.Info("[TMIARetriver]: Start to initial TMIA engine");
            try
            {
                // Initial's result becomes this method's result.
                bRet = m_TMIAEngine.Initial(true);
            }
            catch (AccessViolationException ae)
            {
                // An access violation from native code is logged and leaves bRet false instead of
                // ending the batch.
                m_log.Error("[TMIARetriver]: Error occur when initialing TMIA engine (AccessViolationException)", ae);
            }
            catch (Exception ex)
            {
                m_log.Error("[TMIARetriver]: Error occur when initialing TMIA engine", ex);
            }

            return bRet;
        }///private static bool InitialTMIAEngine()

        /// <summary>
        /// Updates TMIA.dll if necessary
        /// </summary>
        private static bool UpdateEngineIfNeed()
        {
            // The folder is the root joined with ProductData\TMIA. The controller decides which of
            // the new, old and current engine files is in use.
            m_EngineCtrl = new EngineVerController(m_strCALLEDORRootFolder + m_strEngineFolder, m_strEngineFileName);

            m_log.InfoFormat("[TMIARetriver]: IsNewEngineFound = {0}, file size = {1} bytes, engine.NewEngine = {2}",
                m_EngineCtrl.IsNewEngineFound,
                m_EngineCtrl.NewEngineSize,
                m_EngineCtrl.NewEngine);

            m_log.InfoFormat("[TMIARetriver]: IsOldEngineFound = {0}, file size= {1} bytes, engine.OldEngine = {2}",
                m_EngineCtrl.IsOldEngineFound,
                m_EngineCtrl.OldEngineSize,
                m_EngineCtrl.OldEngine);

            m_log.InfoFormat("[TMIARetriver]: CurrentEngine, file size={0} bytes, engine.CurrentEngine = {1}",
                m_EngineCtrl.CurrentEngineSize,
                m_EngineCtrl.CurrentEngine);

            // Reads m_TMIAEngine, so a wrapper must already exist. Both callers run
            // CreateTMIAEngineObjIfNeed first.
            m_log.InfoFormat("[TMIARetriver]: m_TMIAEngine.IsInitialed = {0}", m_TMIAEngine.IsInitialed);

            //TMIA.dll update is needed!
            if (m_EngineCtrl.IsNewEngineFound == true)
            {
                bool bUpgradeResult = false;
                try
                {
                    //Before updating engine, need to uninitial and unload DLL first
                    if (m_TMIAEngine.IsInitialed == true)
                    {
                        // Only an initialized engine is shut down here. A loaded but uninitialized
                        // engine is left as it is.
                        m_TMIAEngine.Uninitial();
                        m_TMIAEngine.UnLoadDll();
                    }
                    // If Uninitial, UnLoadDll or the upgrade throws, bUpgradeResult stays false
                    // and the rollback branch runs.
                    bUpgradeResult = m_EngineCtrl.Upgrade2NewEngine();
                }
                catch (Exception ex)
                {
                    m_log.Error("[TMIARetriver]: TMIA Engine can't be upgrade properly", ex);
                }//try //catch

                if (bUpgradeResult == true)
                {
                    // Forces a full initialization on the new file in InitialBeforeExecuting, even
                    // if the wrapper reports it is initialized.
                    m_bUseNewEngineInFirstTime = true;
                }
                else
                {
                    // Outcomes: upgrade succeeds gives true; upgrade fails and rollback succeeds
                    // gives false; upgrade fails and rollback fails or throws falls through to
                    // true.
                    bool bRollResult = false;
                    try
                    {
                        bRollResult = m_EngineCtrl.RollbackEngine();
                    }
                    catch (Exception ex)
                    {
                        m_log.Error("[TMIARetriver]: [!!FATAL!!] Can't rollback TMIA Engine properly", ex);
                    }//try //catch

                    if (bRollResult == true)
                    {
                        // The caller treats false as a failed run for this time and returns
                        // without looking anything up.
                        return false;
                    }///if (bRollResult == true)

                }///if (bUpgradeResult == true)

            }///if (m_EngineCtrl.IsNewEngineFound == true)

            // Also returned when no new engine file was found.
            return true;
        }///private static bool UpdateEngineIfNeed()

        /// <summary>
        /// Updates pattern if found
        /// </summary>
        private static void UpdatePatternIfNeed()
        {
            // The marker file works as a signal that a new pattern arrived. It is deleted before
            // import, so one arrival causes at most one import attempt.
            string strNEW_PATTEN_FILE = m_strCALLEDORRootFolder + @"ProductData\TMIA\NEW_TMIA_PATTERN.dat";
            // Clears any value left over from an earlier call before the check.
            m_bNewPatternFound = false;

            //Check whether TMIA pattern is updated
            if (File.Exists(strNEW_PATTEN_FILE))
            {
                try
                {
                    // If the delete throws, the flag stays false and no import is tried. The file
                    // is left in place, so the next run checks it again.
                    File.Delete(strNEW_PATTEN_FILE);
                    m_bNewPatternFound = true;
                    m_log.InfoFormat("[TMIARetriver]: m_bNewPatternFound = {0}", m_bNewPatternFound);
                }
                catch (Exception ex)
                {
                    m_log.Error("[TMIARetriver]: Delete NEW_TMIA_PATTERN.dat failed", ex);
                }
            }///if (File.Exists(strNEW_PATTEN_FILE))

            m_log.InfoFormat("[TMIARetriver]: m_bNewPatternFound = {0}", m_bNewPatternFound);

            //Engine is initialed, and new pattern found !
            if (m_bNewPatternFound == true)
            {
                int iRet = 0;

                m_log.Info("[TMIARetriver]: ImportPattern() Start to import new pattern");
                // Import needs a loaded and initialized engine, which the callers make sure of
                // beforehand.
                iRet = m_TMIAEngine.ImportPattern();

                if (iRet == TMIAErrorCode.TMIA_SUCCESS)
                {
                    // The flag stays true only on this path, so the next fetch also asks for older
                    // data.
                    m_log.Info("[TMIARetriver]: ImportPattern() new pattern successfully");
                    return;
                }
                else if (iRet == TMIAErrorCode.TMIA_ERR_PTN_NO_NEED_UPDATE)
                {
                    // The pattern is already current, so no older data is fetched again.
                    m_bNewPatternFound = false;
                    m_log.WarnFormat("[TMIARetriver]: ImportPattern() No need to update pattern, m_bNewPatternFound = {0}", m_bNewPatternFound);
                    return;
                }
                else
                {
                    // Any other code also clears the flag. The run goes on with whatever pattern
                    // the engine already had.
                    m_bNewPatternFound = false;
                    m_log.ErrorFormat("[TMIARetriver]: ImportPattern() failed, m_bNewPatternFound = {0}, ErrCode={1}", m_bNewPatternFound, iRet);
                }
            }///if (m_bNewPatternFound == true)

        }///private static void UpdatePatternIfNeed()

        /// <summary>
        /// Creates TMIA engine object if it is not created
        /// </summary>
        internal static void CreateTMIAEngineObjIfNeed()
        {
            // Safe to call repeatedly: each object is created only when its field is null.
            m_log.Info("[TMIARetriver]: Create TMIA object");

            //Prepare for callback
            if (m_fn_Log_CB == null)
            {
                // The delegate is built once and reused by every wrapper created afterwards,
                // including ones rebuilt after a failed initialization.
                m_fn_Log_CB = new fnType_CB_TMIA_LOG_FUNC(TMIA_ENG_LOG_CB);
            }

            if (m_fn_LogCheck_CB == null)
            {
                m_fn_LogCheck_CB = new fnType_CB_TMIA_LOG_CHECK(TMIA_ENG_LOG_CHECK_CB);
            }

            if (m_TMIAEngine == null)
            {
                // The pattern and DB paths are passed at construction. A wrapper built once keeps
                // the paths of the directory that was current at that moment.
                m_TMIAEngine = new TMIAEngineWrapper(m_fn_Log_CB, m_fn_LogCheck_CB, GetPtnPath(), GetDBpath());
            }

            // Keeps the delegates reachable at least up to this point in addition to the static
            // fields holding them.
            GC.KeepAlive(m_fn_Log_CB);
            GC.KeepAlive(m_fn_LogCheck_CB);

        }///private static void CreateTMIAEngineObjIfNeed()

        /// <summary>
        /// Initials TMIA engine before using
        /// </summary>
        /// <returns>bool</returns>
        internal static bool InitialBeforeExecuting()
        {
            // Stays false unless the rollback-and-retry path succeeds.
            bool bRet = false;

            // The root is read from configuration only when nobody set it. Its
            // m_strTMS_InstallPath value must end with a separator for the joined paths to work.
            if ((m_strCALLEDORRootFolder == null) || (m_strCALLEDORRootFolder == String.Empty))
            {
                SystemConfigurationXmlWrapper sysXml = new SystemConfigurationXmlWrapper();
                sysXml.LoadFromFile("");
                m_strCALLEDORRootFolder = sysXml.GetValueByParameterName("m_strTMS_InstallPath");
            }///if ((m_strCALLEDORRootFolder == null) || (m_strCALLEDORRootFolder == String.Empty))

            // Determine if new engine
            if (!UpdateEngineIfNeed())
            {
                // UpdateEngineIfNeed returns false only when the upgrade failed and the rollback
                // worked.
                return bRet;
            }///if (!UpdateEngineIfNeed())

            m_log.InfoFormat("[TMIARetriver]: m_bUseNewEngineInFirstTime = {0}", m_bUseNewEngineInFirstTime);

            //Key point of this function! If engine is initialed to pass engine, initial step is not necessary!
            if (m_TMIAEngine.IsInitialed && (m_bUseNewEngineInFirstTime == false))
            {
                // The engine is already initialized and no new file was installed, so the existing
                // engine is reused.
                return true;
            }

            //Final try:
            if (InitialTMIAEngine())
            {
                m_log.Info("[TMIARetriver]: InitialTMIAEngine() successfully !");
                // Clearing the flag here keeps later calls on the fast path above.
                m_bUseNewEngineInFirstTime = false;
                return true;
            }
            else
            {
                m_log.Error("[TMIARetriver]: InitialTMIAEngine() failed !");

                //Because Initialing fails, engine might not be unloaded properly. 
                //(This fail case: m_bUseNewEngineInFirstTime == false, treat it as no connection issue)
                //It must unload it here to prevent error: TMIA ptn file is invalid
                try
                {
                    // Only an access violation is caught here. Another exception from Uninitial
                    // would leave this method.
                    m_TMIAEngine.Uninitial();
                }
                catch (AccessViolationException ae)
                {
                    m_log.Error("[TMIARetriver]: (AccessViolationException) ", ae);
                }
                // After unloading, the wrapper is dropped. InitialTMIAEngine and the next
                // CreateTMIAEngineObjIfNeed call then build a new one.
                m_TMIAEngine.UnLoadDll();
                m_TMIAEngine = null;


                // A rollback is tried only when the failed engine is the one just upgraded to.
                // Otherwise the call fails and the next run tries again.
                if (m_bUseNewEngineInFirstTime)
                {
                    bool bRollResult = false;
                    try
                    {
                        m_log.Warn("[TMIARetriver]: Start to rollback engine");
                        bRollResult = m_EngineCtrl.RollbackEngine();
                    }
                    catch (Exception ex)
                    {
                        bRollResult = false;
                        m_log.Error("[TMIARetriver]: Can't rollback TMIA Engine properly", ex);
                    }//try // catch

                    m_log.InfoFormat("[TMIARetriver]: bRollResult = {0}", bRollResult);
                    if (bRollResult == true) 
                    {
                        // Cleared before the retry, so a second failure cannot trigger another
                        // rollback.
                        m_bUseNewEngineInFirstTime = false;

                        //Call InitialTMIAEngine() again!
                        if (InitialTMIAEngine())
                        {
                            m_log.Info("[TMIARetriver]: After rollback engine, call InitialTMIAEngine() successfully");
                            bRet = true;
                        }
                        else
                        {
                            m_log.Error("[TMIARetriver]: After rollback engine, call InitialTMIAEngine() failed! Wait for next trigger time.");
                            // If the rollback itself fails, bRet keeps its initial false.
                            bRet = false;
                        }
                    }///if (bRollResult == true)
                }
                else
                {
                    // The wrapper is already null at this point. The next call recreates it and
                    // goes through UpdateEngineIfNeed again.
                    bRet = false;
                }

            }///if (InitialTMIAEngine())

            return bRet;
        }///private static bool InitialBeforeExecuting()

        /// <summary>
        /// Shows TMIA_Package content
        /// </summary>
        /// <param name="p">TMIA_Package</param>
        private static void ShowPackageContent(TMIA_Package p)
        {
            // Writes each package field as its own info line.
            m_log.InfoFormat("group:[{0}]", p.GroupsString);
            m_log.InfoFormat("creator:[{0}]", p.Creator);
            m_log.InfoFormat("modifier:[{0}]", p.Modifier);
            m_log.InfoFormat("first_seen:[{0}]", p.FirstSeen);
            m_log.InfoFormat("last_seen:[{0}]", p.LastSeen);
            m_log.InfoFormat("create_time:[{0}]", p.CreateTime);
            m_log.InfoFormat("modify_time:[{0}]", p.ModifyTime);
            m_log.InfoFormat("location.country:[{0}]", p.Location_CountryString);
            m_log.InfoFormat("location.city:[{0}]", p.Location_CityString);
            m_log.InfoFormat("location.family:[{0}]", p.FamiliesString);
        }

        /// <summary>
        /// Shows TMIA engine and pattern version information
        /// </summary>
        private static void ShowEngPtnVersionInfo()
        {
            int iRetCode = 0;

            // Both versions start at 0.0.0, and each is logged together with the return code of
            // the call meant to fill it.
            TMIAVer engVer = new TMIAVer();
            TMIAVer ptnVer = new TMIAVer();

            iRetCode = m_TMIAEngine.GetEngineVer(ref engVer);
            m_log.InfoFormat("[TMIARetriver]: Engine  version: {0}.{1}.{2}, RetCode:{3}", engVer.Major, engVer.Miner, engVer.Build, iRetCode);

            iRetCode = m_TMIAEngine.GetPatternVer(ref ptnVer);
            m_log.InfoFormat("[TMIARetriver]: Pattern version: {0}.{1}.{2}, RetCode:{3}", ptnVer.Major, ptnVer.Miner, ptnVer.Build, iRetCode);
        }///private static void ShowEngPtnVersionInfo()

        /// <summary>
        /// Gets DB folder path
        /// </summary>
        /// <returns></returns>
        private static string GetDBpath()
        {
            // These paths use the process's current directory, not m_strCALLEDORRootFolder, so
            // they depend on the working directory the batch starts in.
            return Directory.GetCurrentDirectory() + @"\ProductData\TMIA\DB";
        }///private static string GetDBpath()

        /// <summary>
        /// Gets Pattern folder path
        /// </summary>
        /// <returns></returns>
        private static string GetPtnPath()
        {
            // Same base as GetDBpath, without the DB subfolder.
            return Directory.GetCurrentDirectory() + @"\ProductData\TMIA";
        }///private static string GetPtnPath()

        /// <summary>
        /// Creates DB folder if it is not created yet
        /// </summary>
        /// <returns></returns>
        internal static bool CreatePtnDBFolderIfNeed()
        {
            // Built the same way as GetDBpath, so this creates the folder the wrapper is given as
            // its DB path.
            string strTmiaPtnDBFolder = Directory.GetCurrentDirectory() + @"\ProductData\TMIA\DB";
            m_log.InfoFormat("[TMIARetriver]: DB folder - {0}", strTmiaPtnDBFolder);

            if (!Directory.Exists(strTmiaPtnDBFolder))
            {
                try
                {
                    // CreateDirectory also creates any missing parent folders.
                    Directory.CreateDirectory(strTmiaPtnDBFolder);
                }
                catch (Exception ex)
                {
                    m_log.Error("[TMIARetriver]: Create DB folder failed!", ex);
                    // A failed create stops ScheduleTask and IsAPTCnC before any engine work.
                    return false;
                }///try ///catch
            }///if (!Directory.Exists(strTmiaPtnDBFolder))

            return true;
        }///private static bool CreatePtnDBFolderIfNeed()

        /// <summary>
        /// TMIA task function which will be called in OfflineBatch in the first
        /// </summary>
        /// <returns>bool</returns>
        public static bool ScheduleTask()
        {
            // Becomes true only from UpdateDatabaseRecord. Every earlier exit returns false,
            // except the zero-row case, which returns true.
            bool bRet = false;
            
            string strKey = null;
            CCCA_DEST dType;
            SqlDataAdapter sqlAdapter = null;
            DataSet ds = null;

            // The folder must exist before the wrapper is created with its path.
            if ( !CreatePtnDBFolderIfNeed() )
            {
                return bRet; 
            }///if (!CreatePtnDBFolderIfNeed())

            // Creates the wrapper, which InitialBeforeExecuting expects to exist.
            CreateTMIAEngineObjIfNeed();
            if (!InitialBeforeExecuting())
            {
                m_log.Error("[TMIARetriver]: Initial() failed");
                return bRet;
            }///if (!InitialBeforeExecuting())

            // The pattern is checked after initialization, because import runs on the loaded
            // engine and its result controls the @iNewPattern fetch below.
            UpdatePatternIfNeed();
            ShowEngPtnVersionInfo();

            //getconn step 1
            IAutoConn autoConn = m_dbConnPool.GetConnection();

            // The finally block returns the pooled connection on every exit from the block,
            // including the early returns.
            try
            {
                #region Logic Process

                // A new DataSet for each run, so rows from a previous run are never written again.
                ds = new DataSet();

                // Get the source of data to do analysis
                var conn = autoConn.SqlConn;
                // The adapter coming back from here is reused for the write-back, so the fetch and
                // the update share one connection.
                if (!GetLogFromDataBase(ref sqlAdapter, ref ds, ref conn))
                {
                    return false;
                }

                // A missing table counts as zero rows.
                int iRecordCount = (ds.Tables["tb_CnCDetection"] == null) ? 0 : ds.Tables["tb_CnCDetection"].Rows.Count;

                m_log.InfoFormat("[TMIARetriver]: sp_CnC_GetUnProcessedCnCDecetionLog returns {0} record(s)", iRecordCount);

                if (iRecordCount == 0)
                {
                    // With no rows, no update runs and the watermark is left as it was.
                    return true;
                }//if (iRecordCount == 0)

                TMIA_Package pkgTmia = null;
                string strTmiaJSON = String.Empty;
                bool bSetPkgPass = false;
                int iLookUpRet = 0;

                // Each row ends with exactly one status: a format error, a lookup failure code, a
                // JSON error or complete with filled fields.
                for (int i = 0; i < ds.Tables["tb_CnCDetection"].Rows.Count; i++)
                {
                    DataRow dr = ds.Tables["tb_CnCDetection"].Rows[i];
                    // A null destination or format marks the row as a wrong-format error and skips
                    // the lookup.
                    if ((dr.IsNull("CnCDestination")) || (dr.IsNull("SLF_CCCA_DestinationFormat")))
                    {
                        m_log.WarnFormat("[TMIARetriver]: CnCDestination or SLF_CCCA_DestinationFormat is NULL");
                        dr["SLF_Status"] = (int)CCCA_STATUS.SLF_CCCA_STATUS_ERROR_WRONG_FORMAT;
                        continue;
                    }


                    // The column value is cast straight to the enum, so it must hold an integer
                    // value.
                    dType = (CCCA_DEST)dr["SLF_CCCA_DestinationFormat"];
                    // Values at or above SLF_CCCA_DEST_INVALID get the same wrong-format status.
                    // Valid values go on to the lookup.
                    if (dType >= CCCA_DEST.SLF_CCCA_DEST_INVALID)
                    {
                        m_log.WarnFormat("[TMIARetriver]: unknown type - {0}", (int)dType);
                        dr["SLF_Status"] = (int)CCCA_STATUS.SLF_CCCA_STATUS_ERROR_WRONG_FORMAT;
                        continue;
                    }

                    //Instance package object for each verification
                    pkgTmia = new TMIA_Package(dType);

                    // The destination text is the lookup key.
                    strKey = dr["CnCDestination"].ToString();

                    try
                    {
                        m_log.InfoFormat("[TMIARetriver]: Input Key = [{0}], destType = {1}, new type = {2}", strKey, (int)dType, (int)cccaDest_to_tmiaType(dType));
                        // On success the engine's JSON answer comes back through strTmiaJSON.
                        iLookUpRet = m_TMIAEngine.LookUp(strKey, (int)cccaDest_to_tmiaType(dType), ref strTmiaJSON);
                    }
                    catch (Exception ex)
                    {
                        m_log.Error("[TMIARetriver]: QueryCnCDB() failed", ex);
                        strTmiaJSON = null; //In case unknown JSON
                    }///try //catch

                    // Lookup failure mapping: record not found gives ANALYSIS_FAILED, invalid key
                    // format gives ERROR_WRONG_FORMAT, and every other code gives
                    // ERROR_TMIA_INTERNAL.
                    if (iLookUpRet != TMIAErrorCode.TMIA_SUCCESS)
                    {
                        //Status = 2: Can  not analyze the log for some reason, need to do IP Tagging later!
                        if (iLookUpRet == TMIAErrorCode.TMIA_ERR_DB_REC_NOT_FOUND)
                        {
                            dr["SLF_Status"] = (int)CCCA_STATUS.SLF_CCCA_STATUS_ANALYSIS_FAILED;
                            m_log.InfoFormat("[TMIARetriver]: No result - response JSON is empty, input key = [{0}]", strKey);
                        }
                        else if (iLookUpRet == TMIAErrorCode.TMIA_ERR_DB_INVALID_KEY_FORMAT)
                        {
                            dr["SLF_Status"] = (int)CCCA_STATUS.SLF_CCCA_STATUS_ERROR_WRONG_FORMAT;
                            m_log.WarnFormat("[TMIARetriver]: invalid type or input key, input key = [{0}]", strKey);
                        }
                        else
                        {//Status = 5: DLL has some error!
                            dr["SLF_Status"] = (int)CCCA_STATUS.SLF_CCCA_STATUS_ERROR_TMIA_INTERNAL;
                            m_log.ErrorFormat("[TMIARetriver]: TMIA.dll engine error, input key = [{0}], ErrCode:{1}", strKey, iLookUpRet);
                        }///if //else if //else

                        continue;
                    }///if (iLookUpRet != TMIAErrorCode.TMIA_SUCCESS)

                    //Set JSON string to Engine object.
                    try
                    {
                        m_log.InfoFormat("[TMIARetriver]: JSON -> \n{0}", strTmiaJSON);
                        // SetJSONInfo returning false and SetJSONInfo throwing lead to the same
                        // JSON-tags-not-found status.
                        bSetPkgPass = pkgTmia.SetJSONInfo(strTmiaJSON);
                    }
                    catch (Exception ex)
                    {
                        bSetPkgPass = false;
                        m_log.ErrorFormat("[TMIARetriver]: SetJSONInfo() failed, , input key = [{0}], \n{1}", strKey, ex.ToString());
                    }///try ///catch

                    if (bSetPkgPass == true)
                    {
                        // Writes the package's fields and COMPLETE into row i of the DataSet. That
                        // is the same row as dr, because i indexes the same table.
                        pkgTmia.FillDataInDataRow(ref ds, "tb_CnCDetection", i, (int)CCCA_STATUS.SLF_CCCA_STATUS_COMPLETE);
                    }
                    else
                    {
                        dr["SLF_Status"] = (int)CCCA_STATUS.SLF_CCCA_STATUS_ERROR_JSON_TAGS_NOT_FOUND;
                        m_log.WarnFormat("[TMIARetriver]: JSON format error! \n{0}", strTmiaJSON);
                    }

                }//for (int i = 0; i < ds.Tables["tb_CnCDetection"].Rows.Count; i++)

                // All rows touched in this run, failed ones included, go out in one batched
                // update, then the checkpoint moves to the last row's ID.
                bRet = UpdateDatabaseRecord(ref sqlAdapter, ref ds, ref conn);
                #endregion
            }
            finally
            {
                // Returns the connection to the pool before the adapter and DataSet are disposed.
                autoConn?.Dispose();
            }//getconn step 5

            sqlAdapter.Dispose();
            ds.Dispose();

            return bRet;
        }///public static bool ScheduleTask()

        /// <summary>
        /// Checks whether specified destination type and destination are APT C&C
        /// </summary>
        /// <param name="destType">destination type in int</param>
        /// <param name="destination">destination</param>
        /// <returns>bool (needs to move to utility engine)</returns>
        public static bool IsAPTCnC(int destType, string destination)
        {
            // Same setup sequence as ScheduleTask, so a call here can also upgrade the engine or
            // import a pattern.
            if (!CreatePtnDBFolderIfNeed())
            {
                return false;
            }

            CreateTMIAEngineObjIfNeed();
            if (!InitialBeforeExecuting())
            {
                m_log.Error("[TMIA APT] Initial() failed");
                return false;
            }

            UpdatePatternIfNeed();
            ShowEngPtnVersionInfo();

            string strKey = destination;
            // Only values at or above SLF_CCCA_DEST_INVALID are rejected. Any other int, negative
            // ones included, maps to TMIA_kURL unless it is the email format.
            if (destType >= (int)CCCA_DEST.SLF_CCCA_DEST_INVALID)
            {
                return false;
            }

            int cccaDest = (int)cccaDest_to_tmiaType((CCCA_DEST)destType);

            int iLookUpRet = 0;
            string tmiaResult = String.Empty;

            try
            {
                m_log.InfoFormat("[TMIA APT] Input Key = [{0}], destType = {1}", strKey, cccaDest);
                // A thrown exception is logged and returns false, just like a lookup that finds
                // nothing.
                iLookUpRet = m_TMIAEngine.LookUp(strKey, cccaDest, ref tmiaResult);
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[TMIA APT] TMIA Lookup failed: {0}", ex.ToString());
                return false;
            }

            if (iLookUpRet == TMIAErrorCode.TMIA_SUCCESS)
            {
                m_log.DebugFormat("JSON -> \n{0}", tmiaResult);
                // Only a successful lookup gets to the JSON check. Every error code returns false.
                return isAPTCnC(tmiaResult);    
            }
            else
            {
                if (iLookUpRet == TMIAErrorCode.TMIA_ERR_DB_REC_NOT_FOUND)
                {
                    m_log.InfoFormat("[TMIA APT]: No result - response JSON is empty");
                }
                else 
                {
                    m_log.InfoFormat("[TMIA APT] TMIAErrorCode {0}", iLookUpRet);
                }

                return false;
            }
        }//public static bool IsAPTCnC(int destType, string destination)

        /// <summary>
        /// Checks whether specified json response is APT C&C
        /// </summary>
        /// <param name="strJson">json from tmia</param>
        /// <returns>bool</returns>
        private static bool isAPTCnC(string strJson)
        {
            try
            {
                // Looks for a top-level categories object in the JSON answer.
                JToken token = JObject.Parse(strJson)["categories"];

                if (token != null)
                {
                    // True only when "apt cnc" holds true. A missing key, null or false gives
                    // false, and a categories value that is not an object throws into the catch.
                    if (token.Value<bool?>("apt cnc") == true)
                    {
                        m_log.DebugFormat("[TMIA APT] apt cnc is true");
                        return true;
                    }
                    else
                    {
                        m_log.DebugFormat("[TMIA APT] apt cnc is false");
                    }
                }
                else
                {
                    m_log.ErrorFormat("[TMIA APT] Json has no categories");
                }
            }
            catch (Exception ex)
            {
                // Invalid JSON or an unexpected shape is logged and returns false.
                m_log.ErrorFormat("[TMIA APT] isAPTCnC Exception:{0}", ex.ToString());
            }


            return false;
        }//private static bool isAPTCnC(string strJson)
    }

}
