// Delegate types of the native exports the engine loads through Win32Wrapper (named like the
// export), written from the calls in Repositories/SetupUtilityRepository.cs,
// BRAVIBEXCfgApiRepository.cs and BRAVIBEXSettingUtilRepository.cs.
using System.Runtime.InteropServices;
using System.Text;

namespace RenmeNo.Commons.Win32Manager.SetupUtility
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void InitNSDebug(string LogName, string LogFilePath, int iLogLevel);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int GetServerNameEx(StringBuilder pszHostName, int len);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int DBSchema(string pszDBType, string pszDBName, string pszDBOwner, string pszDSN, string pszUID, string pszPWD, string pszXMLFile, string pszDBFile, string pszLogName, string pszLogFile, int iAll, StringBuilder Obj, StringBuilder Outstring, int nDBSize);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int CreateDS(string pszFileName, string pszDSN, string pszUsrId, string pszUsrPwd);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int CMSetLocalPrivilegeToAccount(string pszAccount, string pszPrivilege);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int executeSQL(string pszSQLStatement, string pszDsn, string pszUser, string pszPassword, StringBuilder Obj, StringBuilder Outstring);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int initSQL(string pszFilename, string pszDsn, string pszUser, string pszPassword, StringBuilder Obj, StringBuilder Outstring);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool InitTable(string pszDSN, string pszUID, string pszPWD);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool UpdateUTCTimeOffsetInSystemConfigure(string pszDSN, string pszUID, string pszPWD);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int SPInstall_ShareConn(string pszFilename, string pszSPName, string pszDBName, string pszDsn, string pszUser, string pszPassword, StringBuilder Obj, StringBuilder Outstring);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int installView_ShareConn(string pszFilename, string pszSPName, string pszDBName, string pszDsn, string pszUser, string pszPassword, StringBuilder Obj, StringBuilder Outstring);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int installCustomType_ShareConn(string pszFilename, string pszSPName, string pszDBName, string pszDsn, string pszUser, string pszPassword, StringBuilder Obj, StringBuilder Outstring);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int TGRInstall_ShareConn(string pszFilename, string pszSPName, string pszDBName, string pszDsn, string pszUser, string pszPassword, StringBuilder Obj, StringBuilder Outstring);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int FunctionInstall_ShareConn(string pszFilename, string pszSPName, string pszDBName, string pszDsn, string pszUser, string pszPassword, StringBuilder Obj, StringBuilder Outstring);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool GetMD5Hash(byte[] userPwd, uint inputLen, StringBuilder pszHash, int hashLen);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int initRelation(string pszSuperUserID, string pszDsn, string pszUser, string pszPassword, StringBuilder Obj, StringBuilder Outstring);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool InitMCPAgentGuid(string pszDSN, string pszUID, string pszPWD, string pszInstallPath);
}

namespace RenmeNo.Commons.Win32Manager.BRAVIBEXCfgApi
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int BRAVIBEX_setCfgData(string name, string value);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int BRAVIBEX_getCfgData(string name, StringBuilder buf, ref ushort buf_len);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int BRAVIBEX_CfgUnregister(string ProductID);
}

namespace RenmeNo.Commons.Win32Manager.BRAVIBEXSettingUtil
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int BRAVIBEXSetting_MR_addAddrToHost(string Addr, int Port, StringBuilder Host);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int BRAVIBEXSetting_MR_composeHostID(string UpperLayerHostID, string ProxyHost, string Host, StringBuilder HostID);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int BRAVIBEXSetting_DM_Encrypt(StringBuilder pszHash);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int BRAVIBEXSetting_BRAVIBEX_CfgRegister(string ProductID);
}
