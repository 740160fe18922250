/*
 * Names of the XML elements and attributes used in the log meta file, shared by the readers that
 * turn that file into commands. XML names are case-sensitive, so each constant must match the file
 * exactly. Several constants hold the same text, such as "name", "path" and "ForEach", because
 * each is read under a different element.
 */
namespace AlmeZo.CALLEDOR.LogProcessor
{
    public class LogMeta
    {
        #region Node names and attribute names
        /// <summary>
        /// These are the top-level element names, and each is also the tag that LogSignature parses
        /// into a LogType and uses in its XPath.
        /// </summary>
        public const string NonBatchLog = "NonBatchLog";
        public const string BatchLog = "BatchLog";

        //
        // NonBatchLog and BatchLog
        //
        public const string LogVersion_Name = "name";
        public const string LogVersion_MsgID = "msgID";
        public const string LogVersion_Major = "major";
        public const string LogVersion_Minor = "minor";

        //
        // Batch Command
        //
        public const string Command_AddField = "AddField";
        public const string Command_SpecialValue = "specialValue";
        public const string Command_ValueFromVariable = "valueFromVariable";
        public const string Command_BulkInsert = "BulkInsert";
        public const string Command_BulkInsert_Destination = "destination";
        public const string Command_BulkInsert_With_Condition = "BulkInsertWithCondition";
        public const string Command_BulkInsert_Combination = "combination";
        public const string Command_Field = "Field";
        public const string Command_Field_Name = "name";
        public const string Command_Field_DataType = "dataType";
        public const string Command_Condition = "condition";
        /// <summary>
        /// Upper-case SLFID here and lower-case slfid below are different attributes to the XML
        /// reader.
        /// </summary>
        public const string Command_Condition_slfid = "SLFID";
        public const string Command_Condition_if = "if";
        public const string Command_Condition_value = "value";
        public const string Command_Condition_type = "type";
        public const string Command_ValueSLFID = "valueSLFID";
        public const string Command_ValueSLFID_Path = "path";
        public const string Command_ValueSLFID_Path_Root = "/";
        public const string Command_StaticValue = "staticValue";
        public const string Command_ForEach = "ForEach";
        public const string Command_ForEach_Path = "path";
        /// <summary>
        /// ForEachFactory reads this attribute as an integer where a value above zero means
        /// required, so required="true" counts as not required there.
        /// </summary>
        public const string Command_ForEach_Required = "required";

        //
        // Non-Batch Commnad
        //
        public const string NonCommand_CallStoredProcedure = "CallStoredProcedure";
        public const string NonCommand_CallStoredProcedure_Name = "name";
        public const string NonCommand_ValueFromVariable = "valueFromVariable";
        public const string NonCommand_Param = "param";
        public const string NonCommand_Param_SqlDbType = "sqlDbType";
        public const string NonCommand_Param_Name = "name";
        public const string NonCommand_ForEach = "ForEach";
        public const string NonCommand_Join = "Join";

        /// <summary>
        /// Lower-case names of SQL Server column types.
        /// </summary>
        public const string SQLDataType_Char = "char";
        public const string SQLDataType_Nchar = "nchar";
        public const string SQLDataType_Varchar = "varchar";
        public const string SQLDataType_Nvarchar = "nvarchar";
        public const string SQLDataType_Bit = "bit";
        public const string SQLDataType_Int = "int";
        public const string SQLDataType_Smallint = "smallint";
        public const string SQLDataType_Tinyint = "tinyint";
        public const string SQLDataType_Datetime = "datetime";
        public const string SQLDataType_Binary = "binary";
        public const string SQLDataType_Bigint = "bigint";

        //
        // Write parameter to DataRow
        //
        public const string NonCommand_SLFID = "slfid";
        public const string NonCommand_With = "with";
        public const string NonCommand_ToVariable = "toVariable";
        public const string NonCommand_Path = "path";
        public const string NonCommand_Required = "required";
        public const string NonCommand_True = "true";
        public const string NonCommand_WhenExitLoop = "WhenExitLoop";
        #endregion  // Node names and attribute names
    }
}
