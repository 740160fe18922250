using System;
using System.Runtime.InteropServices;
using System.Text;

namespace GaldaLia.NET
{
    /// <summary>
    /// Declares entry points of the native DbSchmManager.dll; the DLL must be loadable from the
    /// process search path when a method is first called, or the call throws.
    /// </summary>
    public class DbSchmManager
    {
        /// <summary>
        /// Database Type : Microsoft SQL Server
        /// </summary>
        public const string DB_TYPE_MSSQL = "MSSQL";

        /// <summary>
        /// This enumeration defines error types of DBSchemaManager.dll's functions
        /// </summary>
        public enum DBSchemaError : int
        {
            E_DB_SUCCESS = 0,

            /// <summary>
            /// Error codes count down from this base, so E_DB_INCOMPLETE_PARAMETER_LIST is -101 and
            /// E_DB_INVALID_DBS_HANDLE is -110.
            /// </summary>
            E_DB_ERROR_BASE = -100,
            E_DB_INCOMPLETE_PARAMETER_LIST = E_DB_ERROR_BASE - 1,
            E_DB_INITIATED_FAIL = E_DB_ERROR_BASE - 2,
            E_DB_INVALID_DATABASE_TYPE = E_DB_ERROR_BASE - 3,
            E_DB_PRODUCTINFO_WAS_NOT_FOUND = E_DB_ERROR_BASE - 4,
            E_DB_SAXPARSE_EXCEPTION = E_DB_ERROR_BASE - 5,
            E_DB_OCCURED_XMLEXCEPTION_DURING_CREATION_OF_OUTPUT_TRANSCODER = E_DB_ERROR_BASE - 6,
            E_DB_FILE_CONTENTS_CORRUPT_OR_INVALID = E_DB_ERROR_BASE - 7,
            E_DB_CAN_NOT_INITIALIZE_CXMLIDMAPTABLES_OR_CXMLSTRMAPTABLES_OBJECT = E_DB_ERROR_BASE - 8,
            E_DB_INVALID_DB_HANDLE = E_DB_ERROR_BASE - 9,
            E_DB_INVALID_DBS_HANDLE = E_DB_ERROR_BASE - 10
        }

        /// <summary>
        /// This enumeration defines input type of DBSchemaManager.dll's functions
        /// </summary>
        public enum InputType : int
        {
            /// <summary>
            /// These values are passed as the itType argument of InitDBSchemaObj.
            /// </summary>
            FROM_MEMORY = 1, //When calling by InitDBSchemaObj, use memory stream 0r memory buffer
            FROM_LOCALFILE = 2, //When calling by InitDBSchemaObj, use file
            FROM_STD = 3 //When calling by InitDBSchemaObj, use standard in/out
        }

        /// <summary>
        /// Initiate DBSchemaManager's object
        /// This function must be called first.
        /// </summary>
        /// <param name="pszDBType">DB Type, currently, support Microsoft SQL Server</param>
        /// <param name="pszSchemaXmlFile">The path and file name of schema file (Schema.xml)</param>
        /// <param name="itType">The type of pszSchemaXmlFile is path and file name</param>
        [DllImport("DbSchmManager.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int InitDBSchemaObj(String pszDBType
                                                  , String pszSchemaXmlFile
                                                  , int itType);

        /// <summary>
        /// Generate scripts for creating CALLEDOR database
        /// </summary>
        /// <param name="abBuffer">not used here</param>
        /// <param name="pszOutputFileName">The file which will contain created scripts</param>
        /// <param name="pszDatabaseName">Database Name, e.g., ControlManager_ENU</param>
        /// <param name="pszOwner">Database Owner from XML schema file</param>
        /// <returns>Created scripts</returns>
        [DllImport("DbSchmManager.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern String __getCreateSchemaScript(StringBuilder abBuffer
                                              , String pszOutputFileName
                                              , String pszDatabaseName
                                              , String pszOwner);

        /// <summary>
        /// Generate script for DB Schema. The script will be saved into the file path by 
        /// parameter pszOutputFileName.
        /// 
        /// </summary>
        /// <param name="abBuffer">not used here</param>
        /// <param name="pszOutputFileName">The file which will contain created scripts</param>
        /// <param name="pszDatabaseName">Database Name, e.g., ControlManager_ENU</param>
        /// <param name="pszOwner">Database Owner from XML schema file</param>
        /// <returns>Created scripts</returns>
        [DllImport("DbSchmManager.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern String __getAllTableScript(StringBuilder abBuffer
                                                      , String pszOutputFileName
                                                      , String pszDatabaseName
                                                      , String pszOwner);

        /// <summary>
        /// Get Schema Name from the schema file of InitDBSchemaObj
        /// </summary>
        /// <returns>Schema Name</returns>
        [DllImport("DbSchmManager.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern String __GetSchemaNameFromXmlFile();

    }
}
