using log4net;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace AlmeZo.TMCM.Utilities
{
    /// <summary>
    /// 條列出RAc 全部會使用到的 Function predefine.
    /// </summary>
    public class TMUFEWrapper
    {
        /// <summary>
        /// TMUFE Normalize 輸出/入資料結構
        /// </summary>
        public struct TM_UF_NORMALIZED_URL_INFO2
        {
            //TMCM 規範最大傳輸/接收長度為 2048, 所以輸入的 <path> length 不能超過這個
            //http :// + 2048(max) = 2056 and < 2309
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2309)]
            public String szURL;
            /// <summary>
            /// Stored as a 32-bit unsigned value, matching the native field width.
            /// </summary>
            public uint ui32URLLen;                                       // (file_uint32)
            public TM_UF_URL_INFO URLInfo;
        }

        /// <summary>
        /// Field order and sizes define the native layout and must stay in step with tmuf.h.
        /// </summary>
        public struct TM_UF_URL_INFO
        {
            /// <summary>
            /// A ByValTStr buffer includes the terminator, so at most 255 host characters fit.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)TM_UF_MAX_HOST_LEN)]
            public String cszHost;                  // TMCM 規範最大傳輸長度為 256 ,  TMCM 只會取出前 256
            public uint uiHostLen;

            /// <summary>
            /// Five slots hold at most four port characters after the terminator.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)TM_UF_MAX_PORT_LEN)]
            public String cszPort;                  // TMCM 規範最大傳輸長度為 5 ,  TMCM 只會取出前 5

            public uint uiPortLen;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2309)]
            public String cszPath;                  // TMCM 規範最大傳輸長度為 2048 ,  TMCM 只會取出前 2048


            public uint uiPathLen;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2309)]
            public String cszQueryString;           // TMCM 規範最大傳輸長度為 2048 ,  TMCM 只會取出前 2048

            public uint uiQueryStringLen;
        };

        /// <summary>
        /// tmuf.h 的 TM_UF_URL_OPT_ID options.</summary>
        public enum TM_UF_URL_OPT_ID
        {
            /// <summary>
            /// Each option is a distinct bit so that several can be combined with OR.
            /// TM_UF_URL_OPT_DEFAULT sets no bits.
            /// </summary>
            TM_UF_URL_OPT_HOST_NO_TRIM_WWW = 1,
            //不移除手動移除訊息內的 "www" 前綴字。
            TM_UF_URL_OPT_PATH_NO_TO_LOWER = 2,
            //不更改訊息內目錄 (path) 的字母大小寫。
            TM_UF_URL_OPT_USERINFO_TRIM = 4,
            //移除 userinfo。
            TM_UF_URL_OPT_USERINFO_ERROR = 8,
            //如果訊息包含 userinfo，則會回應錯誤。
            TM_UF_URL_OPT_HOST_DO_VERIFY = 16,
            //移除訊息內主機部分不正確的設定。
            TM_UF_URL_OPT_HOST_PASS_PRIV_IP = 32,
            //容許 private IP。
            TM_UF_URL_OPT_HOST_DO_CHECK_TLD = 64,
            //檢查頂層網域 (TLD)。
            TM_UF_URL_OPT_PATH_UNESC_QUEST = 128,
            //重組訊息內的「目錄」(path) 與「查詢」(query) 部分。
            TM_UF_URL_OPT_HOST_NO_DOT_CHECK = 256,
            //如果偵測到 IP 位置編碼，則傳回「不正確」。
            TM_UF_URL_OPT_HOST_PUNY_ENCODE = 512,
            //將文字字串恢復為字元 (將 Puny_encoded 轉換為 Unicode)。
            TM_UF_URL_OPT_PATH_PERCENT_ENCODE = 1024,
            //0x400: 將字元編碼保留在訊息目錄 (path) 中。
            TM_UF_URL_OPT_PATH_KEEP_ORIGNIAL = 2048,
            //0x800: 在回傳值中使用原始目錄 (path) 與查詢 (query)，忽略其他標誌。只有在 REQDATA 值中設定 TM_UF_URL_OPT_PATH_KEEP_ORIGNIAL=1 時，才會設定這個值。
            TM_UF_URL_OPT_DEFAULT = 0
        };

        public enum TM_UF_URL_REQDATA_TYPE
        {
            /// <summary>
            /// Selects how pvReqData is read. DoNormalize always sends raw bytes with no leading
            /// structure.
            /// </summary>
            TM_UF_URL_DATA_RAWINFO = 0x00,
            TM_UF_URL_DATA_TSATPINFO = 0x01,
            TM_UF_URL_DATA_URLINFO = 0x02
        };

        public const uint TM_UF_MAX_PATH_LEN = 2048;

        public const uint TM_UF_MAX_HOST_LEN = 256;

        public const uint TM_UF_MAX_PORT_LEN = 5;

        public const uint TM_UF_MAX_FULL_URL_LEN = 2319;

        private static string LICENSE = "CHANGE_THIS";

        private static string VENDER = "CHANGE_THIS";


        [DllImport("tmufeng.dll")]
        public extern static int TM_UF_allocEnv();

        [DllImport("tmufeng.dll")]
        public extern static int TM_UF_initEngEx(string cszLicenseID, string cszVendorID, IntPtr pvReserved);

        [DllImport("tmufeng.dll")]
        public extern static int TM_UF_freeEnv();

        [DllImport("tmufeng.dll")]
        public extern static int TM_UF_uninitEngEx();

        /// <summary>
        /// Only this import declares Cdecl. The other imports use the platform default calling
        /// convention.
        /// </summary>
        [DllImport("tmufeng.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static int TM_UF_normalizeURL(
TMUFEWrapper.TM_UF_URL_REQDATA_TYPE eReqDataType,  // Type of content format inside the pvReqData.
byte[] pvReqData,                    // Checking on the information inside the structure.        
int uiReqDataLen,                    // Request data length. [either (sizeof(TM_UF_URL_INFO) + resource_string_length) or (resource_string_length)]
TMUFEWrapper.TM_UF_URL_OPT_ID eOptID,             // Option flags. 

// Result public string: structure .  
out TMUFEWrapper.TM_UF_NORMALIZED_URL_INFO2 pNormalizedURLData

);


        /// <summary>
        ///  AOS engine 啟用前要 Call init.<br></br>
        /// 1.TM_UF_InitEx<br></br>
        /// 2.TM_UF_allocEnv(<br></br>
        /// 
        /// 4. engine 下線要釋 memory. 依序call: 
        /// 6.TM_UF_freeEnv(); 
        /// 7.TM_UF_uninitEngEx();
        /// </summary>    
        public static void InitTMUFE()
        {
            try
            {
                // The native return codes from init and alloc are not checked. m_bInit becomes
                // true whenever neither call throws, for example when tmufeng.dll loads and both
                // entry points are found.
                TMUFEWrapper.TM_UF_initEngEx(LICENSE, VENDER, IntPtr.Zero);
                // The engine is initialised before the environment is allocated. UninitTMUFE
                // releases them in the reverse order.
                TMUFEWrapper.TM_UF_allocEnv();

                m_bInit = true;
                m_log.Debug("Init TMUFE Engine Successfully ");
            }
            catch (Exception ex)
            {
                m_log.FatalFormat(" Can not init TMUFE Engine. Error Message : {0}", ex.Message);
            }
        }

        /// <summary>
        ///  AOS engine 下線時要 call Uninit function. 依序call: <br></br>
        /// 6.TM_UF_freeEnv(); 
        /// 7.TM_UF_uninitEngEx();
        /// </summary>
        public static void UninitTMUFE()
        {
            try
            {
                // The environment is freed before the engine is uninitialised, which mirrors the
                // order used in InitTMUFE.
                TMUFEWrapper.TM_UF_freeEnv();
                TMUFEWrapper.TM_UF_uninitEngEx();

                // m_bInit is static and has no locking, so one flag is shared by every caller.
                // Once it is false, DoNormalize only logs and returns an empty string.
                m_bInit = false;
                m_log.Debug("Uninit TMUFE Engine Successfully ");
            }
            catch (Exception ex)
            {
                m_log.FatalFormat(" Can not Uninit TMUFE Engine. Error Message : {0}", ex.Message);
            }
        }

        /// <summary>
        /// Normalize Info String. All to Low case
        /// </summary>
        public static void DoNormalize(string strReqString, ref string strNormalizedStr)
        {
            // Cleared first, so the caller gets an empty string on every failure path and when the
            // engine is not initialised.
            strNormalizedStr = string.Empty;

            // Must be TMUFE Engine init first!!!
            if (m_bInit)
            {
                try
                {
                    TMUFEWrapper.TM_UF_NORMALIZED_URL_INFO2 nUrlNormalizedInfo = new TMUFEWrapper.TM_UF_NORMALIZED_URL_INFO2();

                    // The length passed is the UTF-8 byte count, not the character count. For
                    // example, "é" is one char but two bytes.
                    byte[] bArrayUTF8 = Encoding.UTF8.GetBytes(strReqString);

                    // The enum values are single bits, so OR combines them: 1 | 2 | 32 | 512 |
                    // 1024 = 1571.
                    int rtn = TMUFEWrapper.TM_UF_normalizeURL(
                                    TMUFEWrapper.TM_UF_URL_REQDATA_TYPE.TM_UF_URL_DATA_RAWINFO,
                                    bArrayUTF8,
                                    bArrayUTF8.Length,
                                    TMUFEWrapper.TM_UF_URL_OPT_ID.TM_UF_URL_OPT_HOST_NO_TRIM_WWW
                                    | TMUFEWrapper.TM_UF_URL_OPT_ID.TM_UF_URL_OPT_PATH_NO_TO_LOWER
                                    | TMUFEWrapper.TM_UF_URL_OPT_ID.TM_UF_URL_OPT_HOST_PASS_PRIV_IP
                                    | TMUFEWrapper.TM_UF_URL_OPT_ID.TM_UF_URL_OPT_HOST_PUNY_ENCODE
                                    | TMUFEWrapper.TM_UF_URL_OPT_ID.TM_UF_URL_OPT_PATH_PERCENT_ENCODE,//預設值
                        out nUrlNormalizedInfo);

                    // Only negative codes count as failure. Zero and positive codes are read as
                    // success.
                    if (rtn < 0)
                    {
                        m_log.DebugFormat("normalize failed : {0}, {1}", rtn, strReqString);
                    }
                    else
                    {
                        // szURL is filled from a fixed 2309-character buffer, so the result can
                        // hold at most 2308 characters before the terminator.
                        strNormalizedStr = nUrlNormalizedInfo.szURL.ToString();

                        m_log.DebugFormat("normalize successful. from {0} to  {1}", strReqString, strNormalizedStr);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged at Debug level and not rethrown, so a caller sees only
                    // the empty result.
                    m_log.DebugFormat("normalize fail. Error Message : {0}", ex.Message);
                }
            }
            else
            {
                m_log.DebugFormat(" TMUFE Engine does not initialize !! ");
            }
        }

        /// <summary>
        /// One logger is shared by all static members.
        /// </summary>
        private static readonly ILog m_log = LogManager.GetLogger(typeof(TMUFEWrapper));

        private static bool m_bInit = false;
    }
}
