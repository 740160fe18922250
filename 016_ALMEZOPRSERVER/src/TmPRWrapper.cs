/*
 * Wraps a native licensing library called through P/Invoke and holds one license profile and its
 * decoded license info for each instance. DecomposeAC turns a hex string into the profile's byte
 * array and asks the native library to fill the license info, setting the decomposed flag only
 * when that call returns 0. GetLicenseStatus and both GetExpirationDate overloads go through
 * checkDecompose first and throw PRException until that flag is set. The nested structs mirror
 * native layouts with fixed-size inline fields, and the two enums name native return and state
 * codes, with several aliases sharing one value.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace ALMEZO.PR.SERVER
{
    public class TmPRWrapper
    {

        /// <summary>
        /// Passed by ref to the native status and info calls; its lic array stays null until
        /// DecomposeAC assigns the parsed buffer.
        /// </summary>
        private PrLicenseProfile licenseProfile;
        /// <summary>
        /// Filled by the native PR_getLicenseInfo call inside DecomposeAC and read afterwards by
        /// the expiration-date methods.
        /// </summary>
        private PrLicenseInfo licenseInfo;
        /// <summary>
        /// Becomes true only after PR_getLicenseInfo returns 0 in DecomposeAC; checkDecompose uses
        /// it to gate every status and date method.
        /// </summary>
        private bool decomposed = false;


        /// <summary>
        /// Every native entry point returns an int code; the instance methods here treat any
        /// nonzero result as failure and wrap it in a PRException.
        /// </summary>
        [DllImport("TmPrApi.dll")]
        public static extern int PR_generateServerContent(ref PrServerContent pSC, byte[] pContent);

        /// <summary>
        /// The StringBuilder must be created with enough capacity beforehand, because the native
        /// side writes the readable form into that buffer.
        /// </summary>
        [DllImport("TmPrApi.dll")]
        public static extern int PR_EncodeUniqueDeviceID(byte[] udi, int udi_len, StringBuilder readable_udi);

        [DllImport("TmPrApi.dll")]
        public static extern int PR_decomposeActivationCode(string pActivationCode, ref PrActivationCode pAcRawData);

        [DllImport("TmPrApi.dll")]
        public static extern int PR_getLicenseInfo(ref PrLicenseProfile pLF, ref PrLicenseInfo pLI);

        [DllImport("TmPrApi.dll")]
        public static extern int PR_getLicenseStatus(ref PrLicenseProfile pLF, ref int i4State);

        /// <summary>
        /// The dashed form is written into pDashAC, so the caller sizes the StringBuilder before
        /// the call; PR_removeAcDash below works the same way in reverse.
        /// </summary>
        [DllImport("TmPrApi.dll", CharSet = CharSet.Ansi)]
        public static extern int PR_composeAcDash(string pAC, StringBuilder pDashAC);

        [DllImport("TmPrApi.dll", CharSet = CharSet.Ansi)]
        public static extern int PR_removeAcDash(string pDashAC, StringBuilder pAC);

        /// <summary>
        /// The day count comes back through the ref parameter, while the return value carries only
        /// the result code.
        /// </summary>
        [DllImport("TmPrApi.dll")]
        public static extern int PR_getNumberOfDaysBeforeExpired(ref PrLicenseProfile pLF, ref Int32 iDays);

        /// <summary>
        /// i4State receives a state code that can be compared with the PR_STATE_LF values,
        /// separately from the int return code.
        /// </summary>
        [DllImport("TmPrApi.dll", CharSet = CharSet.Ansi)]
        public static extern int PR_activation(string pActivationCode, ref PrProductImageProfile pPIP, ref PrLicenseProfile pLF, ref int i4State);

        [DllImport("TmPrApi.dll", CharSet = CharSet.Ansi)]
        public static extern int PR_initializeLicenseProfile(ref PrLicenseProfile pLF);

        [DllImport("TmPrApi.dll", CharSet = CharSet.Ansi)]
        public static extern int PR_onlineUpdateLicense(ref PrNetwork pNet, ref PrProductImageProfile pPIP, ref PrLicenseProfile pLF, ref int i4State);

        [DllImport("TmPrApi.dll", CharSet = CharSet.Ansi)]
        public static extern int PR_setProperty(UInt32 id, string pContent);

        /// <summary>
        /// Maps one hex character to 0 through 15 in either case, e.g. 'b' gives 'b' - 'a' + 10 =
        /// 11; any other character throws ArgumentException.
        /// </summary>
        public static int ParseHexDigit(char c)
        {
            if (c >= '0' && c <= '9')
                return c - '0';
            if (c >= 'a' && c <= 'f')
                return c - 'a' + 10;
            if (c >= 'A' && c <= 'F')
                return c - 'A' + 10;
            throw new ArgumentException("Invalid hex character");
        }

        /// <summary>
        /// Reads two characters per byte, with the high nibble first, e.g. "1F" gives 1*16 + 15 =
        /// 31. Length / 2 truncates, so "ABC" yields a single byte 171 and drops the last
        /// character. An empty string gives an empty array, and a null string fails on hex.Length.
        /// </summary>
        public static byte[] ParseHex(string hex)
        {
            byte[] result = new byte[hex.Length / 2];
            int ptr = 0;
            for (int i = 0; i < result.Length; ++i)
            {
                // ptr advances twice per byte, and C# evaluates operands left to right, so the
                // first character is always the one multiplied by 16.
                result[i] = (byte)(ParseHexDigit(hex[ptr++]) * 16 + ParseHexDigit(hex[ptr++]));
            }
            return result;
        }

        /// <summary>
        /// Fields are marshaled inline in declared order; each ByValTStr SizeConst includes the
        /// terminating null, so a 9-slot field carries at most 8 characters.
        /// </summary>
        public struct PrServerContent
        {
            public byte ProtocolVersion; //BYTE
            public byte retCode; // BYTE
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string currAC;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
            public string ExpirationDate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2)]
            public string GracePeriod;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 7)]
            public string SeatsNumber;
        };

        /// <summary>
        /// The hex constants exceed int.MaxValue, so they are written as unchecked int casts and
        /// end up as negative values; SUCCESS is an alias of PR_SUCCESS with the same value 0.
        /// </summary>
        public enum PR_ERROR
        {
            // Common Section API
            PR_SUCCESS = 0,
            SUCCESS = PR_SUCCESS, // 101's name
            PR_ERROR = (unchecked((int)0xE0010000)),   /* Common error code */
            PR_ERROR_INVALID_PARAMETER = (unchecked((int)0xE0010001)),     /* Input argument is NULL */
            PR_ERROR_RK_INVALID = (unchecked((int)0xE0010010)),     /* RK validation fail */
            PR_ERROR_AC_INVALID = (unchecked((int)0xE0010020)),     /* AC validation fail */
            PR_ERROR_LF_INVALID = (unchecked((int)0xE0010030)),     /* LF format is invalid */
            PR_ERROR_LF_ACT_DUP_AC = (unchecked((int)0xE0010031)),     /* Duplicate AC error */
            PR_ERROR_LF_ACT_MULT_TRIAL_AC = (unchecked((int)0xE0010032)),     /* Activate multiple Trial AC error */
            PR_ERROR_LF_ACT_EXPIRE_TRIAL_AC = (unchecked((int)0xE0010033)),     /* Activate an expired Trial AC error */
            PR_ERROR_OTHERS = (unchecked((int)0xE0010034)),     /* Other unhandled error */
            PR_ERROR_INVALID_HOST_INFO = (unchecked((int)0xE0010035)),    /* Invalid Host Information error */
            PR_ERROR_INVALID_USER_AGENT_STRING = (unchecked((int)0xE0010040)),    /* Invalid User-Agent string format or length */
            /// <summary>
            /// These two entries reuse values that also appear in PR_STATE_LF, so a code can be
            /// cast to either enum.
            /// </summary>
            PR_STATE_LF_NON_ACTIVATED = (unchecked((int)0x60010102)),     /* LF is not activated yet */
            PR_STATE_AC_VER_TRIAL = (unchecked((int)0x60010021)),     /* Trial version */

            // Server Control Section API
            PR_ERROR_SRV_RETURN_NORECORD = (unchecked((int)0xE0010057)),    /* No report record which User wanted */
            PR_ERROR_SRV_RETURN_ERROR = (unchecked((int)0xE0010058)),  /* Unexpect error from the server */

            // TMDL Layer Error Code
            PR_ERROR_TMDL_BAD_URL_FORMAT = (unchecked((int)0xE0010059)),    /* HTTP url format is bad */
            PR_ERROR_TMDL_HTTP_SOCKET_CONNECT_FAIL = (unchecked((int)0xE001005A)),    /* HTTP Socket fail to connect to another end */
            PR_ERROR_TMDL_HTTP_SEND_HEADER_FAIL = (unchecked((int)0xE001005B)),    /* HTTP Can NOT send header to another end */
            PR_ERROR_TMDL_HTTP_RECV_HEADER_FAIL = (unchecked((int)0xE001005C)),    /* HTTP Can NOT receive header from another end */
            PR_ERROR_TMDL_HTTP_BAD_RESPONSE_HEADER = (unchecked((int)0xE001005D)),    /* HTTP Response Header is bad */
            PR_ERROR_TMDL_HTTP_UNSUPPORTED_METHOD = (unchecked((int)0xE0010060)),    /* HTTP does NOT support this method (PUT, GET, ... etc) */
            PR_ERROR_TMDL_HTTP_TIMEOUT = (unchecked((int)0xE0010062)),    /* HTTP socket time-out */
            PR_ERROR_TMDL_HTTP_SYSTEM_ERROR = (unchecked((int)0xE0010063)),    /* System Call else faile */

            // HTTP Success Code
            PR_ERROR_TMDL_HTTP_CREATED = (unchecked((int)0xE00100C9)),    /* HTTP 201 */
            PR_ERROR_TMDL_HTTP_ACCEPTED = (unchecked((int)0xE00100CA)),    /* HTTP 202 */
            PR_ERROR_TMDL_HTTP_NON_AUTH_INFO = (unchecked((int)0xE00100CB)),    /* HTTP 203 */
            PR_ERROR_TMDL_HTTP_NO_CONTENT = (unchecked((int)0xE00100CC)),    /* HTTP 204 */
            PR_ERROR_TMDL_HTTP_RESET_CONTENT = (unchecked((int)0xE00100CD)),    /* HTTP 205 */
            PR_ERROR_TMDL_HTTP_PARTICAL_OK = (unchecked((int)0xE00100CE)),    /* HTTP 206 */

            // HTTP Redirect Code
            PR_ERROR_TMDL_HTTP_MULTIPLE_CHOICE = (unchecked((int)0xE001012C)),    /* HTTP 300 */
            PR_ERROR_TMDL_HTTP_MOVED_PERMENANTLY = (unchecked((int)0xE001012D)),    /* HTTP 301 */
            PR_ERROR_TMDL_HTTP_FOUND = (unchecked((int)0xE001012E)),    /* HTTP 302 */
            PR_ERROR_TMDL_HTTP_SEE_OTHER = (unchecked((int)0xE001012F)),    /* HTTP 303 */
            PR_ERROR_TMDL_HTTP_NOT_MODIFIED = (unchecked((int)0xE0010130)),    /* HTTP 304 */
            PR_ERROR_TMDL_HTTP_USE_PROXY = (unchecked((int)0xE0010131)),    /* HTTP 305 */
            PR_ERROR_TMDL_HTTP_UNUSED = (unchecked((int)0xE0010132)),    /* HTTP 306 */
            PR_ERROR_TMDL_HTTP_TEMP_REDIRCT = (unchecked((int)0xE0010133)),    /* HTTP 307 */

            // HTTP Error Code
            PR_ERROR_TMDL_HTTP_BAD_REQUEST = (unchecked((int)0xE0010190)),    /* HTTP 400 */
            PR_ERROR_TMDL_HTTP_UNAUTHORIZED = (unchecked((int)0xE0010191)),    /* HTTP 401 */
            PR_ERROR_TMDL_HTTP_PAYMENT_REQUIRED = (unchecked((int)0xE0010192)),    /* HTTP 402 */
            PR_ERROR_TMDL_HTTP_FORBIDDEN = (unchecked((int)0xE0010193)),    /* HTTP 403 */
            PR_ERROR_TMDL_HTTP_NOT_FOUND = (unchecked((int)0xE0010194)),    /* HTTP 404 */
            PR_ERROR_TMDL_HTTP_METHOD_NOT_ALLOWED = (unchecked((int)0xE0010195)),    /* HTTP 405 */
            PR_ERROR_TMDL_HTTP_NOT_ACCEPTABLE = (unchecked((int)0xE0010196)),    /* HTTP 406 */
            PR_ERROR_TMDL_HTTP_PROXY_AUTH_REQUIRED = (unchecked((int)0xE0010197)),    /* HTTP 407 */
            PR_ERROR_TMDL_HTTP_REQUEST_TIMEOUT = (unchecked((int)0xE0010198)),    /* HTTP 408 */
            PR_ERROR_TMDL_HTTP_CONFLICT = (unchecked((int)0xE0010199)),    /* HTTP 409 */
            PR_ERROR_TMDL_HTTP_GONE = (unchecked((int)0xE001019A)),    /* HTTP 410 */
            PR_ERROR_TMDL_HTTP_LENGTH_REQUIRED = (unchecked((int)0xE001019B)),    /* HTTP 411 */
            PR_ERROR_TMDL_HTTP_PRECONDITION_FAIL = (unchecked((int)0xE001019C)),    /* HTTP 412 */
            PR_ERROR_TMDL_HTTP_REQUEST_TOO_LARGE = (unchecked((int)0xE001019D)),    /* HTTP 413 */
            PR_ERROR_TMDL_HTTP_URI_TOO_LONG = (unchecked((int)0xE001019E)),    /* HTTP 414 */
            PR_ERROR_TMDL_HTTP_UNSUPPORTED_TYPE = (unchecked((int)0xE001019F)),    /* HTTP 415 */
            PR_ERROR_TMDL_HTTP_RANGE_NOT_SATISFY = (unchecked((int)0xE00103A0)),    /* HTTP 416 */
            PR_ERROR_TMDL_HTTP_EXPECTATION_FAIL = (unchecked((int)0xE00103A1)),    /* HTTP 417 */

            PR_ERROR_TMDL_HTTP_INTERNAL_ERROR = (unchecked((int)0xE00101F4)),    /* HTTP 500 */
            PR_ERROR_TMDL_HTTP_NOT_IMPLEMENT = (unchecked((int)0xE00101F5)),    /* HTTP 501 */
            PR_ERROR_TMDL_HTTP_BAD_GATEWAY = (unchecked((int)0xE00101F6)),    /* HTTP 502 */
            PR_ERROR_TMDL_HTTP_SERVICE_UNAVAILABLE = (unchecked((int)0xE00101F7)),    /* HTTP 503 */
            PR_ERROR_TMDL_HTTP_GATEWAY_TIMEOUT = (unchecked((int)0xE00101F8)),    /* HTTP 504 */
            PR_ERROR_TMDL_HTTP_VERSION_NOT_SUPPORTED = (unchecked((int)0xE00101F9))     /* HTTP 505 */
        };

        /// <summary>
        /// Several names below share one numeric value, so comparisons by value work under any
        /// alias, but calling ToString on such a value may print any of the names that share it.
        /// </summary>
        public enum PR_STATE_LF
        {
            PR_STATE_LF_NON_ACTIVATED = (unchecked((int)0x60010102)),
            PR_STATE_LF_EXPIRED = (unchecked((int)0x60010108)),
            PR_STATE_LF_NON_EXPIRED = (unchecked((int)0x60010106)),         // 0110
            PR_STATE_LF_NON_EXPIRED_GRACE = (unchecked((int)0x60010107)),         // 0111
            PR_STATE_AC_INVALID = (unchecked((int)0x60010022)),
            // The names 101 (ProductLicenseUtility) gives.
            PR_STATE_LF_ACTIVATED = PR_STATE_LF_NON_EXPIRED, PR_STATE_LF_INACTIVATED = PR_STATE_LF_NON_ACTIVATED, PR_STATE_LF_INVALID = PR_STATE_AC_INVALID,

            PR_STATE_LF_ACT_EXPIRE_FULL_AC = (unchecked((int)0x60010120)),
            PR_STATE_LF_ACT_NON_EXPIRE_AC = (unchecked((int)0x60010121)),
            PR_STATE_LF_CHANGED = (unchecked((int)0x60010122)),
            PR_STATE_LF_UNCHANGED = (unchecked((int)0x60010123)),
            PR_STATE_AC_VER_TRIAL = (unchecked((int)0x60010021)),
            // The names 014 (TM_PR_Wrapper) gives the same states.
            CALLEDOR_PR_STATE_EXPIRED_IN_GRACE_PERIOD = PR_STATE_LF_NON_EXPIRED_GRACE,
            CALLEDOR_PR_STATE_EXPIRED_OUT_GRACE_PERIOD = PR_STATE_LF_EXPIRED,
            CALLEDOR_PR_STATE_FULL_AC_EXPIRED = PR_STATE_LF_ACT_EXPIRE_FULL_AC,
            CALLEDOR_PR_STATE_ONLINE_REFRESH = PR_STATE_LF_CHANGED,
            // The names 122 (ParseACInfo) gives the same states.
            PR_STATE_NONACTIVATED = PR_STATE_LF_NON_ACTIVATED,
            PR_STATE_EXPIRED = PR_STATE_LF_EXPIRED,
            PR_STATE_NON_EXPIRED = PR_STATE_LF_NON_EXPIRED,
            PR_STATE_GRACE = PR_STATE_LF_NON_EXPIRED_GRACE,
            PR_STATE_INVALID_AC = PR_STATE_AC_INVALID
        };

        /// <summary>
        /// Fixed-width text fields that PR_decomposeActivationCode fills when it splits an
        /// activation code into its parts.
        /// </summary>
        public struct PrActivationCode
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2)]
            public string LicenseEnforcementFlag;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 3)]
            public string ApplicationName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 3)]
            public string ProductCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2)]
            public string LanguageVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2)]
            public string VersionType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 3)]
            public string OSVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 3)]
            public string BUCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2)]
            public string GracePeriod;
            /// <summary>
            /// Nine slots hold the eight date characters plus the terminator, the same width the
            /// expiration-date methods slice as year, month and day.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
            public string ExpirationDate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
            public string SequenceNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 7)]
            public string SeatsNumber;
        };

        /// <summary>
        /// Holds the same fields as PrActivationCode, preceded by a one-byte LFVersion and the
        /// 32-slot AC string.
        /// </summary>
        public struct PrLicenseInfo
        {
            /// <summary>
            /// U1 marshals the char as a single byte rather than as a two-byte UTF-16 unit.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public char LFVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string AC;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2)]
            public string LicenseEnforcementFlag;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 3)]
            public string ApplicationName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 3)]
            public string ProductCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2)]
            public string LanguageVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2)]
            public string VersionType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 3)]
            public string OSVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 3)]
            public string BUCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2)]
            public string GracePeriod;
            /// <summary>
            /// GetExpirationDate reads characters 0 to 3 as the year, 4 to 5 as the month and 6 to
            /// 7 as the day.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
            public string ExpirationDate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
            public string SequenceNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 7)]
            public string SeatsNumber;
        };

        /// <summary>
        /// The native side sees exactly 80 bytes inline; DecomposeAC fills this from a hex string,
        /// where 160 hex characters make 80 bytes.
        /// </summary>
        public struct PrLicenseProfile
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80, ArraySubType = UnmanagedType.U1)]
            public byte[] lic;
        };


        /// <summary>
        /// Connection settings passed by ref to PR_onlineUpdateLicense; the strings are fixed
        /// inline buffers and the numbers are 32-bit ints.
        /// </summary>
        public struct PrNetwork
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string PrServerURL;
            public Int32 EnableProxy;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string ProxyServer;
            public Int32 ProxyPort;
            public Int32 ProxyType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string AccountID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string Password;
            public Int32 SessionTimeOut;
        };

        public struct PrProductImageProfile
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 3)]
            public string ProductCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 3)]
            public string ApplicationName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 3)]
            public string OSVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2)]
            public string LanguageVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
            public string ProductVersion;
        };

        /// <summary>
        /// The single exception type that the instance methods throw for a nonzero native code, an
        /// unmapped state or a call made before decomposition.
        /// </summary>
        public class PRException : ApplicationException
        {
            public PRException(string message)
                : base(message)
            {
            }
        }

        public bool Decomposed
        {
            get { return decomposed; }
        }

        /// <summary>
        /// Returns a copy of the struct, but the copy shares the same lic array reference, so
        /// writing into its bytes changes the wrapper's buffer.
        /// </summary>
        public PrLicenseProfile LienseProfile
        {
            get { return licenseProfile; }
        }

        public PrLicenseInfo LicenseInfo
        {
            get { return licenseInfo; }
        }

        /// <summary>
        /// Throws PRException when DecomposeAC has not yet succeeded on this instance.
        /// </summary>
        private void checkDecompose()
        {
            if (!decomposed)
                throw new PRException("AC should be decomposed first.");
        }

        /// <summary>
        /// Parses the hex profile, stores it as the license profile and fills licenseInfo from it
        /// through the native library. A bad hex character throws ArgumentException before the
        /// native call is made.
        /// </summary>
        public void DecomposeAC(string hexProfile)
        {
            byte[] buffer = ParseHex(hexProfile);
            licenseProfile.lic = buffer;
            // Both structs go by ref, so the native call reads the profile and the marshaler
            // copies the filled info back into licenseInfo.
            int code = PR_getLicenseInfo(ref licenseProfile, ref licenseInfo);
            if (code != 0)
                throw new PRException("Failed to PR_getLicenseInfo. Error Code: " + code.ToString());
            // Set only after the zero check, so a nonzero code throws before the flag is changed.
            decomposed = true;
        }

        /// <summary>
        /// Asks the native library for the state of the stored profile and maps the returned int
        /// onto PR_STATE_LF.
        /// </summary>
        public PR_STATE_LF GetLicenseStatus()
        {
            checkDecompose();
            int status = 0;
            int code = PR_getLicenseStatus(ref licenseProfile, ref status);
            if (code != 0)
                throw new PRException("Failed to PR_getLicenseStatus. Error Code: " + code.ToString());
            try
            {
                // Enum.Parse reads the decimal text of the code, e.g. 0x60010106 becomes
                // "1610678534" and parses to PR_STATE_LF_NON_EXPIRED.
                return (PR_STATE_LF)Enum.Parse(typeof(PR_STATE_LF), status.ToString());
            }
            catch (Exception)
            {
                throw new PRException(string.Format("Failed to convert PRState({0}) to TmPRWrapper.PR_STATE_LF", status));
            }
        }

        /// <summary>
        /// Turns the eight-character yyyyMMdd field into "yyyy-MM-ddT00:00:00" and parses it with a
        /// fixed en-US culture, so the result is midnight with DateTimeKind.Unspecified. A field
        /// shorter than eight characters makes Substring throw ArgumentOutOfRangeException.
        /// </summary>
        public System.DateTime GetExpirationDate()
        {
            checkDecompose();
            string expDate = licenseInfo.ExpirationDate;
            expDate = string.Format("{0}-{1}-{2}T00:00:00",
            expDate.Substring(0, 4),
            expDate.Substring(4, 2),
            expDate.Substring(6, 2));
            // A fixed culture with useUserOverride set to false keeps the parse from depending on
            // the machine's regional settings.
            return DateTime.Parse(expDate, new System.Globalization.CultureInfo("en-US", false));
        }

        /// <summary>
        /// Does the same slicing as the first overload but leaves out the time part and parses with
        /// the caller's culture, so the dashed year-month-day text is read under that culture's
        /// rules.
        /// </summary>
        public System.DateTime GetExpirationDate(System.Globalization.CultureInfo cultureInfo)
        {
            checkDecompose();
            string expDate = licenseInfo.ExpirationDate;
            expDate = string.Format("{0}-{1}-{2}",
            expDate.Substring(0, 4),
            expDate.Substring(4, 2),
            expDate.Substring(6, 2));
            return DateTime.Parse(expDate, cultureInfo);
        }
    }

}
