/*
 * Loads a native engine library at run time and drives a handle-based lookup database through
 * delegates bound to the library's exports. The order of use is: construct, which zeroes every
 * handle and delegate; LoadDll, which binds the exports; Initial, which creates the option handles
 * and opens the database or builds it first; then LookUp, ImportPattern and the version getters.
 * Uninitial releases the native handles and has to run before UnLoadDll frees the library.
 * Wherever the wrapper checks a native return code, it treats 1 as success. Lookups on one
 * instance share a single result buffer whose size only grows.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace AlmeZo.CALLEDOR.LogProcessor.OfflineBatch
{
    //============================
    public class TMIAEngineWrapper
    {
       //========================
        // TMIA_createCnCDBOpenOptions
        public fnType_TMIA_createCnCDBOpenOptions fn_CreateCnCDBOpenOptions = null;
        // TMIA_destroyCnCDBOpenOptions
        public fnType_TMIA_destroyCnCDBOpenOptions fn_DestroyCnCDBOpenOptions = null;
        // TMIA_createCnCDBImportOptions
        public fnType_TMIA_createCnCDBImportOptions fn_CreateCnCDBImportOptions = null;
        // TMIA_setCnCDBImportOptionsNumOfVerToKeep
        public fnType_TMIA_setCnCDBImportOptionsNumOfVerToKeep fn_SetCnCDBImportOptionsNumOfVerToKeep = null;
        // TMIA_destroyCnCDBImportOptions
        public fnType_TMIA_destroyCnCDBImportOptions fn_DestroyCnCDBImportOptions = null;
        // TMIA_createCnCDBLookupOptions
        public fnType_TMIA_createCnCDBLookupOptions fn_CreateCnCDBLookupOptions = null;
        // TMIA_destroyCnCDBLookupOptions
        public fnType_TMIA_destroyCnCDBLookupOptions fn_DestroyCnCDBLookupOptions = null;
        // TMIA_initialCnCDBPtn
        public fnType_TMIA_initialCnCDBPtn fn_InitialCnCDBPtn = null;
        // TMIA_openCnCDB
        public fnType_TMIA_openCnCDB fn_OpenCnCDB = null;
        // TMIA_closeCnCDB
        public fnType_TMIA_closeCnCDB fn_CloseCnCDB = null;
        // TMIA_importCnCDB
        public fnType_TMIA_importCnCDB fn_ImportCnCDB = null;
        // TMIA_lookupCnCDB
        public fnType_TMIA_lookupCnCDB fn_LookupCnCDB = null;
        // TMIA_getCnCDBPtnVersion
        public fnType_TMIA_getCnCDBPtnVersion fn_GetCnCDBPtnVersion = null;
        // TMIA_getEngineVersion
        public fnType_TMIA_getEngineVersion fn_GetEngineVersion = null;
        // TMIA_initLog
        public fnType_TMIA_initLog fn_TMIA_InitLog = null;
        // TMIA_enableLog
        public fnType_TMIA_enableLog fn_TMIA_EnableLog = null;

        /// <summary>
        /// SetLastError = true is what lets LoadDll return Marshal.GetLastWin32Error() when
        /// LoadLibrary fails.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary", CharSet = CharSet.Auto, SetLastError = true)]
        static extern IntPtr LoadLibrary(string libname);

        /// <summary>
        /// UnLoadDll uses this. After it returns true, the bound delegates point into a released
        /// module and must not be called.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "FreeLibrary", CharSet = CharSet.Auto)]
        static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// GetProcAddress takes export names only as ANSI strings, hence CharSet.Ansi. A zero
        /// result means the export was not found.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi)]
        static extern IntPtr GetProcAddress(IntPtr hModule, String procname);

        /// <summary>
        /// Releases the native handles in the reverse order of their creation in Initial: the
        /// database first, then the open, import and lookup options. Each is skipped if its
        /// function was never bound or its handle is still IntPtr.Zero. Each handle is reset to
        /// zero once released; the library is not unloaded.
        /// </summary>
        public void Uninitial()
        {
            // The flag is cleared first, so IsInitialed reads false even if a release call below
            // throws.
            m_bIsInitialed = false;

            if (null != fn_CloseCnCDB)
            {
                if (IntPtr.Zero != m_CnCDBPtr)
                {
                    fn_CloseCnCDB(m_CnCDBPtr);
                    // Zeroing the handle makes a second Uninitial call skip it instead of
                    // releasing it twice.
                    m_CnCDBPtr = IntPtr.Zero;
                }
            }

            if (null != fn_DestroyCnCDBOpenOptions)
            {
                if (IntPtr.Zero != m_CnCDBOpenOptions)
                {
                    fn_DestroyCnCDBOpenOptions(m_CnCDBOpenOptions);
                    m_CnCDBOpenOptions = IntPtr.Zero;
                }
            }

            if (null != fn_DestroyCnCDBImportOptions)
            {
                if (IntPtr.Zero != m_CnCDBImportOptions)
                {
                    fn_DestroyCnCDBImportOptions(m_CnCDBImportOptions);
                    m_CnCDBImportOptions = IntPtr.Zero;
                }
            }

            if (null != fn_DestroyCnCDBLookupOptions)
            {
                if (IntPtr.Zero != m_CnCDBLookupOptions)
                {
                    fn_DestroyCnCDBLookupOptions(m_CnCDBLookupOptions);
                    m_CnCDBLookupOptions = IntPtr.Zero;
                }
            }
        }

        //=============================================================
        public int LookUp(string strKey, int iType, ref string strJSON)
        {
            // Looks up strKey in the open database using the lookup options and the type code
            // iType. It writes strJSON only on success and leaves it unchanged otherwise; the
            // native code is returned either way. Initial must have succeeded, because m_CnCDBPtr
            // and m_CnCDBLookupOptions are passed straight through.
            int iErr = 0;
            UInt32 iRequiredBufferLength = 0;

            // Clears the text and resets the capacity to m_DefaultBufferSize. That capacity is the
            // buffer length given to the native call.
            m_sbJSON.Length = 0;
            m_sbJSON.Capacity = 0;
            m_sbJSON.Capacity = (int)m_DefaultBufferSize;
            // The key length is passed as its character count plus one and the buffer length as
            // the builder's capacity. iRequiredBufferLength receives the size the native side
            // reports.
            iErr = fn_LookupCnCDB(m_CnCDBPtr,
                                  m_CnCDBLookupOptions,
                                  iType,
                                  strKey,
                                  (UInt32)(strKey.Length + 1),
                                  m_sbJSON,
                                  (UInt32)(m_sbJSON.Capacity),
                                  ref iRequiredBufferLength);

            if (1 == iErr)
            {
                strJSON = m_sbJSON.ToString();
            }
            else if ((-11 == iErr) &&
                     (iRequiredBufferLength > m_DefaultBufferSize))
            {
                // On -11 with a larger reported size, the default grows for this call and every
                // later one, and the lookup is retried once at that size. For example, starting
                // from 4096, a report of 10000 makes the retry and all later lookups use 10000.
                // Any other code, or -11 with a size not above the default, is returned without a
                // retry.
                m_DefaultBufferSize = iRequiredBufferLength;
                m_sbJSON.Length = 0;
                m_sbJSON.Capacity = 0;
                // A fresh builder of the reported capacity replaces the old one.
                m_sbJSON = new StringBuilder((Int32)iRequiredBufferLength);
                iErr = fn_LookupCnCDB(m_CnCDBPtr,
                                      m_CnCDBLookupOptions,
                                      iType,
                                      strKey,
                                      (UInt32)(strKey.Length + 1),
                                      m_sbJSON,
                                      (UInt32)(m_sbJSON.Capacity),
                                      ref iRequiredBufferLength);

                // If the retry also fails, its code is returned and strJSON stays unchanged.
                if (1 == iErr)
                {
                    strJSON = m_sbJSON.ToString();
                }
            }

            return iErr;
        }

        //=============================================================
        #region === Private Memeber ===

        private IntPtr m_hDLL;
        /// <summary>
        /// Holds the last name handed to LoadDll, recorded even when that call returns early.
        /// </summary>
        private string m_strDLLFileName;
        /// <summary>
        /// LoadDll returns 2 while this is true. It becomes true only through the IsLoaded setter,
        /// and _CommonInit resets it.
        /// </summary>
        private bool m_bIsLoaded;
        /// <summary>
        /// Initial sets this after the database opens; Uninitial and _CommonInit clear it. LookUp,
        /// ImportPattern and the version getters do not consult it.
        /// </summary>
        private bool m_bIsInitialed;

        // Open(Create) Option
        private System.IntPtr m_CnCDBOpenOptions;
        // Import Options
        private System.IntPtr m_CnCDBImportOptions;
        // Lookup Options
        private System.IntPtr m_CnCDBLookupOptions;
        // Database
        private System.IntPtr m_CnCDBPtr;

        /// <summary>
        /// Starting capacity of the lookup buffer, 4096 characters after _CommonInit. LookUp raises
        /// it to any larger size the engine reports, and only _CommonInit lowers it again.
        /// </summary>
        private System.UInt32 m_DefaultBufferSize;
        /// <summary>
        /// Output buffer shared by every LookUp call on this instance; it is replaced when the
        /// buffer grows.
        /// </summary>
        private System.Text.StringBuilder m_sbJSON;
        /// <summary>
        /// Pattern directory used by ImportPattern and by the first-time database build in Initial.
        /// </summary>
        private string m_strPtnDir;
        /// <summary>
        /// Database directory used by the open call and by the first-time build in Initial.
        /// </summary>
        private string m_strDBDir;
        #endregion

        /// <summary>
        /// IsLoaded and IsInitialed expose their flags with public setters, so callers can change
        /// them without any loading or initialization taking place.
        /// </summary>
        public bool IsLoaded
        {
            get { return m_bIsLoaded; }
            set { m_bIsLoaded = value; }
        }
        public bool IsInitialed
        {
            get { return m_bIsInitialed; }
            set { m_bIsInitialed = value; }
        }

        //=========================
        // Call back member
        private fnType_CB_TMIA_LOG_FUNC m_FUN_LOG_CB;
        /// <summary>
        /// Both callbacks are kept in fields before Initial hands them to fn_TMIA_InitLog, which
        /// keeps the delegates referenced for as long as the wrapper is.
        /// </summary>
        private fnType_CB_TMIA_LOG_CHECK m_FUN_LOG_CHECK_CB;

        //=========================
        public TMIAEngineWrapper(
            fnType_CB_TMIA_LOG_FUNC fn_log,
            fnType_CB_TMIA_LOG_CHECK fn_logCheck,
            string strPtnDir,
            string strDBDir)
        {
            // _CommonInit runs first so that every handle and delegate starts at zero or null
            // before the callbacks and directories are stored. No library is loaded yet.
            _CommonInit();

            SetCallBackFun(fn_log, fn_logCheck);
            m_strPtnDir = strPtnDir;
            m_strDBDir = strDBDir;
        }

        /// <summary>
        /// Returns the instance to its unloaded state: buffer size 4096, every handle IntPtr.Zero,
        /// both flags false, a fresh result buffer and all export delegates null. It drops handles
        /// without releasing them, so Uninitial has to run before anything that calls this on a
        /// live instance.
        /// </summary>
        private void _CommonInit()
        {
            m_DefaultBufferSize = 4 * 1024;
            m_hDLL = IntPtr.Zero;

            m_CnCDBOpenOptions = IntPtr.Zero;
            m_CnCDBImportOptions = IntPtr.Zero;
            m_CnCDBLookupOptions = IntPtr.Zero;
            m_CnCDBPtr = IntPtr.Zero;

            m_bIsLoaded = false;
            m_bIsInitialed = false;

            m_sbJSON = new StringBuilder((int)m_DefaultBufferSize);

            fn_CreateCnCDBOpenOptions = null;
            fn_DestroyCnCDBOpenOptions = null;
            fn_CreateCnCDBImportOptions = null;
            fn_SetCnCDBImportOptionsNumOfVerToKeep = null;
            fn_DestroyCnCDBImportOptions = null;
            fn_CreateCnCDBLookupOptions = null;
            fn_DestroyCnCDBLookupOptions = null;
            fn_InitialCnCDBPtn = null;
            fn_OpenCnCDB = null;
            fn_CloseCnCDB = null;
            fn_ImportCnCDB = null;
            fn_LookupCnCDB = null;
            fn_GetCnCDBPtnVersion = null;
            fn_GetEngineVersion = null;
            fn_TMIA_InitLog = null;
            fn_TMIA_EnableLog = null;
        }

        //=============================================================
        /// <summary>
        /// import tmia Spt file 
        /// </summary>
        public int ImportPattern()
        {
            // Imports from the pattern directory into the open database using the import options.
            // The native code is returned unchecked, and Initial must have run first.
            return fn_ImportCnCDB (m_CnCDBPtr, m_CnCDBImportOptions, m_strPtnDir);
        }

        /// <summary>
        /// Asks the library for its engine version. ver is filled only when the call returns 1;
        /// otherwise it keeps whatever the caller passed in. Only LoadDll is needed first, since no
        /// database handle is involved.
        /// </summary>
        public int GetEngineVer(ref TMIAVer ver)
        {
            UInt32 iMajor = 0, iMiner = 0, iBuild = 0;
            int iErr = fn_GetEngineVersion(ref iMajor, ref iMiner, ref iBuild);

            if (1 == iErr)
            {
                ver.Major = iMajor;
                ver.Miner = iMiner;
                ver.Build = iBuild;
            }

            return iErr;
        }

        /// <summary>
        /// Follows the same pattern as GetEngineVer, but reads the version from the open database,
        /// so Initial must have succeeded.
        /// </summary>
        public int GetPatternVer(ref TMIAVer ver)
        {
            UInt32 iMajor = 0, iMiner = 0, iBuild = 0;
            int iErr = fn_GetCnCDBPtnVersion(m_CnCDBPtr,
                                       ref iMajor,
                                       ref iMiner,
                                       ref iBuild);

            if (1 == iErr)
            {
                ver.Major = iMajor;
                ver.Miner = iMiner;
                ver.Build = iBuild;
            }

            return (iErr);
        }

        /// <summary>
        /// Replaces the logging callbacks. They take effect only on a later Initial with debug
        /// logging enabled, because that is the only place they are passed to the library.
        /// </summary>
        public void SetCallBackFun(
            fnType_CB_TMIA_LOG_FUNC f1, fnType_CB_TMIA_LOG_CHECK f2)
        {
            m_FUN_LOG_CB = f1;
            m_FUN_LOG_CHECK_CB = f2;
        }

        /// <summary>
        /// Builds the native state in a fixed order, throws on the first code other than 1, and
        /// otherwise returns true. With bEnableDebugLog, logging is enabled and then initialized
        /// with the stored callbacks. The open, import and lookup option handles are created next,
        /// because the open and build calls consume them. A throw leaves any handles already
        /// created set, and Uninitial can release them.
        /// </summary>
        public bool Initial(bool bEnableDebugLog)
        {
            int iErr = 0;
            StringBuilder strErr = new StringBuilder();

            if (bEnableDebugLog)
            {
                iErr = fn_TMIA_EnableLog(bEnableDebugLog);

                if (1 != iErr)
                {
                    strErr.AppendFormat(
                        "[TMIAWrapper] Exception: fn_TMIA_EnableLog() failed, Err: {0}",
                        iErr);
                    throw new System.Exception(strErr.ToString());
                }

                iErr = fn_TMIA_InitLog(true, m_FUN_LOG_CB, m_FUN_LOG_CHECK_CB);

                if (1 != iErr)
                {
                    strErr.AppendFormat(
                        "[TMIAWrapper] Exception: fnType_CB_TMIA_LOG_FUNC() failed, Err: {0}", iErr);

                    throw new System.Exception(strErr.ToString());
                }
            }

            // Create open options
            iErr = fn_CreateCnCDBOpenOptions(ref m_CnCDBOpenOptions);
            if (1 != iErr)
            {
                strErr.AppendFormat(
                    "[TMIAWrapper] Exception: fn_CreateCnCDBOpenOptions() failed, Err: {0}", iErr);

                throw new System.Exception(strErr.ToString());
            }

            // Create import options
            iErr = fn_CreateCnCDBImportOptions(ref m_CnCDBImportOptions);
            if (1 != iErr)
            {
                strErr.AppendFormat(
                   "[TMIAWrapper] Exception: fn_CreateCnCDBImportOptions() failed, Err: {0}", iErr);

                throw new System.Exception(strErr.ToString());
            }

            // Create lookup options
            iErr = fn_CreateCnCDBLookupOptions(ref m_CnCDBLookupOptions);
            if (1 != iErr)
            {
                strErr.AppendFormat(
                  "[TMIAWrapper] Exception: fn_CreateCnCDBLookupOptions() failed, Err: {0}", iErr);

                throw new System.Exception(strErr.ToString());
            }

            // Create (Open) DB
            iErr = fn_OpenCnCDB(ref m_CnCDBPtr, m_CnCDBOpenOptions, m_strDBDir);
            // A failed first open is not thrown; the database is built from the pattern directory
            // into the database directory and opened again. Only a failure of the build or of the
            // second open throws.
            if (1 != iErr)
            {
                // Init DB
                iErr = fn_InitialCnCDBPtn(m_CnCDBImportOptions, m_strPtnDir, m_strDBDir);
                if (1 != iErr)
                {
                    strErr.AppendFormat(
                    "[TMIAWrapper] Exception: fn_InitialCnCDBPtn() failed, Err: {0}", iErr);
                    throw new System.Exception(strErr.ToString());
                }

                // Open again
                iErr = fn_OpenCnCDB(ref m_CnCDBPtr, m_CnCDBOpenOptions, m_strDBDir);
                if (1 != iErr)
                {
                    strErr.AppendFormat(
                        "[TMIAWrapper] Exception: fn_OpenCnCDB() failed, Err: {0}", iErr);
                    throw new System.Exception(strErr.ToString());
                }
            }

            // Reached only after an open has returned 1, since every earlier failure has already
            // thrown.
            m_bIsInitialed = true;

            return true;
        }

        //=========================
        public int LoadDll(string strFileName)
        {
            // Binds the exports from the named library. Returns 0 on success, 1 for a null name, 2
            // if IsLoaded is already true, or the Win32 error code when LoadLibrary fails. Any
            // GetFunPtr call below throws if its export is missing, which ends LoadDll with the
            // library loaded and the earlier delegates bound.
            m_strDLLFileName = strFileName;
            if (null == m_strDLLFileName) return 1;
            if (m_bIsLoaded) return 2;
            m_hDLL = LoadLibrary(m_strDLLFileName);
            if (IntPtr.Zero == m_hDLL)
            {                                 
                return Marshal.GetLastWin32Error();
            }
            //------------------------------
            fn_CreateCnCDBOpenOptions = GetFunPtr<fnType_TMIA_createCnCDBOpenOptions>("TMIA_createCnCDBOpenOptions");
            //------------------------------
            fn_DestroyCnCDBOpenOptions = GetFunPtr<fnType_TMIA_destroyCnCDBOpenOptions>("TMIA_destroyCnCDBOpenOptions");
            //------------------------------
            fn_CreateCnCDBImportOptions = GetFunPtr<fnType_TMIA_createCnCDBImportOptions>("TMIA_createCnCDBImportOptions");
            //------------------------------
            fn_DestroyCnCDBImportOptions = GetFunPtr<fnType_TMIA_destroyCnCDBImportOptions>("TMIA_destroyCnCDBImportOptions");
            //------------------------------
            fn_CreateCnCDBLookupOptions = GetFunPtr<fnType_TMIA_createCnCDBLookupOptions>("TMIA_createCnCDBLookupOptions");
            //------------------------------
            fn_DestroyCnCDBLookupOptions = GetFunPtr<fnType_TMIA_destroyCnCDBLookupOptions>("TMIA_destroyCnCDBLookupOptions");
            //------------------------------
            fn_InitialCnCDBPtn = GetFunPtr<fnType_TMIA_initialCnCDBPtn>("TMIA_initialCnCDBPtn");
            //------------------------------
            fn_OpenCnCDB = GetFunPtr<fnType_TMIA_openCnCDB>("TMIA_openCnCDB");
            //------------------------------
            fn_CloseCnCDB = GetFunPtr<fnType_TMIA_closeCnCDB>("TMIA_closeCnCDB");
            //------------------------------
            fn_ImportCnCDB = GetFunPtr<fnType_TMIA_importCnCDB>("TMIA_importCnCDB");
            //------------------------------
            fn_LookupCnCDB = GetFunPtr<fnType_TMIA_lookupCnCDB>("TMIA_lookupCnCDB");
            //------------------------------
            fn_GetEngineVersion = GetFunPtr<fnType_TMIA_getEngineVersion>("TMIA_getEngineVersion");
            //------------------------------
            fn_GetCnCDBPtnVersion = GetFunPtr<fnType_TMIA_getCnCDBPtnVersion>("TMIA_getCnCDBPtnVersion");
            //------------------------------
            fn_TMIA_InitLog = GetFunPtr<fnType_TMIA_initLog>("TMIA_initLog");
            //---------------------
            fn_TMIA_EnableLog = GetFunPtr<fnType_TMIA_enableLog>("TMIA_enableLog");
            
            return 0;
        }

        //=========================
        // Destructor
        ~TMIAEngineWrapper()
        {
            // Finalization only frees the library through UnLoadDll. Releasing the database and
            // option handles is left to an explicit Uninitial call.
            this.UnLoadDll();
        }

        //=========================
        // Get Function pointer
        public T GetFunPtr<T>(string strFunName)
        {            
            // Requires LoadDll to have loaded the library, and a missing export throws
            // Win32Exception naming it. T must be a delegate type that matches the export's
            // signature, since GetDelegateForFunctionPointer builds the delegate from that type.
            if(m_hDLL==IntPtr.Zero) throw new System.Exception("Not initial");
            IntPtr fnPtr = TMIAEngineWrapper.GetProcAddress(m_hDLL, strFunName);
            if (fnPtr == IntPtr.Zero) throw new System.ComponentModel.Win32Exception("Function addresss is NULL (" + strFunName + ")");
            return (T)(object)Marshal.GetDelegateForFunctionPointer(fnPtr, typeof(T));
        }
        //=========================

        public int UnLoadDll()
        {
            // Returns 0 when nothing is loaded or the library was freed, otherwise the last Win32
            // error. After a successful free, _CommonInit resets the wrapper, so LoadDll can run
            // again.
            int iErr = 0;
            if (this.m_hDLL != IntPtr.Zero)
            {
                if (TMIAEngineWrapper.FreeLibrary(m_hDLL))
                    _CommonInit(); // the handles and fn_* delegates pointed into the freed library
                else
                    iErr = Marshal.GetLastWin32Error();
            }
            return iErr;
        }
    }
}
