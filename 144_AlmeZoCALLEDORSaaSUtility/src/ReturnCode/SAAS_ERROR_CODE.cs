namespace AlmeZo.CALLEDOR.SaaSUtility.ReturnCode
{
    /// <summary>
    /// Zero is success and every failure is negative; the values are grouped by range, so new codes
    /// should keep to a free range.
    /// </summary>
    public enum SAAS_ERROR_CODE 
    {
        SUCCESS = 0,
        INVLAID_PARAMTER = -1,
        NETWORK_ERROR = -2,
        DB_ERROR = -3,

        
        AC_KEY_NOT_SUPOORTED = -4,
        AC_KEY_ONLINE_UPDATE_FAIL = -5,
             
        ALTER_DB_SCHEMA_ERROR = -6,
        ALTER_DB_SETTING_ERROR = -7,

        
        PROCESSES_CRASH = -71,
        SERVICES_DEAD = -72,
        
        UNKNOWN_ERROR = -99,


        CANNNOT_FIND_INSTALLATION_FOLDER = -100,

        CANNNOT_FIND_REG_KEY = -101,

        // The names the SaaS tools (051, 076, 087, 088) use for the same codes.
        SAAS_SUCCESS = SUCCESS, SAAS_NO_ERROR = SUCCESS, OK = SUCCESS,
        SAAS_ERROR_ARGUMENTS_FAILDED = INVLAID_PARAMTER, ERROR_INVALID_INPUT_PARAMS = INVLAID_PARAMTER,
        ERROR_DB_OPERATE_FAIL = DB_ERROR,
        General = UNKNOWN_ERROR, SAAS_ERROR_UNKNOWN = UNKNOWN_ERROR, ERROR_GENERIC = UNKNOWN_ERROR,
        // The names 101 (QuariVo) gives; AC_IS_USED (only compared there, never set) has no value in any part: the next free one.
        NONE = SUCCESS, FAIL_UNKNOWN_ERROR = UNKNOWN_ERROR, INTERNAL_ERROR = UNKNOWN_ERROR,
        FAIL_TO_QUERY_CALLEDOR_DB = DB_ERROR, FAIL_TO_UPDATE_ACINFO = DB_ERROR, AC_IS_USED = -8,
    }
}
