/*
 * Int32 constants for the engine's log levels and return codes, plus a three-part version holder.
 * The log levels drive the switches in the retriever's callbacks. The return codes use 1 for
 * success and values of zero or below for errors, grouped by base: common codes count down from 0,
 * database from -100, option from -200 and pattern from -300.
 */
using System;

namespace AlmeZo.CALLEDOR.LogProcessor.OfflineBatch
{
    /// <summary>
    /// Defines TMIA log level in int
    /// </summary>
    public class TMIALogLevel
    {
        /// <summary>
        /// A lower value means a more severe level. The retriever's callbacks switch on exactly
        /// these five values and ignore any others.
        /// </summary>
        public const Int32 TMIA_LOG_FATAL = 0;
        public const Int32 TMIA_LOG_ERROR = 1;
        public const Int32 TMIA_LOG_WARN = 2;
        public const Int32 TMIA_LOG_INFO = 3;
        public const Int32 TMIA_LOG_DEBUG = 4;
    }//TMIALogLevel

    public class TMIAErrorCode
    {
        /// <summary>
        /// Lookup and import results are compared against this value. Engine loading instead treats
        /// 0 as success.
        /// </summary>
        public const Int32 TMIA_SUCCESS = 1;                      /* No error, success. */
        public const Int32 TMIA_ERROR = 0;                      /* Some error, fail. */

        /* TMIA_ERR_COMM = 0, */
        public const Int32 TMIA_ERR_COMM_BASE = 0;
        /// <summary>
        /// Common codes run from -1 to -12. The common base is 0, the same value as TMIA_ERROR.
        /// </summary>
        public const Int32 TMIA_ERR_COMM_INVALID_PARAM = TMIA_ERR_COMM_BASE - 1;
        public const Int32 TMIA_ERR_COMM_FILE_OPEN_FAILED = TMIA_ERR_COMM_BASE - 2;
        public const Int32 TMIA_ERR_COMM_UNKNOWN_EXCEPTION = TMIA_ERR_COMM_BASE - 3;
        public const Int32 TMIA_ERR_COMM_FILE_IO_FAILED = TMIA_ERR_COMM_BASE - 4;
        public const Int32 TMIA_ERR_COMM_FILE_DIR_NOT_EXIST = TMIA_ERR_COMM_BASE - 5;
        public const Int32 TMIA_ERR_COMM_FILE_CREATE_FAILED = TMIA_ERR_COMM_BASE - 6;
        public const Int32 TMIA_ERR_COMM_NOT_SUPPORTED = TMIA_ERR_COMM_BASE - 7;
        public const Int32 TMIA_ERR_COMM_LOCK_FAIL = TMIA_ERR_COMM_BASE - 8;
        public const Int32 TMIA_ERR_COMM_UNLOCK_FAIL = TMIA_ERR_COMM_BASE - 9;

        public const Int32 TMIA_ERR_COMM_INVALID_ENGINE_VERSION = TMIA_ERR_COMM_BASE - 10;
        public const Int32 TMIA_ERR_COMM_BUFFER_TOO_SMALL = TMIA_ERR_COMM_BASE - 11;
        public const Int32 TMIA_ERR_COMM_INVALID_CONTENT = TMIA_ERR_COMM_BASE - 12;

        /* TMIA_ERR_DB = -100, */
        public const Int32 TMIA_ERR_DB_BASE = -100;
        /// <summary>
        /// Database codes run from -101 to -105. The retriever maps -101 to analysis failed and
        /// -105 to wrong format.
        /// </summary>
        public const Int32 TMIA_ERR_DB_REC_NOT_FOUND = TMIA_ERR_DB_BASE - 1;
        public const Int32 TMIA_ERR_DB_CORRUPTION = TMIA_ERR_DB_BASE - 2;
        public const Int32 TMIA_ERR_DB_IO_FAILED = TMIA_ERR_DB_BASE - 3;
        public const Int32 TMIA_ERR_DB_OTHER_ERROR = TMIA_ERR_DB_BASE - 4;
        public const Int32 TMIA_ERR_DB_INVALID_KEY_FORMAT = TMIA_ERR_DB_BASE - 5;

        /* TMIA_ERR_OPTION : (-200) */
        public const Int32 TMIA_ERR_OPTION_BASE = -200;
        /// <summary>
        /// -201, the only option code.
        /// </summary>
        public const Int32 TMIA_ERR_OPTION_INVALID_NUMOFVERTOKEEP = TMIA_ERR_OPTION_BASE - 1;

        /* TMIA_ERR_PTN : (-300) */
        public const Int32 TMIA_ERR_PTN_BASE = -300;
        public const Int32 TMIA_ERR_PTN_INVALID_VERSION = TMIA_ERR_PTN_BASE - 1;
        public const Int32 TMIA_ERR_PTN_CORRUPTION = TMIA_ERR_PTN_BASE - 2;
        public const Int32 TMIA_ERR_PTN_NO_VALID_PATTERN = TMIA_ERR_PTN_BASE - 3;
        /// <summary>
        /// -304. UpdatePatternIfNeed uses it to tell that the pattern is already current.
        /// </summary>
        public const Int32 TMIA_ERR_PTN_NO_NEED_UPDATE = TMIA_ERR_PTN_BASE - 4;

        /* Check if TMIA is success. */
        public static bool TMIA_IS_SUCCESS(Int32 iCode)
        {
            // Any code of 1 or higher counts as success.
            return (iCode >= TMIA_SUCCESS) ? true : false;
        }

        /* Check if TMIA is error. */
        public static bool TMIA_IS_ERROR(Int32 iCode)
        {
            // Any code of 0 or lower counts as an error, so every Int32 falls into exactly one of
            // these two checks.
            return (iCode <= TMIA_ERROR) ? true : false;
        }

    }//TMIAErrorCode

    /// <summary>
    /// TMIA Version wrapper on C#
    /// </summary>
    public class TMIAVer
    {
        private UInt32 ui32Major;
        private UInt32 ui32Miner;
        private UInt32 ui32BuildNo;

        /// <summary>
        /// All three parts start at zero.
        /// </summary>
        public TMIAVer()
        {
            ui32Major = 0;
            ui32Miner = 0;
            ui32BuildNo = 0;
        }

        public UInt32 Major
        {
            get
            {
                return ui32Major;
            }
            set
            {
                ui32Major = value;
            }
        }

        public UInt32 Miner
        {
            get
            {
                return ui32Miner;
            }
            set
            {
                ui32Miner = value;
            }
        }

        public UInt32 Build
        {
            get
            {
                return ui32BuildNo;
            }
            set
            {
                ui32BuildNo = value;
            }
        }
    }//TMIAVer
}
