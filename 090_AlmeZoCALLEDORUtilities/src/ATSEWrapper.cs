/*
 * Wraps a native file-scanning library through P/Invoke and exposes four static calls that all
 * pass around one integer session handle. Callers get the handle from InitVS, configure it with
 * SetAFIConfig, scan files with ScanFile and release it with UninitATSE. Each wrapper stores the
 * native return code in a per-thread field, logs it and returns it, with any negative code treated
 * as an error. Configuration switches on one advanced-file-info block, adds a file extension,
 * turns archive extraction off and registers a managed callback delegate.
 */
using System;
using System.Runtime.InteropServices;
using log4net;

namespace AlmeZo.CALLEDOR.Utilities
{
    public class ATSEWrapper
    {
        /// <summary>
        /// One logger is shared by every wrapper for its enter, leave and error messages.
        /// </summary>
        private static readonly ILog m_log = LogManager.GetLogger(typeof(ATSEWrapper));

        #region API

        /// <summary>
        /// The native call writes the new session handle through newSession; InitVS passes zero and
        /// an empty string for the other arguments.
        /// </summary>
        [DllImport("atse32.dll")]
        public static extern int VSInit(int callerID, string logID, int oldCfgSession, ref int newSession);

        [DllImport("atse32.dll")]
        public static extern int VSQuit(int vsc);

        /// <summary>
        /// The delegate is marshaled as a function pointer, which stays valid only while the
        /// managed delegate is reachable, so the caller must keep its own reference for as long as
        /// native code may call it.
        /// </summary>
        [DllImport("atse32.dll")]
        public static extern int VSSetAdvFileInfoCallBackFunc(int vcs, [MarshalAs(UnmanagedType.FunctionPtr)] VS_ADV_FILE_INFO_CALLBACK_FUNC pfn);

        [DllImport("atse32.dll")]
        public static extern int VSAddProcessExtName(int vcs, string strFileExt);

        [DllImport("atse32.dll")]
        public static extern int VSSetExtractArchiveFlag(int vsc, int enabled);

        /// <summary>
        /// The previous setting comes back through oldValue.
        /// </summary>
        [DllImport("atse32.dll")]
        public static extern int VSSetConfig(int vsc, uint CfgID, uint newValue, out int oldValue);

        [DllImport("atse32.dll")]
        public static extern int VSVirusScanFile(int vsc, string file, IntPtr para);

        /// <summary>
        /// Members count up from 1, so AFI_CDMD_V1_ID is 22 and VSCFG_AFI_MAX_ID is 28.
        /// </summary>
        public enum AFI_BLOCK_ID
        {
            AFI_BASIC_ID = 1,
            AFI_PE_SECTION_ID,
            AFI_PE_SEC_ENTROPY_ID,
            AFI_PE_PACK_ID,
            AFI_PE_TRAP_ID,
            AFI_PTN_ID,
            AFI_LAYER_BGN_ID,
            AFI_LAYER_END_ID,
            AFI_SHA1_ID,
            AFI_PASSWORD_ID,
            AFI_PE_EXPORT_INFO_ID,
            AFI_PE_INFO_ID,
            AFI_XML_INFO_ID,
            AFI_RULEMATCHED_ID,
            AFI_VIRUSFOUND_ID,
            AFI_HTMLURL_ID,
            AFI_BGNEXTRACT_ID,
            AFI_PREEXTRACT_ID,
            AFI_POSTEXTRACT_ID,
            AFI_ENDEXTRACT_ID,
            AFI_PE_EXTRA_INFO_ID,
            AFI_CDMD_V1_ID,
            AFI_MACRO_INFO_ID,
            AFI_SOURCE_QUERY_ID,
            AFI_PW_PROTECT_ID,
            AFI_IFRAME_ID,
            AFI_FILEDECLARATION_ID,
            VSCFG_AFI_MAX_ID,
            /// <summary>
            /// This aliases the maximum, so both names equal 28.
            /// </summary>
            VSCFG_AFI_DUMMY_ID = VSCFG_AFI_MAX_ID
        };

        /// <summary>
        /// Values sit above 1 &lt;&lt; 24 (0x1000000): the password flag is 0x1000001 and the
        /// following members count up to 0x100000C for VSCFG_AFI_PE_EXTRA_INFO_FLAG.
        /// </summary>
        public enum AFI_EVENT_SWITCH
        {
            VSCFG_AFI_PASSWORD_FLAG = (0x1 << 24) + 1,
            VSCFG_AFI_PE_INFO_FLAG,
            VSCFG_AFI_PE_EXPORT_INFO_FLAG,
            VSCFG_AFI_XML_INFO_FLAG,
            VSCFG_AFI_RULEMATCHED_FLAG,
            VSCFG_AFI_VIRUSFOUND_FLAG,
            VSCFG_AFI_HTMLURL_FLAG,
            VSCFG_AFI_RESERVED0_FLAG,
            VSCFG_AFI_RESERVED1_FLAG,
            VSCFG_AFI_RESERVED2_FLAG,
            VSCFG_AFI_RESERVED3_FLAG,
            VSCFG_AFI_PE_EXTRA_INFO_FLAG,

            /// <summary>
            /// These control IDs count down from 0x100FFFF to 0x100FFFB; SetAFIConfig passes
            /// VSCFG_AFI_EVENT_ENABLE (0x100FFFD) as a config ID.
            /// </summary>
            VSCFG_AFI_EVENT_TURN_ON = (0x1 << 24) + 0xFFFF,
            VSCFG_AFI_EVENT_TURN_OFF = (0x1 << 24) + 0xFFFE,
            VSCFG_AFI_EVENT_ENABLE = (0x1 << 24) + 0xFFFD,
            VSCFG_AFI_EVENT_DISABLE = (0x1 << 24) + 0xFFFC,
            VSCFG_AFI_HEADER_INFO = (0x1 << 24) + 0xFFFB,
        };
        
        /// <summary>
        /// VSAFI_CDMD_V1 embeds this as its first field, so a block pointer can also be read as
        /// this header.
        /// </summary>
        public struct VSAFIH
        {
            public uint uiID;
            public uint uiVersion;
            public uint uiStatus;
            public uint uiSize;
            public IntPtr pNext;
        }

        /// <summary>
        /// Native code hands over raw pointers, and reading pVSAFIH as VSAFIH or VSAFI_CDMD_V1 is
        /// left to the callback.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int VS_ADV_FILE_INFO_CALLBACK_FUNC(int a, IntPtr pVSAFIH, IntPtr pPara);

        
        /// <summary>
        /// Sequential layout keeps the order header, filter, digest; sha1 is marshaled inline as
        /// exactly 20 bytes, the length of a SHA-1 digest.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct VSAFI_CDMD_V1
        {
            public VSAFIH header;
            public uint uiFilter;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] sha1;
        }

        #endregion
        
        //////////////////////////////////////////////////////////
        // Wrapper method.
        //////////////////////////////////////////////////////////
        private const int VS_RC_NO_ERROR = 0;
        /// <summary>
        /// Native error codes count down from -99; the wrappers below test only the sign of a
        /// result, not specific codes.
        /// </summary>
        private const int PARA_ERR = -99;
        private const int NO_MEM_ERR = -98;
        private const int WRITE_ERR = -97;
        private const int READ_ERR = -96;
        private const int OPEN_W_ERR = -95;
        private const int OPEN_R_ERR = -94;
        private const int DISABLE_ERR = -93;
        private const int PSW_ZIP_ERR = -92;
        private const int NO_SUPP_ERR = -91;
        private const int BAD_VSC_ERR = -90;
        private const int SKIP_ERR = -89;
        private const int BREAK_ERR = -88;
        private const int ACCESS_ERR = -87;
        private const int BAD_HANDLE_ERR = -86;
        private const int BUFFER_TOO_SHORT_ERR = -85;

        private const int BACKUP_NAME_FULL_ERR = -84;
        private const int NEWPTN_STRUC_NOT_FOUND = -83;
        private const int BAD_ZIP_ERR = -82;
        private const int NOT_SUPPORTED_ERR = -81;
        private const int PLATFORM_ERR = -80;
        private const int FILE_EXIST_ERR = -79;
        private const int MAXDECOM_ERR = -78;
        private const int DISK_FULL_ERR = -77;
        private const int EXTRACT_TOO_BIG_ERR = -76;
        private const int NEED_SCAN_COM = -75;
        private const int PSW_OFFICE_ERR = -74;
        private const int BAD_FILE_ERR = -73;
        private const int SEEK_ERR = -72;
        private const int ZIP_RATIO_ERR = -71;
        private const int ZIP_CRC_EQU_SKIP_ERR = -70;
        private const int ZIP_FILE_COUNT_ERR = -69;
        private const int DTYPE_NEED_MORE_DATA_ERR = -68;
        private const int PTN_UPDATE_ERR = -67;
        private const int ICRC_QUERY_ERR = -66;
        private const int ZIP_64_UNSUPPORTED_ERR = -65;

        private const int UNKNOWN_LITE_OPCODE = -9999;

        /// <summary>
        /// Holds one value per thread, so later calls on the same thread overwrite earlier
        /// results; rely on the returned value, not this field.
        /// </summary>
        [ThreadStatic]
        private static int m_Result = VS_RC_NO_ERROR;

        //////////////////////////////////////////////////////////
        // Wrapper interface.
        //////////////////////////////////////////////////////////
        public static int InitVS(ref int iVSC)
        {
            m_log.DebugFormat("ATSEWrapper enter InitVS");
            // The caller's iVSC is overwritten through ref with the handle that all later wrappers
            // need.
            m_Result = VSInit(0, string.Empty, 0, ref iVSC);

            m_log.DebugFormat("ATSEWrapper leave InitVS retcode={0}", m_Result);
            return m_Result;
        }

        public static int SetAFIConfig(int iVSC, VS_ADV_FILE_INFO_CALLBACK_FUNC AFICallBackFunc)
        {
            m_log.DebugFormat("ATSEWrapper enter SetAFIConfig");

            int oldValue = 0;
            // The steps run in order and each returns at the first negative result, so later
            // settings stay unapplied. The config ID is the enable switch and the value is block
            // ID 22, and the previous value is discarded.
            m_Result = VSSetConfig(iVSC, (uint)AFI_EVENT_SWITCH.VSCFG_AFI_EVENT_ENABLE,
                                     (uint)AFI_BLOCK_ID.AFI_CDMD_V1_ID,
                                     out oldValue);

            if (m_Result < 0)
            {
                m_log.ErrorFormat("Set config error, error code={0}", m_Result);
                return m_Result;
            }

            // Set NVS supported extra file extension name
            m_Result = VSAddProcessExtName(iVSC, "tmp");

            if (m_Result < 0)
            {
                m_log.ErrorFormat("Set add extension name error, error code={0}", m_Result);
                return m_Result;
            }

            // Passing 0 as enabled turns archive extraction off for this handle.
            m_Result = VSSetExtractArchiveFlag(iVSC, 0);

            if (m_Result < 0)
            {
                m_log.ErrorFormat("Set extract archive flag error, error code={0}", m_Result);
                return m_Result;
            }
                       

            // Setting the callback function
            m_Result = VSSetAdvFileInfoCallBackFunc(iVSC, AFICallBackFunc);

            if (m_Result < 0)
            {
                m_log.ErrorFormat("Set AFI callback error, error code={0}", m_Result);
            }

            m_log.DebugFormat("ATSEWrapper leave SetAFIConfig retcode={0}", m_Result);
            return m_Result;
        }

        public static int ScanFile(int iVSC, string strFilePath)
        {
            m_log.DebugFormat("ATSEWrapper enter ScanFile");

            // No extra parameter block is supplied, so IntPtr.Zero goes to the native para
            // argument.
            m_Result = VSVirusScanFile(iVSC, strFilePath, IntPtr.Zero);

            if (m_Result < 0)
            {
                m_log.ErrorFormat("Scan file error, error code={0}", m_Result);
            }

            m_log.DebugFormat("ATSEWrapper leave ScanFile retcode={0}", m_Result);
            return m_Result;
        }

        public static int UninitATSE(int iVSC)
        {
            m_log.DebugFormat("ATSEWrapper enter UninitATSE");

            // The handle is released here, and a failing code is only logged at debug level, not
            // as an error.
            m_Result = VSQuit(iVSC);

            m_log.DebugFormat("ATSEWrapper leave UninitATSE retcode={0}", m_Result);
            return m_Result;
        }
    }    
}
