/*
 * Gathers, as string constants, the function names that rule, tree, hash, import and widget
 * requests use. It also holds the three upload header types that tell a hash upload apart from the
 * hash and main parts of a rule import.
 */
namespace AlmeZo.TMCM.SDK.OSCE_iAC.Constants
{
    public class FunctionCollections
    {
        public const string GET_LIST = "getList";
        public const string GET = "get";
        public const string EXPORT = "export";
        public const string IMPORT = "import";
        public const string IMPORT_CONFIRM_REPLACEMENT = "importConfirmReplacement";
        public const string CREATE = "create";
        public const string UPDATE = "update";
        public const string DELETE = "delete";
        public const string CHECK_INPUT_VALID = "checkInputValid";
        public const string CANCEL_HASH_CREATION = "cancelHashCreation";
        public const string UPLOAD_HASH_RAW_FILE = "uploadHashRawFile";
        public const string DOWNLOAD_HASH_RAW_FILE = "downloadHashRawFile";
        public const string GET_CSS_TREE_NODE = "getCssTreeNode";
        public const string SEARCH_CSS_TREE_NODE = "searchCssTreeNode";
        public const string GET_GRAY_SOFTWARE_TREE_NODE = "getGraySoftwareTreeNode";
        public const string COPY_SELECT = "copySelect";
        public const string WIDGET_BLOCKED_APPLICATION = "blockedApplications";
        public const string WIDGET_VIOLATED_RULE = "violatedRule";
        /// <summary>
        /// These are upload header types rather than function names, and they are written in
        /// PascalCase, unlike the camelCase function values around them.
        /// </summary>
        public const string FILE_UPLOAD_HEADER_TYPE_HASH_UPLOAD = "HashUpload";
        public const string FILE_UPLOAD_HEADER_TYPE_RULE_IMPORT_HASH = "RuleImportHash";
        public const string FILE_UPLOAD_HEADER_TYPE_RULE_IMPORT_MAIN = "RuleImportMain";
        public const string STORE_CSS_PATTERN = "storeCssPattern";
    }
}
