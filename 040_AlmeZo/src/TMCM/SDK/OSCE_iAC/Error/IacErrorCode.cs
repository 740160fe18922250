namespace AlmeZo.TMCM.SDK.OSCE_iAC.Error
{
    /// <summary>
    /// Define iAC api result code.
    /// </summary>
    public enum IacErrorCode
    {
        /// <summary>
        /// Zero is the only success value; every failure is negative, so callers can test for a
        /// result below zero.
        /// </summary>
        SUCCESS = 0,

        //Common Error
        /// <summary>
        /// Current request not supported.
        /// </summary>
        GENERAL_UNSUPPORT_ACTION = -100,
        /// <summary>
        /// Process get unknow error.
        /// </summary>
        GENERAL_UNKNOWN_ERROR = -101,
        /// <summary>
        /// The argument input is not correct. 
        /// </summary>
        GENERAL_INCORRECT_PARAMETER = -103,
        /// <summary>
        /// In process occur internal error.
        /// </summary>
        GENERAL_INTERNAL_SYSTEM_ERROR = -104,
        /// <summary>
        /// File not found
        /// </summary>
        GENERAL_FILE_NOT_EXISTED_OR_WRONG_TYPE = -105,
        /// <summary>
        /// The file over max size
        /// </summary>
        GENERAL_FILE_OVER_SIZE = -106,

        //Content Format Error
        /// <summary>
        /// String format can't pass content format validation
        /// </summary>
        CONTENT_INVALID_REGEX_VALIDATION_FAIL = -200,
        /// <summary>
        /// Certificate format is invalid.
        /// </summary>
        CONTENT_INVALID_CERTIFICATE_CONTENT = -201,
        /// <summary>
        /// The data content of BlackListFile is invalid. 
        /// </summary>
        CONTENT_INVALID_HASH_CSV_INVALID = -202,
        /// <summary>
        /// Codes are grouped by hundreds: -1xx general, -2xx content format, -3xx SQL, -4xx
        /// warnings about the default rule.
        /// </summary>
        CONTENT_INVALID_HASH_CSV_NOT_FOUND_IN_ZIP = -203,
        /// <summary>
        /// Within each group the numbers are fixed, and -102 and -400 are unused, so a new code
        /// must not reuse an existing value.
        /// </summary>
        CONTENT_INVALID_HASH_MANUAL_INPUT_INVALID = -204,
        /// <summary>
        /// The data content of AgentInfo is invalid; Convert agent format fail
        /// </summary>
        CONTENT_INVALID_AGENT_FORMAT_CONVERT_FAIL = -205,
        /// <summary>
        /// Can not import the rule; Import operation failed
        /// </summary>
        CONTENT_INVALID_RULE_IMPORT_OPERATION_FAILED = -206,
        /// <summary>
        /// Can not import the rule; It can be encrypted file, decrypy fail
        /// </summary>
        CONTENT_INVALID_RULE_IMPORT_FILE_DECRYPY_FAIL = -207,
        /// <summary>
        /// Can not import the rule; There is not any hash file in import file
        /// </summary>
        CONTENT_INVALID_RULE_IMPORT_HASH_FILE_NOT_FOUND = -208,
        /// <summary>
        /// The data exist in posted agent content is not existed in TMCSS.
        /// </summary>
        CONTENT_INVALID_TMCSS_NOT_EXISTED = -209,
        /// <summary>
        /// Can not import the rule; Import file size over accepted size
        /// </summary>
        CONTENT_INVALID_RULE_IMPORT_OVER_MAX_SIZE = -210,
        /// <summary>
        /// Source selector items failed their content check (hash; file path). Values written from their callers.
        /// </summary>
        SOURCE_ITEM_VERIFY_FAIL = -211,
        SOURCE_ITEM_FILE_PATH_VERIFY_FAIL = -212,

        //SQL Error
        /// <summary>
        /// Unexpected SQL exception occurred
        /// </summary>
        SQL_EXCEPTION = -300,
        /// <summary>
        /// Required item not found in SQL database.
        /// </summary>
        SQL_ITEM_NOT_FOUND = -301,
        /// <summary>
        /// Unable to create a new rule because duplicate data exists.
        /// </summary>
        SQL_DUPLICATE_DATA = -302,
        /// <summary>
        /// Setting tables (for hashes and agents) in SQL database. Not done yet.
        /// </summary>
        SQL_SETTING_TABLE_NOT_READY = -303,
        /// <summary>
        /// Action not support
        /// </summary>
        SQL_ACTION_NOT_SUPPORT = -304,
        /// <summary>
        /// get unexpected data result in query step.
        /// </summary>
        SQL_DATA_CORRUPTION = -305,
        /// <summary>
        /// The query gave no rows; the rule asked for is not there (written from their callers).
        /// </summary>
        SQL_NO_RESULT = -306,
        RULE_NOT_FOUND_ERROR = -307,

        //warning error
        /*default ruls use-case*/
        /// <summary>
        /// Can not delete the default rule
        /// </summary>
        WARNING_DELETE_DEFAULT_RULE = -401,
        /// <summary>
        /// Can not update the default rule
        /// </summary>
        WARNING_UPDATE_DEFAULT_RULE = -402,
        /// <summary>
        /// Export operation warning; Include rule type is default rule.
        /// </summary>
        WARNING_EXPORT_DEFAULT_RULE = -403,
        /// <summary>
        /// Export found only allow-list (default) rules (written from its caller, RuleDao.Export).
        /// </summary>
        NOT_FOUND_EXPORT_ALLOWLIST = -404,
    }
}
