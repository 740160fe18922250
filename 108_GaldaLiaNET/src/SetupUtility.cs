using System;
using System.Runtime.InteropServices;
using System.Text;

namespace GaldaLia.NET
{
    /// <summary>
    /// Declares the native SetupUtility.dll entry point; its calls use StdCall, unlike the Cdecl
    /// functions in DbSchmManager.
    /// </summary>
    public class SetupUtility
    {
        /// <summary>
        /// Database Type : Microsoft SQL Server
        /// </summary>
        public const string DB_TYPE_MSSQL = "MSSQL";

        /// <summary>
        /// Only ACTION_SUCCEEDED is treated as success by callers; any other value is reported as a
        /// database error.
        /// </summary>
        public enum DB_SCHEMA_RETURN_CODE
        {
            ACTION_SUCCEEDED = 0,
            ACTION_FAILED    = 1,
            ALREADY_EXISTED  = 2,
            NOT_EXISTED      = 3,
            STILL_IN_USE     = 4
        }

        /// <summary>
        /// Create Database and Schema
        /// </summary>
        /// <param name="pszDBType">Database type</param>
        /// <param name="pszDBName">Database name</param>
        /// <param name="pszDBOwner">Database onwer</param>
        /// <param name="pszDSN">DSN</param>
        /// <param name="pszUID">User account</param>
        /// <param name="pszPWD">Password</param>
        /// <param name="pszXMLFile">Schema file</param>
        /// <param name="pszDBFile">Not used</param>
        /// <param name="pszLogName">Not used</param>
        /// <param name="pszLogFile">Output log file</param>
        /// <param name="iAll"> 0 to create only database
        ///                     1 to create only schema
        ///                     2 to create all(=0|1) </param>
        /// <param name="pszStatusCode"> return Status code </param>
        /// <param name="pszStatusMsg"> return status message </param>
        /// <param name="nDBSize"> Size of database queried </param>
        /// <returns>DB_SCHEMA_RETURN_CODE.ACTION_SUCCEEDED or DB_SCHEMA_RETURN_CODE.ACTION_FAILED</returns>
        [DllImport("SetupUtility.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int DBSchema(string pszDBType, 
                                          string pszDBName,
                                          string pszDBOwner, 
                                          string pszDSN, 
                                          string pszUID, 
                                          string pszPWD, 
                                          string pszXMLFile, 
                                          string pszDBFile, 
                                          string pszLogName, 
                                          string pszLogFile, 
                                          int iAll,
                                          StringBuilder pszStatusCode,
                                          StringBuilder pszStatusMsg,
                                          int nDBSize);

        /// <summary>Creates the contact-group relation of a new account (144's AccountManagement); 0 on success.</summary>
        [DllImport("SetupUtility.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int initRelation(string pszSuperUserID, string pszDsn, string pszUser, string pszPassword,
                                              StringBuilder pszStatusCode, StringBuilder pszStatusMsg);
    }
}
