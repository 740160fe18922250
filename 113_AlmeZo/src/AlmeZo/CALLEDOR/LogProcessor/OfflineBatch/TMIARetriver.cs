/*
 * Loads, upgrades and starts the native TMIA engine through one shared static wrapper, and answers
 * whether a destination is flagged as an APT C&C entry. Callers set the root folder first. They
 * then call CreateTMIAEngineObjIfNeed and InitialBeforeExecuting. When EngineVerController reports
 * a newer engine DLL, InitialBeforeExecuting swaps it in, loads and initializes it, and falls back
 * to the previous DLL if the new one fails to start. IsAPTCnC maps a destination format to a
 * lookup type, queries the engine and reads one boolean out of the returned JSON. The engine sends
 * its own log lines back through two callbacks that forward to log4net, and all state lives in
 * static fields shared by every caller.
 */
using System;
using System.Text;                          // for Class: StringBuilder
using System.Runtime.InteropServices;       // for conver C struct to C# class

using System.Runtime.CompilerServices;      // for RuntimeWrappedException
using System.Reflection;                    // for TargetInvocationException
using System.ComponentModel;				// for Win32Exception

using AlmeZo.CALLEDOR.TMIA;

using log4net;

namespace AlmeZo.CALLEDOR.LogProcessor.OfflineBatch
{
	internal class TMIARetriver
	{
		/// <summary>
		/// File name given to EngineVerController so it can pick the engine DLL inside
		/// m_strEngineFolder.
		/// </summary>
		private const string m_strEngineFileName = "TMIA.dll";

		/// <summary>
		/// Appended directly to the root folder. For example, root C:\App gives
		/// C:\App\ProductData\TMIA, which serves both as the pattern path and as the folder
		/// searched for engine DLLs.
		/// </summary>
		private const string m_strEngineFolder = "\\ProductData\\TMIA";

		private static ILog m_log = LogManager.GetLogger(typeof(TMIARetriver));

		/// <summary>
		/// Null until CreateTMIAEngineObjIfNeed runs. It is set back to null after a failed
		/// initialization, so the next create call builds a fresh wrapper.
		/// </summary>
		private static TMIAEngineWrapper m_TMIAEngine = null;
		/// <summary>
		/// Set true after a successful upgrade and cleared after the next successful
		/// initialization. While true, InitialBeforeExecuting re-initializes even if the engine
		/// already reports initialized, and a start failure may roll back to the previous DLL.
		/// </summary>
		private static bool m_bUseNewEngineInFirstTime = false;
		
		/// <summary>
		/// Stays empty until SetCALLEDORRootFolder is called. Every folder and DLL path is built
		/// from it, so it must be set before any other call.
		/// </summary>
		private static string m_strCALLEDORRootFolder = String.Empty;

		/// <summary>
		/// Rebuilt on each UpdateEngineIfNeed call. InitialTMIAEngine reads CurrentEngine from it,
		/// so UpdateEngineIfNeed has to run before InitialTMIAEngine.
		/// </summary>
		private static EngineVerController m_EngineCtrl = null;

		/// <summary>
		/// Delegates handed to the native engine are held in static fields so they stay reachable
		/// for as long as the engine may call them.
		/// </summary>
		private static fnType_CB_TMIA_LOG_FUNC m_fn_Log_CB = null;
		private static fnType_CB_TMIA_LOG_CHECK m_fn_LogCheck_CB = null;

		public static void SetCALLEDORRootFolder(string strCALLEDORRootFolder)
		{
			m_strCALLEDORRootFolder = strCALLEDORRootFolder;
		}

		#region Helper Funciton
		/// <summary>
		/// Forwards one engine log line to the log4net method of the matching level, putting
		/// module, return code, message and source file and line into the header. A level outside
		/// the five known values is dropped without logging. The method returns 1 in every case.
		/// </summary>
		private static int TMIA_ENG_LOG_CB(int iLogLevel, string cszFuncname, string cszFilename, uint ui32LineNo, string cszModule, int eErrorCode, string cszMessage, uint ui32MsgLen)
		{
			string strHeader = "[*TMIA_Engine*]:[Module:{0}][RetCode:{1}] {2} [{3}:{4}]";


			if (iLogLevel == (int)TMIALogLevel.LOGLEVEL_DEBUG)
			{
				m_log.DebugFormat(strHeader, cszModule, eErrorCode, cszMessage, cszFilename, ui32LineNo);

			}
			else if (iLogLevel == (int)TMIALogLevel.LOGLEVEL_INFO)
			{
				m_log.InfoFormat(strHeader, cszModule, eErrorCode, cszMessage, cszFilename, ui32LineNo);

			}
			else if (iLogLevel == (int)TMIALogLevel.LOGLEVEL_WARNING)
			{
				m_log.WarnFormat(strHeader, cszModule, eErrorCode, cszMessage, cszFilename, ui32LineNo);

			}
			else if (iLogLevel == (int)TMIALogLevel.LOGLEVEL_ERROR)
			{
				m_log.ErrorFormat(strHeader, cszModule, eErrorCode, cszMessage, cszFilename, ui32LineNo);

			}
			else if (iLogLevel == (int)TMIALogLevel.LOGLEVEL_FATAL)
			{
				m_log.FatalFormat(strHeader, cszModule, eErrorCode, cszMessage, cszFilename, ui32LineNo);

			}

			return 1;
		}
		/// <summary>
		/// Lets the engine ask whether a level is enabled before it builds a message. Unknown
		/// levels report false.
		/// </summary>
		private static bool TMIA_ENG_LOG_CHECK_CB(int iLogLevel)
		{
			bool bIsEnable = false;

			if (iLogLevel == (int)TMIALogLevel.LOGLEVEL_DEBUG)
			{
				bIsEnable = m_log.IsDebugEnabled;
			}
			else if (iLogLevel == (int)TMIALogLevel.LOGLEVEL_INFO)
			{
				bIsEnable = m_log.IsInfoEnabled;
			}
			else if (iLogLevel == (int)TMIALogLevel.LOGLEVEL_WARNING)
			{
				bIsEnable = m_log.IsWarnEnabled;
			}
			else if (iLogLevel == (int)TMIALogLevel.LOGLEVEL_ERROR)
			{
				bIsEnable = m_log.IsErrorEnabled;
			}
			else if (iLogLevel == (int)TMIALogLevel.LOGLEVEL_FATAL)
			{
				bIsEnable = m_log.IsFatalEnabled;
			}

			return bIsEnable;
		}

        /// <summary>
        /// Only EMAIL becomes the email lookup type. IP_DOMAIN, IP_DOMAIN_PORT, URL and any other
        /// value become the URL type. For example, 3 gives TMIA_kEMail and 1 gives TMIA_kURL.
        /// </summary>
        private static TMIA_Type cccaDest_to_tmiaType(CCCA_DEST cccaDest)
        {
            if (cccaDest == CCCA_DEST.SLF_CCCA_DEST_FORMAT_EMAIL)
            {
                return TMIA_Type.TMIA_kEMail;
            }
            else
            {
                return TMIA_Type.TMIA_kURL;
            }
        }
		#endregion

		#region Public API
		/// <summary>
		/// Makes sure the wrapper exists, loads the DLL named by m_EngineCtrl.CurrentEngine if it
		/// is not loaded yet, then calls Initial(true). A nonzero load code or any exception from
		/// loading or initializing is logged and gives false; nothing propagates to the caller.
		/// Requires m_EngineCtrl, which UpdateEngineIfNeed sets.
		/// </summary>
		private static bool InitialTMIAEngine()
		{
			bool bRet = false;
			int iRetCode = 0;

			m_log.Info("[TMIARetriver]: Enter InitialTMIAEngine()");

			CreateTMIAEngineObjIfNeed();

			// Loading is skipped when the DLL is already loaded, so a repeated call only repeats
			// Initial.
			if (m_TMIAEngine.IsLoaded == false)
			{
				try
				{

					m_log.Info("[TMIARetriver]: DLL file - [" + m_EngineCtrl.CurrentEngine + "]");
					iRetCode = m_TMIAEngine.LoadDll(m_EngineCtrl.CurrentEngine);
					if (iRetCode == 0)
					{
						// success
						m_log.InfoFormat("[TMIARetriver]: Load TMIA engine successfully");
					}
					else
					{
						// fail
						m_log.ErrorFormat("[TMIARetriver]: Load TMIA engine failed! retult = {0}", iRetCode);
						return bRet;
					}
				}
				catch (RuntimeWrappedException syex)
				{
					m_log.ErrorFormat("[TMIARetriver]: Load TMIA engine failed! (RuntimeWrappedException) {0}", syex.Message);
					return bRet;
				}
				catch (NullReferenceException sysEx)
				{
					m_log.Error("[TMIARetriver]: Load TMIA engine failed! (NullReferenceException)", sysEx);
					return bRet;
				}
				catch (TargetInvocationException sysEx)
				{
					m_log.Error("[TMIARetriver]: Load TMIA engine failed! (TargetInvocationException)", sysEx);
					return bRet;
				}
				catch (System.Runtime.InteropServices.SEHException sysEx)
				{
					m_log.Error("[TMIARetriver]: Load TMIA engine failed! (SEHException)", sysEx);
					return bRet;
				}
				catch (Win32Exception sysEx)
				{
					m_log.Error("[TMIARetriver]: Load TMIA engine failed! (Win32Exception)", sysEx);
					return bRet;
				}
				catch (Exception sysEx)
				{
					m_log.Error("[TMIARetriver]: Load TMIA engine failed! (Exception)", sysEx);
					return bRet;
				}
			}

			m_log.Info("[TMIARetriver]: Start to initial TMIA engine");
			try
			{
				// Initial's own return value becomes the result. An exception leaves bRet false.
				bRet = m_TMIAEngine.Initial(true);                   
			}
			catch (AccessViolationException ex)
			{
				m_log.Error("[TMIARetriver]: Error occur when initialing TMIA engine (AccessViolationException)", ex);
			}
			catch (Exception e)
			{
				m_log.Error("[TMIARetriver]: Error occur when initialing TMIA engine", e);
			}
			return bRet;
		}

		/// <summary>
		/// Rebuilds the engine controller for the engine folder and logs what it found about the
		/// new, old and current DLLs. When a newer DLL exists, an initialized engine is first
		/// uninitialized and unloaded, and then Upgrade2NewEngine is called. A successful upgrade
		/// sets m_bUseNewEngineInFirstTime; a failed or throwing upgrade leads to RollbackEngine.
		/// </summary>
		private static bool UpdateEngineIfNeed()
		{
			// must find the most newer file
			m_EngineCtrl = new EngineVerController(m_strCALLEDORRootFolder + m_strEngineFolder, m_strEngineFileName);

			// log the info
			m_log.InfoFormat("[TMIARetriver]: IsNewEngineFound = {0}, file size = {1} bytes, engine.NewEngine = {2}"
								, m_EngineCtrl.IsNewEngineFound, m_EngineCtrl.NewEngineSize, m_EngineCtrl.NewEngine);
			m_log.InfoFormat("[TMIARetriver]: IsOldEngineFound = {0}, file size= {1} bytes, engine.OldEngine = {2}"
								, m_EngineCtrl.IsOldEngineFound, m_EngineCtrl.OldEngineSize, m_EngineCtrl.OldEngine);
			m_log.InfoFormat("[TMIARetriver]: CurrentEngine, file size={0} bytes, engine.CurrentEngine = {1}", m_EngineCtrl.CurrentEngineSize, m_EngineCtrl.CurrentEngine);

			// Reads m_TMIAEngine, so CreateTMIAEngineObjIfNeed must have run before this method.
			m_log.InfoFormat("[TMIARetriver]: m_TMIAEngine.IsInitialed = {0}", m_TMIAEngine.IsInitialed);

			if (m_EngineCtrl.IsNewEngineFound)
			{
				bool bUpdateResult = false;

				try
				{
					// Only an initialized engine is torn down before the upgrade.
					if (m_TMIAEngine.IsInitialed)
					{
						m_TMIAEngine.Uninitial();
						m_TMIAEngine.UnLoadDll();
					}

					bUpdateResult = m_EngineCtrl.Upgrade2NewEngine();
				}
				catch (Exception ex)
				{
					m_log.Error("[TMIARetriver]: TMIA Engine can't be upgrade properly", ex);
				}

				if (bUpdateResult == true)
				{
					m_bUseNewEngineInFirstTime = true;
				}
				else
				{
					bool bRollResult = false;
					try
					{
						bRollResult = m_EngineCtrl.RollbackEngine();
					}
					catch (Exception ex)
					{
						m_log.Error("[TMIARetriver]: [!!FATAL!!] Can't rollback TMIA Engine properly", ex);
					}

					if (bRollResult)
					{
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Binds the two callbacks and builds the wrapper only when their fields are null, passing
		/// pattern and DB folders derived from the root folder. Calling again reuses the existing
		/// objects. After InitialBeforeExecuting nulls the wrapper, the next call builds a new one.
		/// </summary>
		public static void CreateTMIAEngineObjIfNeed()
		{
			m_log.Info("[TMIARetriver]: Create TMIA object");
			if (m_fn_Log_CB == null)
			{
				m_fn_Log_CB = TMIA_ENG_LOG_CB;
			}

			if (m_fn_LogCheck_CB == null)
			{
				m_fn_LogCheck_CB = TMIA_ENG_LOG_CHECK_CB;
			}

			if (m_TMIAEngine == null)
			{
				m_TMIAEngine = new TMIAEngineWrapper(m_fn_Log_CB, m_fn_LogCheck_CB, GetPtnPath(), GetDBpath());
			}

			// Keeps the delegates live up to this point. Their static fields keep them reachable
			// afterwards.
			System.GC.KeepAlive(m_fn_Log_CB);
			System.GC.KeepAlive(m_fn_LogCheck_CB);
		}

		/// <summary>
		/// Start sequence: an upgrade check, then initialization unless the engine is already
		/// initialized and no new DLL was just installed. On failure it tears the engine down and
		/// nulls the wrapper. Only when the failing engine was the freshly upgraded one does it
		/// roll back and try once more with the previous DLL. Returns true only when an engine ends
		/// up initialized.
		/// </summary>
		public static bool InitialBeforeExecuting()
		{
			bool bRet = false;

			// 0) 1st of all: to check the Engine is the same version.
			// Current DLL file
			if (UpdateEngineIfNeed() == false)
			{
				return false;
			}

			m_log.InfoFormat("[TMIARetriver]: m_bUseNewEngineInFirstTime = {0}", m_bUseNewEngineInFirstTime);

			// For example, a second call with no new DLL returns here without touching the engine.
			if (m_TMIAEngine.IsInitialed && m_bUseNewEngineInFirstTime == false)
			{
				return true;
			}


			if (InitialTMIAEngine())
			{
				m_log.Info("[TMIARetriver]: InitialTMIAEngine() successfully !");
				m_bUseNewEngineInFirstTime = false;

				return true;
			}
			else
			{
				m_log.Error("[TMIARetriver]: InitialTMIAEngine() failed !");

				// Problem: the TMIA is not initiated.
				try
				{
					// The engine is uninitialized and unloaded before the wrapper is dropped, so
					// the next CreateTMIAEngineObjIfNeed starts from a new, unloaded wrapper.
					m_TMIAEngine.Uninitial();
				}
				catch (AccessViolationException ex)
				{
					m_log.Error("[TMIARetriver]: (AccessViolationException) ", ex);
				}
				m_TMIAEngine.UnLoadDll();
				m_TMIAEngine = null;

				// [Rollback DLL]
				if (m_bUseNewEngineInFirstTime)
				{
					bool bRollbackRet = false;
					try
					{
						m_log.Warn("[TMIARetriver]: Start to rollback engine");
						bRollbackRet = m_EngineCtrl.RollbackEngine();
					}
					catch (Exception ex)
					{
						bRollbackRet = false;
						m_log.Error("[TMIARetriver]: Can't rollback TMIA Engine properly", ex);
					}

					m_log.InfoFormat("[TMIARetriver]: bRollResult = {0}", bRollbackRet);

					if (bRollbackRet)
					{
						// m_bUseNewEngineInFirstTime = false means ready to initial the rollback engine.
						m_bUseNewEngineInFirstTime = false;
						// InitialTMIAEngine recreates the wrapper nulled above and loads the DLL
						// that m_EngineCtrl.CurrentEngine names.
						if (InitialTMIAEngine())
						{
							m_log.Info("[TMIARetriver]: After rollback engine, call InitialTMIAEngine() successfully");
							bRet = true;
						}
						else
						{
							m_log.Error("[TMIARetriver]: After rollback engine, call InitialTMIAEngine() failed! Wait for next trigger time.");
							bRet = false;
						}
					}
				}
				else
				{
					// Without a fresh upgrade there is no rollback to try, so the failure stands
					// until the next call.
					bRet = false;
				}

				return bRet;
			}

		}

		private static void ShowEngPtnVersionInfo()
		{
			int iRetCode = 0;

			TMIAVer tmiaPatternVer = new TMIAVer();
			TMIAVer tmiaEngineVer = new TMIAVer();


			iRetCode = m_TMIAEngine.GetEngineVer(ref tmiaEngineVer);
			m_log.InfoFormat("[TMIARetriver]: Engine  version: {0}.{1}.{2}, RetCode:{3}",
								tmiaEngineVer.Major, tmiaEngineVer.Miner, tmiaEngineVer.Build, iRetCode);

			iRetCode = m_TMIAEngine.GetPatternVer(ref tmiaPatternVer);
			m_log.InfoFormat("[TMIARetriver]: Pattern version: {0}.{1}.{2}, RetCode:{3}",
								tmiaPatternVer.Major, tmiaPatternVer.Miner, tmiaPatternVer.Build, iRetCode);
		}

		/// <summary>
		/// Same folder that CreatePtnDBFolderIfNeed builds; the two paths must stay in step.
		/// </summary>
		private static string GetDBpath()
		{
            return m_strCALLEDORRootFolder + @"\ProductData\TMIA\DB";
        }

		private static string GetPtnPath()
		{
			return m_strCALLEDORRootFolder + m_strEngineFolder;
		}

		/// <summary>
		/// Creates the DB folder that the wrapper is given, and must run before the wrapper is
		/// built. Returns false only when creation throws. An existing folder returns true without
		/// further checks.
		/// </summary>
		public static bool CreatePtnDBFolderIfNeed()
		{
			string strDB_folder = m_strCALLEDORRootFolder + @"\ProductData\TMIA\DB";

			m_log.InfoFormat("[TMIARetriver]: DB folder - {0}", strDB_folder);
			if (!System.IO.Directory.Exists(strDB_folder))
			{
				try
				{
					System.IO.Directory.CreateDirectory(strDB_folder);
				}
				catch (Exception ex)
				{
					m_log.Error("[TMIARetriver]: Create DB folder failed!", ex);
					return false;
				}
			}

			return true;
		}
        #endregion

        /// <summary>
        /// Returns true only when the engine lookup succeeds and its JSON marks the destination as
        /// APT C&amp;C. A destType at or above SLF_CCCA_DEST_INVALID (4) is rejected without a
        /// lookup; other values are mapped by cccaDest_to_tmiaType. Any exception from LookUp,
        /// including one from a null wrapper, is logged and yields false. Every return code other
        /// than OK also yields false.
        /// </summary>
        public static bool IsAPTCnC(int destType, string destination)
        {
            string key = destination;

            if ((int)destType >= (int)CCCA_DEST.SLF_CCCA_DEST_INVALID)
            {
                return false;
            }

            int type = (int)cccaDest_to_tmiaType((CCCA_DEST)destType);
			
            int result = 0;
            string strResultJSON = string.Empty;
            try
            {
				m_log.InfoFormat("[TMIA APT] Input Key = [{0}], destType = {1}", key, type);
				result = m_TMIAEngine.LookUp(key, type, ref strResultJSON);
			}
            catch (Exception e)
            {
                m_log.ErrorFormat("[TMIA APT] TMIA Lookup failed: {0}", e.ToString());
                return false;
            }

            if (result == (int)TMIA_Error.TMIA_RC_OK)
            {            
				m_log.DebugFormat("JSON -> \n{0}", strResultJSON);
				return isAPTCnC(strResultJSON);
            }
			else
			{
				if (result == (int)TMIA_Error.TMIA_RC_QUERY_RESULT_EMPTY)
                {
					m_log.InfoFormat("[TMIA APT]: No result - response JSON is empty");
				}
				else
				{
					m_log.InfoFormat("[TMIA APT] TMIAErrorCode {0}", result);
				}
			}

            return false;
        }

        /// <summary>
        /// Reads categories["apt cnc"] as a nullable bool, and only an explicit true counts. A
        /// missing key, null or false all give false. For example, {"categories":{"apt cnc":true}}
        /// gives true. Malformed JSON throws inside the try, is logged, and the method returns
        /// false.
        /// </summary>
        private static bool isAPTCnC(string strJson)
        {
            try
            {
                var res = Newtonsoft.Json.Linq.JObject.Parse(strJson)["categories"];
                if(res != null)
                {
                    if(res.Value<bool?>("apt cnc") == true)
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
            catch (Exception e)
            {
                m_log.ErrorFormat("[TMIA APT] isAPTCnC Exception:{0}", e.ToString());
            }

            return false;
        }   
    }
}
