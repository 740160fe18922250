/*
 * Stored procedure names plus their parameter and column names for the widget queries; WidgetDao
 * prefixes each parameter name with "@" when it builds the argument dictionary.
 */
namespace AlmeZo.TMCM.SDK.OSCE_iAC.Widgets.Constants
{
    public class WidgetTableColumnsCollections
    {
        public const string SQL_SP_GET_BLOCKED_APPLICATIONS = "OSCE_iAC.sp_GetBlockedApplication";
        public const string SQL_SP_GET_VIOLATED_RULES = "OSCE_iAC.sp_GetViolatedRules";
        public const string RFKEY = "RFKEY";
        public const string USER_GUID = "UserGuid";
        public const string SERVER_ID = "ServerID";
        public const string START_TIME = "StartTime";
        public const string END_TIME = "EndTime";
        public const string TOP = "Top";
        public const string NAME_TYPE = "NameType";
        /// <summary>
        /// Holds the column name LogGenLocalDate, which WidgetDao parses to get each row's date.
        /// </summary>
        public const string LOG_GEN_UTC_TIME = "LogGenLocalDate";
        public const string APP_FILE_HASH = "FileHash";
        public const string APP_FILE_NAME = "FileName";
        public const string Count = "Count";
        public const string RULE_GUID = "RuleGUID";
        public const string RULE_NAME = "RuleName";
    }
}
