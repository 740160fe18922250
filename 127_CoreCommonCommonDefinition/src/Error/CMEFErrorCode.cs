using System;

namespace Core.Common.CommonDefinition.Error
{
    /// <summary>
    /// Service error codes returned to the front end; values are negative in bands of hundreds or
    /// thousands per area, so keep new codes inside their band.
    /// </summary>
    public enum CMEFErrorCode
    {
        CMEF_S_SUCCESS = 0, // represents act as success to front-end

        // general error
        CMEF_E_GENERAL_FAILED = -100001,
        CMEF_E_GENERAL_INCORRECT_PARAMETERS = -100002,
        CMEF_E_GENERAL_INCORRECT_PARAMETER_FORMAT = -100003,
        CMEF_E_GENERAL_UNSUPPORT_ACTION = -100004,
        CMEF_E_GENERAL_NULL_REFERENCE = -100005,
        CMEF_E_GENERAL_INVALID_CAST = -100006,
        CMEF_E_GENERAL_SSO_FAILED = -100007,
        CMEF_E_GENERAL_KEY_NOT_FOUND = -100008,
        CMEF_E_GENERAL_AUDITING_FAILED = -100009,
        CMEF_E_GENERAL_CONFIG_FILE_LOAD_FAILED = -100010,
        CMEF_E_GENERAL_CNC_CALLBACK_FAILED = -100011,
        
        // sql error (agent general error)
        CMEF_E_SQL_COMMAND_FAILED = -100100,
        CMEF_E_SQL_NO_RESULT = -100101,
        CMEF_E_SQL_CONN_BROKEN = -100102,
        CMEF_E_SQL_BULKINSERT_FAILED = -100103,
        CMEF_E_SQL_DB_IS_BUSY = -100104,

        // web related
        CMEF_E_WEB_GENERAL_FAILED = -100200,
        CMEF_E_WEB_NO_SERVER_RESOPNSE = -100201,
        CMEF_E_WEB_CONN_FAILED = -100202,

        // criteria related
        CMEF_E_CRITERIA_LIMIT_EXCEED = -102000,
        CMEF_E_CRITERIA_DUPLICATE = -102001,
        CMEF_E_CRITERIA_EMPTY_CONTENT = -102002,

        // agent pool related
        CMEF_E_NO_SERVER_REGISTED = -103000,
        CMEF_E_NO_AGENT_REGISTED = -103001,
        CMEF_E_NO_ACCESSIBLE_SERVER = -103002,
        CMEF_E_NO_ACCESSIBLE_AGENT = -103003,
        CMEF_E_NO_ENABLE_AGENT = -103004,
        CMEF_E_NO_ACCESSIBLE_AND_ENABLE_AGENT = -103005,

        // Job related
        CMEF_E_JOB_NO_TASK_IN_DB = -104000,
        CMEF_E_JOB_SKIP_4_TIME_PERIOD_BEFORE = -104001,
        CMEF_E_JOB_CM_ADD_JOB_FAILED = -104002,
        CMEF_E_JOB_CM_DEL_JOB_FAILED = -104003,
        CMEF_E_JOB_UNSUPPORTED_SCAN_TYPE = -104004,
        CMEF_E_JOB_SERVER_LIST_EMPTY = -104005,
        CMEF_E_JOB_AGENT_LIST_EMPTY = -104006,

        // Termination
        CMEF_E_PROCESS_TERMINATION_CMD_TRACKING_UPDATE_FAILED = -105000,
        
        // Attribute Reflection
        CMEF_E_DECORATOR_PROPERTY_NOT_FOUND = -106000,
        CMEF_E_DECORATOR_INCORRECT_PROPERTY = -106001,
    }
}
