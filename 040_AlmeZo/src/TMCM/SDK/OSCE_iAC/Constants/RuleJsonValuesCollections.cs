/*
 * Lists the allowed string values of rule fields in JSON: rule types and trust levels in a web
 * form and an agent form, hash input sources, file path store types with their predefined drive
 * expressions, and path match types. The import pending flag is the one set given as integers.
 * GetAllList gathers the predefined drive expressions into one list.
 */
using System;
using System.Collections.Generic;

namespace AlmeZo.TMCM.SDK.OSCE_iAC.Constants
{
    public class RuleJsonValuesCollections
    {
        public static class RULE_TYPE_WEB
        {
            public const string ALLOW = "allow";
            public const string BLOCK = "block";
        }

        /// <summary>
        /// Agent rule types use different strings from RULE_TYPE_WEB and add a third type, which
        /// reports execution as deny.
        /// </summary>
        public static class RULE_TYPE_AGENT
        {
            public const string ALLOW = "allowExecution";
            public const string BLOCK = "denyExecution";
            public const string BLOCK_ACCESSMENT_MODE = "reportExecutionAsDeny";
        }

        public static class TRUSTED_LEVEL_WEB
        {
            public const string NONE = "none";
            public const string TEMPORARY = "temporary";
            public const string PERMANENT = "permanent";
        }

        /// <summary>
        /// Agent trust levels share "none" with the web form; the other two levels use longer agent
        /// strings.
        /// </summary>
        public static class TRUSTED_LEVEL_AGENT
        {
            public const string NONE = "none";
            public const string TEMPORARY = "temporaryInheritableAllAccess";
            public const string PERMANENT = "permanentInheritableSystemModification";
        }

        public static class RULE_CONTENT_HASH_INPUT_SOURCE
        {
            public const string WEB = "web";
            public const string FILE = "file";
        }

        /// <summary>
        /// There are seven store types, one more than FILE_PATH_PRE_DEFINED_EXPRESSION:
        /// ANY_ROOT_PATH has no matching drive expression.
        /// </summary>
        public static class FILE_PATH_STORE_TYPE
        {
            public const string ANY_BUILDIN_STORAGE = "built-inStorage";
            public const string ANY_LOCAL_STORAGE = "localStorage";
            public const string PROGRAM_FILE_FOLDER = "programFilesFolders";
            public const string NETWORK_PATH = "networkPath";
            public const string ANY_REMOVABLE_STORAGE = "removableStorage";
            public const string SYSTEM_VOLUMN = "systemVolume";
            public const string ANY_ROOT_PATH = "anyRootPath";
        }

        public static class FILE_PATH_PRE_DEFINED_EXPRESSION
        {
            public const string ANY_BUILDIN_STORAGE = "$FixedDrives";
            public const string ANY_LOCAL_STORAGE = "$LocalDrives";
            public const string PROGRAM_FILE_FOLDER = "$ProgramFiles";
            public const string NETWORK_PATH = "$RemoteDrives";
            public const string ANY_REMOVABLE_STORAGE = "$RemovableDrives";
            public const string SYSTEM_VOLUMN = "$SystemDrive";
            /// <summary>
            /// Define a method here to easy maintain globaly.
            /// </summary>
            public static List<String> GetAllList()
            {
                // Builds a new list on each call with the six expressions in declaration order, so
                // one caller's changes never reach another; a new expression constant must be
                // added here too to be included.
                return new List<String>()
                {
                    ANY_BUILDIN_STORAGE,
                    ANY_LOCAL_STORAGE,
                    PROGRAM_FILE_FOLDER,
                    NETWORK_PATH,
                    ANY_REMOVABLE_STORAGE,
                    SYSTEM_VOLUMN
                };
            }
        }

        public static class FILE_PATH_MATCH_TYPE
        {
            public const string WILDCARD = "wildcard";
            public const string REGEX = "regularExpression";
        }

        /// <summary>
        /// These are integer flag values, 0 for no and 1 for yes, unlike the string values
        /// elsewhere in this class.
        /// </summary>
        public static class RULE_IMPORT_HAS_PENDING_ITEM
        {
            public const int NO = 0;
            public const int YES = 1;
        }
    }
}
