/*
 * Names the stored procedures for rules and the PascalCase column and parameter names they use.
 * RuleDBValue nests inside it and holds the integer codes for rule types and methods. Many names
 * pair with the camelCase JSON keys in RuleJsonKeysCollections, such as RuleGuid with ruleGuid.
 */
namespace AlmeZo.TMCM.SDK.OSCE_iAC.Constants
{
    public class RuleTableColumnsCollections
    {
        public const string SQL_SP_GET_RULE_LIST = "OSCE_iAC.sp_GetRuleList";
        public const string SQL_SP_GET_RULE = "OSCE_iAC.sp_GetRule";
        public const string SQL_SP_EXPORT_RULE = "OSCE_iAC.sp_ExportRule";
        public const string SQL_SP_DELETE_RULE = "OSCE_iAC.sp_DeleteRule";
        public const string SQL_SP_INSERT_RULE = "OSCE_iAC.sp_InsertRule";
        public const string SQL_SP_UPDATE_RULE = "OSCE_iAC.sp_UpdateRule";
        public const string SQL_SP_IMPORT_RULE_CONFIRM_REPLACEMENT = "OSCE_iAC.sp_ImportRuleConfirmReplacement";
        public const string SQL_SP_GET_RULE_POLICY = "OSCE_iAC.sp_GetRulePolicy";
        public const string SQL_SP_GET_DEFAULT_RULE_COUNT = "OSCE_iAC.sp_GetDefaultRuleCount";

        /// <summary>
        /// Besides rule columns these include ordering and paging names, a total count, and policy
        /// fields from RESOURCE_ID to POLICY_VERSION.
        /// </summary>
        public const string RULE_GUID = "RuleGuid";
        public const string RULE_TYPE = "RuleType";
        public const string RULE_NAME = "RuleName";
        public const string RULE_METHOD = "RuleMethod";
        public const string CREATED_TIME = "CreatedTime";
        public const string LAST_MODIFIED_TIME = "LastModifiedTime";
        public const string IS_REPORT_ONLY = "IsReportOnly";
        public const string RULE_CONTENT = "RuleContent";
        public const string CLIENT_RULE_CONTENT = "ClientRuleContent";
        public const string RULE_STATUS = "RuleStatus";
        public const string DEFAULT_RULE_STATUS = "DefaultRuleStatus";
        public const string ORDER_BY = "OrderBy";
        public const string ORDER_DIRECTION = "OrderDirection";
        public const string PAGE_NUM = "PageNum";
        public const string PAGE_SIZE = "PageSize";
        public const string TOTAL_RULE_COUNT = "TotalRuleCount";
        public const string RAW_GUID = "RawGuid";
        public const string RESOURCE_ID = "ResourceId";
        public const string POLICY_ID = "PolicyId";
        public const string DISPLAY_NAME = "DisplayName";
        public const string IS_INHERITED = "isInherited";
        public const string POLICY_VERSION = "PolicyVersion";
        /// <summary>
        /// These are two status words for default rules, matching the uncomplete and complete
        /// counts that DefaultRuleController reads.
        /// </summary>
        public const string UNCOMPLETE_DEFAULT_RULE = "Uncomplete";
        public const string COMPLETE_DEFAULT_RULE = "Complete";
        public const string RETURN_VALUE = "ReturnValue";
        public const string STATUS_CODE = "StatusCode";

        /// <summary>
        /// Types run from 1 to 3 (allow, block, block-access) and methods from 1 to 5 (cert, css,
        /// hash, path, gray). The ranges overlap, so a code of 1 means allow as a type but cert as
        /// a method.
        /// </summary>
        public class RuleDBValue
        {
            public const int ALLOW_TYPE = 1;
            public const int BLOCK_TYPE = 2;
            public const int BLOCK_ACCESS_TYPE = 3;
            public const int CERT_METHOD = 1;
            public const int CSS_METHOD = 2;
            public const int HASH_METHOD = 3;
            public const int PATH_METHOD = 4;
            public const int GRAY_METHOD = 5;
        }
    }
}
