/*
 * Contract for the database setup helpers an install calls. They create the schema and data
 * source, run SQL statements and script files, and install stored procedures, views, custom types,
 * triggers and functions. They also seed tables and grant account privileges. DBSchema, ExecuteSQL
 * and initSQL return Adapter<string>, GetMD5Hash returns Adapter, and the rest return AdapterBase.
 */
using System.Text;
using RenmeNo.Modules;

namespace RenmeNo.Interfaces
{
    public interface ISetupUtility
    {
        /// <summary>
        /// Fills the caller's pszHostName and returns an int, not an Adapter.
        /// </summary>
        int GetServerNameEx(StringBuilder pszHostName);
        /// <summary>
        /// Only the first seven arguments are required. The rest default to empty strings, iAll 0
        /// and nDBSize 20.
        /// </summary>
        Adapter<string> DBSchema(string pszDBType, string pszDBName, string pszDBOwner, string pszDSN, string pszUID, string pszPWD, string pszXMLFile, string pszDBFile = "", string pszLogName = "", string pszLogFile = "", int iAll = 0, int nDBSize = 20);
        AdapterBase CreateDS(string pszFileName, string pszDSN, string pszUsrId, string pszUsrPwd);
        AdapterBase CMSetLocalPrivilegeToAccount(string pszAccount, string pszPrivilege);
        Adapter<string> ExecuteSQL(string pszSQLStatement, string pszDsn, string pszUser, string pszPassword);
        Adapter<string> initSQL(string pszFilename, string pszDsn, string pszUser, string pszPassword);
        AdapterBase InitTable(string pszDSN, string pszUID, string pszPWD);
        AdapterBase UpdateUTCTimeOffsetInSystemConfigure(string pszDSN, string pszUID, string pszPWD);
        /// <summary>
        /// The five *_ShareConn methods share one signature: a file, an object name, a database
        /// name, and a DSN with its user and password.
        /// </summary>
        AdapterBase SPInstall_ShareConn(string pszFilename, string pszSPName, string pszDBName, string pszDsn, string pszUser, string pszPassword);
        AdapterBase installView_ShareConn(string pszFilename, string pszSPName, string pszDBName, string pszDsn, string pszUser, string pszPassword);
        AdapterBase installCustomType_ShareConn(string pszFilename, string pszSPName, string pszDBName, string pszDsn, string pszUser, string pszPassword);
        AdapterBase TGRInstall_ShareConn(string pszFilename, string pszSPName, string pszDBName, string pszDsn, string pszUser, string pszPassword);
        AdapterBase FunctionInstall_ShareConn(string pszFilename, string pszSPName, string pszDBName, string pszDsn, string pszUser, string pszPassword);
        Adapter GetMD5Hash(string szPwd);
        AdapterBase initRelation(string pszSuperUserID, string pszDsn, string pszUser, string pszPassword);
        AdapterBase InitMCPAgentGuid(string pszDSN, string pszUID, string pszPWD, string pszInstallPath);
    }
}
