/*
 * Collects the JSON key names used in rule requests and responses, grouped into nested static
 * classes by the object they belong to. Top-level constants cover request parameters, paging, the
 * data and error envelope, rule fields, CSS tree requests and import results. Nested classes cover
 * error details, hash and tree response fields, rule content and source selectors per rule method.
 * Several keys share one string, such as "selector", "successfulList" and "hashRawGuid", so the
 * enclosing class, not the value, tells which object a key belongs to.
 */
namespace AlmeZo.TMCM.SDK.OSCE_iAC.Constants
{
    public class RuleJsonKeysCollections
    {
        public const string RULE_GUID = "ruleGuid";

        /// <summary>
        /// These are request keys for rule operations: target policies, the body, a list of rule
        /// GUIDs, a brief flag, and ordering and paging keys whose column forms (OrderBy, PageNum
        /// and so on) are in RuleTableColumnsCollections.
        /// </summary>
        public const string TARGET_POLICIES = "targetPolicies";
        public const string BODY = "body";
        public const string RULE_GUID_LIST = "ruleGuidList";
        public const string GET_BRIEF = "getBrief";
        public const string ORDER_BY = "orderBy";
        public const string ORDER_DIRECTION = "orderDirection";
        public const string PAGE_NUM = "pageNum";
        public const string PAGE_SIZE = "pageSize";

        public const string BODY_FOR_CLIENT = "clientBody";

        /// <summary>
        /// These are envelope keys for a response's data and its error; the error object's own keys
        /// are in ERROR_BODY_DETAIL below.
        /// </summary>
        public const string DATA_BODY = "data";
        public const string ERROR_BODY = "error";
        public static class ERROR_BODY_DETAIL
        {
            public const string ERROR_CODE = "errorCode";
            public const string ERROR_DESCRIPTION = "errorDescription";
            public const string ERROR_CONTENTS = "errorContents";
        }

        /// <summary>
        /// These are rule list response keys; the total count sits beside the page of rules chosen
        /// by PAGE_NUM and PAGE_SIZE.
        /// </summary>
        public const string RULE_LIST = "ruleList";
        public const string RULE_TOTAL_COUNT = "ruleTotalCount";

        public const string RULE_DETAILS = "ruleDetails";
        public const string AFFECTED_ROW = "affectedRow";

        public const string RAW_INFO = "rawInfo";

        /// <summary>
        /// These are hash raw list fields in a response; RULE_CONTENT_HASH below uses the same GUID
        /// key but calls the time hashRawCreatedTime instead of hashCreatedTime.
        /// </summary>
        public static class RESPONSE_HASH
        {
            public const string HASH_RAW_GUID = "hashRawGuid";
            public const string HASH_CREATED_TIME = "hashCreatedTime";
            public const string HASH_DUPLICATED_COUNT = "hashDuplicatedCount";
            public const string HASH_TOTAL_COUNT = "hashTotalCount";
        }

        /// <summary>
        /// These are the fields of one tree node in a response, as camelCase forms of the columns
        /// in TMCSSTreeTableColumnsCollections. MAJOR and MINOR drop the Version suffix, and TYPE
        /// stands for the NodeType column.
        /// </summary>
        public static class RESPONSE_TMCSS
        {
            public const string SELECTOR = "selector";
            public const string NAME = "name";
            public const string TYPE = "type";
            public const string AIRSCORE = "airScore";
            public const string MAJOR = "major";
            public const string MINOR = "minor";
            public const string GLOBAL_USAGE = "globalUsage";
            public const string APAC_USAGE = "apacUsage";
            public const string EMEA_USAGE = "emeaUsage";
            public const string JPN_USAGE = "jpnUsage";
            public const string LAR_USAGE = "larUsage";
            public const string NABU_USAGE = "nabuUsage";
            public const string PARENT_SELECTORS = "parentSelectors";
            public const string ORDERING = "ordering";
            public const string SIBLING_COUNT = "siblingCount";
            public const string CHILD_COUNT = "childCount";
            public const string VENDOR = "vendor";
        }

        public const string CSS_TREE_NODE_LIST = "cssTreeNodeList";
        public const string CSS_TREE_APPLICATION_COUNT = "applicationCount";

        public const string RULE_TYPE = "ruleType";
        public const string RULE_NAME = "ruleName";
        public const string RULE_METHOD = "ruleMethod";

        public const string LAST_MODIFIED_TIME = "lastModifiedTime";
        public const string IS_REPORT_ONLY = "isReportOnly";
        public const string TRUSTED_LEVEL = "trustedLevel";
        public const string SOURCE_SELECTORS = "sourceSelectors";
        public const string RULE_CONTENT = "ruleContent";

        public const string RULES = "rules";

        public const string RAWS = "raws";

        /// <summary>
        /// An import reports a pending-item flag and lists of duplicate, successful, failed and
        /// not-found entries; the flag's integer values are in
        /// RuleJsonValuesCollections.RULE_IMPORT_HAS_PENDING_ITEM.
        /// </summary>
        public static class RESPONSE_IMPORT_RULE
        {
            public const string HAS_PENDING_ITEM = "hasPendingItem";
            public const string DUPLICATE_LIST = "duplicateList";
            public const string SUCCESSFUL_LIST = "successfulList";
            public const string FAILED_LIST = "failedList";
            public const string FILE_NOT_FOUND_LIST = "fileNotFoundList";
        }

        /// <summary>
        /// The confirm step reuses the successful and failed list strings of RESPONSE_IMPORT_RULE
        /// but has no duplicate or pending keys.
        /// </summary>
        public static class RESPONSE_IMPORT_CONFIRM
        {
            public const string SUCCESSFUL_LIST = "successfulList";
            public const string FAILED_LIST = "failedList";
        }
        #region RuleContent
        /// <summary>
        /// These are the keys inside rule content. AGENT_RULE_CONTENT holds plural lists of paths,
        /// hashes and selectors, while the hash content further down names a stored raw list by its
        /// GUID, created time and total count.
        /// </summary>
        public static class AGENT_RULE_CONTENT
        {
            public const string PATHS = "paths";
            public const string HASHES = "hashes";
            public const string SELECTORS = "selectors";
        }
        public static class RULE_CONTENT_CERTIFICATE
        {
            public const string FILE_SIGNATURES_ARE_VALID_WHEN_EXPIRED = "fileSignaturesAreValidWhenExpired";
            public const string SIGNATURE_VALIDITY = "signatureValidity";
        }

        public static class RULE_CONTENT_HASH
        {
            public const string INPUT_SOURCE = "inputSource";
            public const string HASH_RAW_GUID = "hashRawGuid";
            public const string HASH_RAW_CREATED_TIME = "hashRawCreatedTime";
            public const string HASH_TOTAL_COUNT = "hashTotalCount";
            public const string HASH_TYPE = "hashType";
        }
        #endregion
        #region SourceSelectors
        public static class SOURCE_SELECTORS_CERTIFICATE
        {
            public const string ISSUER = "issuer";
            public const string SUBJECT = "subject";
        }

        public static class SOURCE_SELECTORS_DETAILS_CERTIFICATE
        {
            public const string C = "C";
            public const string L = "L";
            public const string CN = "CN";
            public const string O = "O";
            public const string S = "S";
            public const string OU = "OU";
        }

        /// <summary>
        /// These are path selector keys; the store and match type values carry the same group names
        /// in RuleJsonValuesCollections (FILE_PATH_STORE_TYPE, FILE_PATH_MATCH_TYPE).
        /// </summary>
        public static class SOURCE_SELECTORS_FILE_PATH
        {
            public const string STORE_TYPE = "storeType";
            public const string MATCH_TYPE = "matchType";
            public const string PATH = "path";
        }

        public static class SOURCE_SELECTORS_HASH
        {
            public const string HASH = "hash";
            public const string NOTE = "note";
        }

        /// <summary>
        /// SELECTOR_DETAIL lists the composite key and its id key used under a TMCSS selector, and
        /// PARENT_SELECTORS repeats the string used in RESPONSE_TMCSS.
        /// </summary>
        public static class SOURCE_SELECTORS_TMCSS
        {
            public const string SELECTOR = "selector";
            public const string PARENT_SELECTORS = "parentSelectors";
            public static class SELECTOR_DETAIL
            {
                public const string COMPOSTIE = "composite";
                public const string COMPOSITE_ID = "id";
            }
        }
        #endregion

        /// <summary>
        /// These are request keys for reading or searching the CSS tree; the search key is
        /// "keyWord" in JSON, but its column form is SearchKeyWord.
        /// </summary>
        public const string CSS_TREE_NODE_SELECTOR = "selector";
        public const string CSS_TREE_NODE_SHOW_OPTION = "showOption";
        public const string CSS_TREE_NODE_SHOW_UPPER_LEVEL = "upperLevel";
        public const string CSS_TREE_NODE_SHOW_LOWER_LEVEL = "lowerLevel";
        public const string CSS_TREE_NODE_SEARCH_KEY_WORD = "keyWord";
        public const string CSS_TREE_NODE_TYPE = "type";

        /// <summary>
        /// GUID and NAME are the same strings as the PolicyId and DisplayName columns in
        /// RuleTableColumnsCollections, and INHERITED equals its isInherited column.
        /// </summary>
        public static class TARGET_POLICIES_DETAIL
        {
            public const string GUID = "PolicyId";
            public const string NAME = "DisplayName";
            public const string INHERITED = "isInherited";
            public const string VERSION = "PolicyVerson";
        }

        public const string RAW = "raw";
        public const string RAW_GUID = "rawGuid";

    }
}
