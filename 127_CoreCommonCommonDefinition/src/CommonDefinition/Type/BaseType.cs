/*
 * Defines integer-valued enums that classify images, metadata fields, operations and risk levels.
 * Every member has an explicit number, so no value shifts when members are added or reordered.
 * MetaType is grouped in blocks of hundreds by area: file and process fields at 100, services and
 * handles at 200, users at 300, IP at 400, and so on up to 1500. A new member needs an unused
 * number inside its block.
 */
using System;

namespace CommonDefinition.Type
{
    /// <summary>
    /// Single-digit values cover the basic kinds, while the 100s and 200s hold further groups.
    /// UNKNOWN is 0, which is also what default(ImageType) yields.
    /// </summary>
    public enum ImageType
    {
        UNKNOWN = 0,

        FILE = 1,

        PROCESS = 2,

        MODULE = 3,

        NETWORK = 4,
		
		REGISTRY  = 5,

        MULTI_PROCESS = 100,

        BOOT = 101,

        MAIL = 200,

        BROWSER = 201,
    }

    /// <summary>
    /// Blocks by leading digits: 1 to 5 general, 100 to 119 file, process and signer, 200 to 217
    /// service and handles, 300s user, 400s IP, 500s domain, then single fields or small groups at
    /// each later hundred.
    /// </summary>
    public enum MetaType
    {
        META_UNKNOWN = 0,

        META_TYPE = 1,

        META_ACTIVITY = 2,

        META_FIRST_SIGHT = 3,

        META_MATCHING_TYPE = 4,

        META_MATCHING_VALUE = 5,

        META_RATING = 100,

        META_FILE_SHA1 = 101,

        META_FILE_MD5 = 102,

        META_USER = 103,

        META_PATH = 104,

        META_FILE_NAME = 105,

        META_FILE_CREATION = 106,

        META_SIGNER = 107,

        META_PROCESS_PID = 108,

        META_PROCESS_CMD = 109,

        META_FILE_MODIFICATION = 110,

        META_FILE_ACCESS = 111,

        META_FILE_SIZE = 112,

        META_SRC_PATH = 113,

        META_SRC_FILENAME = 114,

        META_DST_PATH = 115,

        META_DST_FILENAME = 116,

        META_FULLPATH = 117,

        META_FILE_SHA2 = 118,

        META_SIGNER_VALIDATION = 119,

        META_SERVICE_NAME = 200,

        META_SERVICE_DESCRIPTION = 201,

        META_SERVICE_DISPLAYNAME = 202,

        META_DIRECTORY_HANDLE = 203,

        META_FILE_HANDLE = 204,

        META_KEY_HANDLE = 205,

        META_WINDOWSTATION_HANDLE = 206,

        META_DESKTOP_HANDLE = 207,

        META_MUTANT_HANDLE = 208,

        META_SECTION_HANDLE = 209,

        META_EVENT_HANDLE = 210,

        META_ALPC_PORT_HANDLE = 211,

        META_JOB_HANDLE = 212,

        META_TIMER_HANDLE = 213,

        META_SYMBOLICLINK_HANDLE = 214,

        META_SESSION_HANDLE = 215,

        META_SEMAPHORE_HANDLE = 216,

        META_DLL = 217,

        META_USER_USER_NAME = 300,

        META_USER_OPERATION_INUSE = 301,

        META_USER_USER_SERVERNAME = 302,

        META_IP_PORT = 400,

        META_IP_STATE = 401,

        META_IP_IP = 402,

        META_IP_SRC = 403,

        META_IP_DST = 404,

        META_IP_SRC_PORT = 405,

        META_IP_DST_PORT = 406,

        META_DOMAIN_DOMAIN = 500,

        META_DOMAIN_IP = 501,

        META_SIGNATURE_SIGNATURE = 600,

        META_WININET_LAUNCH_CMD = 700,

        META_FILE_PROPAGATION_SRC_FILENAME = 800,

        /// <summary>
        /// Injection fields run without gaps from 900 to 912, the longest block; the next free
        /// value in it is 913.
        /// </summary>
        META_INJECT_TARGET_PROCESSNAME = 900,

        META_INJECT_TARGET_PID = 901,

        META_INJECT_TARGET_TID = 902,

        META_INJECT_START_ADDRESS = 903,

        META_INJECT_SIZE_OF_WRITE = 904,

        META_INJECT_HOOK_ID = 905,

        META_INJECT_OPERATION_STR = 906,

        META_INJECT_FILE_STR = 907,

        META_INJECT_PARAM_STR = 908,

        META_INJECT_DICT_STR = 909,

        META_INJECT_SHOW_COMMAND = 910,

        META_INJECT_ATTRIBUTES = 911,
		
		META_INJECT_PRIVILEGE_NAME = 912,

        META_URLMON_URL = 1000,

        META_URLMON_FILENAME = 1001,

        META_INTERNET_PROXY_NAME = 1100,

        META_INTERNET_HOST_NAME = 1101,

        META_INTERNET_URL = 1102,

        META_INTERNET_PORT = 1103,

        /// <summary>
        /// Registry fields occupy 1200 to 1205, so a new registry field would take 1206.
        /// </summary>
        META_REGISTRY_ROOT = 1200,

        META_REGISTRY_KEY_HANDLE = 1201,

        META_REGISTRY_VALUE = 1202,

        META_REGISTRY_DATA = 1203,

        META_REGISTRY_KEY = 1204,

        META_REGISTRY_ALL = 1205,

        META_MUTEX_MUTEX = 1300,

        META_SEMAPHORE_SEMAPHORE = 1400,

        META_SERVER_SUBJECT_NAME = 1500
    }

    /// <summary>
    /// Values run from 0 to 22 without gaps, then jump to 101 for OPERATION_FILE_ASSOCIATION.
    /// Casting any other int still yields an OperationType, and Enum.IsDefined separates defined
    /// values from the rest.
    /// </summary>
    public enum OperationType
    {
        OPERATION_UNKNOWN = 0,

        OPERATION_CREATION = 1,

        OPERATION_INJECT = 2,

        OPERATION_MODIFY = 3,

        OPERATION_DELETE = 4,

        OPERATION_COPY = 5,

        OPERATION_MOVE = 6,

        OPERATION_QUERY = 7,

        OPERATION_ACCESS = 8,

        OPERATION_IMPERSONATE = 9,

        OPERATION_CHANGEPASSWORD = 10,

        OPERATION_QUERYUSERINFO = 11,

        OPERATION_CHANGEGROUP = 12,

        OPERATION_INUSE = 13,

        OPERATION_SIGNATURE = 14,

        OPERATION_WININET = 15,

        OPERATION_FILE_PROPAGATION = 16,

        OPERATION_URLDOWNLODFILE = 17,

        OPERATION_INTERNET = 18,

        OPERATION_CONNECT = 19,

        OPERATION_EXTRACT = 20,

        OPERATION_LOAD = 21,
		
        OPERATION_CREATETHREAD = 22,
		
        OPERATION_FILE_ASSOCIATION = 101
    }

    /// <summary>
    /// Values rise from SAFE 1 through LOW and MEDIUM to HIGH 4, so a check like level &gt;=
    /// RiskLevel.MEDIUM selects only MEDIUM and HIGH. RESERVE is 0, which is also
    /// default(RiskLevel).
    /// </summary>
    public enum RiskLevel
    {
        RESERVE = 0,

        SAFE = 1,

        LOW = 2,

        MEDIUM = 3,

        HIGH = 4,
    }
}
