/*
 * Holds string constants for three stored procedure names and for the column names of the raw data
 * table, so data access code can refer to them by constant.
 */
namespace AlmeZo.TMCM.SDK.OSCE_iAC.Constants
{
    public class HashRawListTableColumnsCollections
    {
        /* For Stored Procedure */
        public const string SQL_SP_INSERT_RAW = "OSCE_iAC.sp_InsertRaw";
        public const string SQL_SP_GET_RAW = "OSCE_iAC.sp_GetRaw";
        public const string SQL_SP_DUPLICATE_RAW = "OSCE_iAC.sp_DuplicateRaw";

        /* For HASH_RAW_LIST table */
        public const string RAW_GUID = "RawGuid";
        public const string RULE_GUID = "RuleGuid";
        public const string RECORD_COUNT = "RecordCount";
        public const string DUPLICATE_COUNT = "DuplicateCount";
        public const string CREATED_TIME = "CreatedTime";
        public const string RAW_DATA = "RawData";
        /// <summary>
        /// The constant name and its value differ here: RAW_IN_IMPORT_MODE holds the column name
        /// IsImport.
        /// </summary>
        public const string RAW_IN_IMPORT_MODE = "IsImport";
        public const string RAW_STATUS = "RawStatus";
    }
}
