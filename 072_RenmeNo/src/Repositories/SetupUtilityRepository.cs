/*
 * Exposes the native setup utility functions through ISetupUtility, and every call goes through
 * win32.DllImport. Each method passes the delegate type it needs and a callback. The callback
 * receives a Delegate, casts it to that type and invokes it, and the callback's return value
 * becomes the method's result. The constructor runs InitNSDebug once, so native logging is set up
 * before any interface method runs on the instance. Where a ResultState is built, Int32 results
 * count as success only when 0 and bool results only when true, and native text is copied out of
 * fresh 1024-character StringBuilder buffers.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using RenmeNo.Commons;
using RenmeNo.Interfaces;
using RenmeNo.Commons.Win32Manager.SetupUtility;
using RenmeNo.Enums;
using RenmeNo.Modules;
using RenmeNo.Attributes;
using RenmeNo.Configs;

namespace RenmeNo.Repositories
{
    /// <summary>
    /// Apart from win32 the class keeps no state: each call builds its own buffers, so calls on one
    /// instance share only the wrapper.
    /// </summary>
    public class SetupUtilityRepository : BaseLib, ISetupUtility
    {
        public Win32Wrapper win32 { get; private set; }

        public SetupUtilityRepository(System.Action<LogLevelEx, string> Log, Win32Wrapper win32) :base(Log)
        {
            // Must be assigned before InitNSDebug below, which already calls through win32.
            this.win32 = win32;

            InitNSDebug(AppConfig.InstallDef.SetupUtilityDll,AppConfig.InstallDef.SetupUtilityLogPath, 1);
        }


        /// <summary>
        /// Passes the configured DLL name, the log path and level 1 to the native logger; the
        /// caller does not check the AdapterBase that comes back.
        /// </summary>
        void InitNSDebug(string LogName, string LogFilePath, System.Int32 iLogLevel)
        {
            win32.DllImport(typeof(InitNSDebug),
                delegate (Delegate delegateDBSchema)
                {
                    // 函数调用
                    ((InitNSDebug)delegateDBSchema)(LogName, LogFilePath, iLogLevel);

                    // The native call's outcome is not read here, so Success is reported whenever
                    // the call returns without throwing.
                    return new AdapterBase(ResultState.Success);
                }
                );
        }

        #region ISetupUtility  Member
        /// <summary>
        /// Passes the builder's Capacity as the buffer size, so the caller sets how many characters
        /// the native side may write; for example, new StringBuilder(256) gives a limit of 256. The
        /// native Int32 is returned as is and not mapped to a ResultState.
        /// </summary>
        System.Int32 ISetupUtility.GetServerNameEx(System.Text.StringBuilder pszHostName)
        {
            return win32.DllImport(typeof(GetServerNameEx),
                delegate (Delegate delegateDBSchema)
                {
                    // 函数调用
                    return ((GetServerNameEx)delegateDBSchema)(pszHostName, pszHostName.Capacity);                    
                }
                );
        }

        /// <summary>
        /// Forwards all twelve inputs unchanged and inserts two 1024-character output buffers
        /// between iAll and nDBSize to match the native parameter order. Both buffers are copied
        /// into the result on either outcome, so callers can read native messages after a failure.
        /// A native return of 0 gives Success, and any other value, such as -1 or 5, gives Fail.
        /// </summary>
        [Secure("pszPWD")]
        Adapter<string> ISetupUtility.DBSchema(string pszDBType, string pszDBName, string pszDBOwner, string pszDSN, string pszUID, string pszPWD, string pszXMLFile, string pszDBFile, string pszLogName, string pszLogFile, System.Int32 iAll, System.Int32 nDBSize)
        {
            return win32.DllImport(typeof(DBSchema),
                delegate (Delegate delegateDBSchema)
                {
                    // 变量
                    StringBuilder Obj = new StringBuilder(1024);
                    StringBuilder Outstring = new StringBuilder(1024);

                    // 函数调用
                    System.Int32 Result = ((DBSchema)delegateDBSchema)(pszDBType, pszDBName, pszDBOwner, pszDSN, pszUID, pszPWD, pszXMLFile, pszDBFile, pszLogName, pszLogFile, iAll, Obj, Outstring, nDBSize);

                    // 结果转化
                    return new Adapter<string>
                    {
                        Obj = Obj.ToString(),
                        Outstring = Outstring.ToString(),
                        State = Result == 0 ? ResultState.Success : ResultState.Fail
                    };
                }
                );
        }

        /// <summary>
        /// Passes the four strings straight through and keeps only the native return code: 0 is
        /// Success and anything else is Fail. There is no text output.
        /// </summary>
        [Secure("pszUsrPwd")]
        AdapterBase ISetupUtility.CreateDS(string pszFileName, string pszDSN, string pszUsrId, string pszUsrPwd)
        {
            return win32.DllImport(typeof(CreateDS),
                delegate (Delegate delegateDBSchema)
                {
                    // 函数调用
                    System.Int32 Result = ((CreateDS)delegateDBSchema)(pszFileName, pszDSN, pszUsrId, pszUsrPwd);

                    // 结果转化
                    return new AdapterBase
                    {
                        State = Result == 0 ? ResultState.Success : ResultState.Fail
                    };
                }
                );
        }

        /// <summary>
        /// Same 0-means-Success mapping as CreateDS, with two inputs and no output buffers.
        /// </summary>
        AdapterBase ISetupUtility.CMSetLocalPrivilegeToAccount(string pszAccount, string pszPrivilege)
        {
            return win32.DllImport(typeof(CMSetLocalPrivilegeToAccount),
                delegate (Delegate delegateDBSchema)
                {
                    // 函数调用
                    System.Int32 Result = ((CMSetLocalPrivilegeToAccount)delegateDBSchema)(pszAccount, pszPrivilege);

                    // 结果转化
                    return new AdapterBase
                    {
                        State = Result == 0 ? ResultState.Success : ResultState.Fail
                    };
                }
                );
        }


        /// <summary>
        /// The delegate type is named executeSQL, in lower case, unlike the interface method. The
        /// two 1024-character buffers follow the four inputs, and their text comes back with the
        /// state whether or not the native call returned 0.
        /// </summary>
        [Secure("pszPassword")]
        Adapter<string> ISetupUtility.ExecuteSQL(string pszSQLStatement, string pszDsn, string pszUser, string pszPassword)
        {

            return win32.DllImport(typeof(executeSQL),
                delegate (Delegate delegateDBSchema)
                {
                    // 变量
                    StringBuilder Obj = new StringBuilder(1024);
                    StringBuilder Outstring = new StringBuilder(1024);

                    // 函数调用
                    System.Int32 Result = ((executeSQL)delegateDBSchema)(pszSQLStatement, pszDsn, pszUser, pszPassword,Obj,Outstring);

                    // 结果转化
                    return new Adapter<string>
                    {
                        Obj = Obj.ToString(),
                        Outstring= Outstring.ToString(),
                        State = Result == 0 ? ResultState.Success : ResultState.Fail
                    };
                }
                );
        }

        /// <summary>
        /// Same call shape and result mapping as ExecuteSQL, with pszFilename in the first
        /// position.
        /// </summary>
        [Secure("pszPassword")]
        Adapter<string> ISetupUtility.initSQL(string pszFilename, string pszDsn, string pszUser, string pszPassword)
        {
            return win32.DllImport(typeof(initSQL),
                delegate (Delegate delegateDBSchema)
                {
                    // 变量
                    StringBuilder Obj = new StringBuilder(1024);
                    StringBuilder Outstring = new StringBuilder(1024);

                    // 函数调用
                    System.Int32 Result = ((initSQL)delegateDBSchema)(pszFilename, pszDsn, pszUser, pszPassword, Obj, Outstring);

                    // 结果转化
                    return new Adapter<string>
                    {
                        Obj = Obj.ToString(),
                        Outstring = Outstring.ToString(),
                        State = Result == 0 ? ResultState.Success : ResultState.Fail
                    };
                }
                );
        }

        /// <summary>
        /// This native function returns bool, so true maps to Success and false to Fail. This
        /// differs from the Int32 functions above, where 0 is success.
        /// </summary>
        [Secure("pszPWD")]
        [AdapterBaseErrorHandle]
        AdapterBase ISetupUtility.InitTable(string pszDSN, string pszUID, string pszPWD)
        {
            return win32.DllImport(typeof(InitTable),
                delegate (Delegate delegateDBSchema)
                {
                    // 函数调用
                    bool Result = ((InitTable)delegateDBSchema)(pszDSN, pszUID, pszPWD);

                    // 结果转化
                    return new AdapterBase
                    {
                        State= Result ? ResultState.Success : ResultState.Fail
                    };
                }
                );
        }

        /// <summary>
        /// Same arguments and bool-to-state mapping as InitTable.
        /// </summary>
        [Secure("pszPWD")]
        [AdapterBaseErrorHandle]
        AdapterBase ISetupUtility.UpdateUTCTimeOffsetInSystemConfigure(string pszDSN, string pszUID, string pszPWD)
        {
            return win32.DllImport(typeof(UpdateUTCTimeOffsetInSystemConfigure),
                delegate(Delegate delegateDBSchema)
                {
                    // 函数调用
                    bool Result = ((UpdateUTCTimeOffsetInSystemConfigure)delegateDBSchema)(pszDSN, pszUID, pszPWD);

                    // 结果转化
                    return new AdapterBase
                    {
                        State = Result ? ResultState.Success : ResultState.Fail
                    };
                }
                );
        }

        /// <summary>
        /// The signature returns AdapterBase, but the callback builds an Adapter&lt;string&gt;. Obj
        /// and Outstring travel with the result, and a caller must cast to Adapter&lt;string&gt; to
        /// read them.
        /// </summary>
        [Secure("pszPassword")]
        [AdapterBaseErrorHandle]
        AdapterBase ISetupUtility.SPInstall_ShareConn(string pszFilename, string pszSPName, string pszDBName, string pszDsn, string pszUser, string pszPassword)
        {
            return win32.DllImport(typeof(SPInstall_ShareConn),
                delegate (Delegate delegateDBSchema)
                {
                // 变量
                StringBuilder Obj = new StringBuilder(1024);
                    StringBuilder Outstring = new StringBuilder(1024);

                // 函数调用
                System.Int32 Result = ((SPInstall_ShareConn)delegateDBSchema)(pszFilename, pszSPName, pszDBName, pszDsn, pszUser, pszPassword, Obj, Outstring);

                // 结果转化
                return new Adapter<string>
                    {
                        Obj = Obj.ToString(),
                        Outstring = Outstring.ToString(),
                        State = Result == 0 ? ResultState.Success : ResultState.Fail
                    };
                }
                );
        }

        /// <summary>
        /// Identical to SPInstall_ShareConn apart from the delegate type that is invoked.
        /// </summary>
        [Secure("pszPassword")]
        [AdapterBaseErrorHandle]
        AdapterBase ISetupUtility.installView_ShareConn(string pszFilename, string pszSPName, string pszDBName, string pszDsn, string pszUser, string pszPassword)
        {


            return win32.DllImport(typeof(installView_ShareConn),
                delegate (Delegate delegateDBSchema)
                {
                // 变量
                StringBuilder Obj = new StringBuilder(1024);
                    StringBuilder Outstring = new StringBuilder(1024);

                // 函数调用
                System.Int32 Result = ((installView_ShareConn)delegateDBSchema)(pszFilename, pszSPName, pszDBName, pszDsn, pszUser, pszPassword, Obj, Outstring);

                // 结果转化
                return new Adapter<string>
                    {
                        Obj = Obj.ToString(),
                        Outstring = Outstring.ToString(),
                        State = Result == 0 ? ResultState.Success : ResultState.Fail
                    };
                }
                );
        }

        /// <summary>
        /// Same six inputs, two buffers and 0-means-Success mapping as SPInstall_ShareConn, with
        /// its own delegate type.
        /// </summary>
        [Secure("pszPassword")]
        [AdapterBaseErrorHandle]
        AdapterBase ISetupUtility.installCustomType_ShareConn(string pszFilename, string pszSPName, string pszDBName, string pszDsn, string pszUser, string pszPassword)
        {
            return win32.DllImport(typeof(installCustomType_ShareConn),
                delegate (Delegate delegateDBSchema)
                {
                // 变量
                StringBuilder Obj = new StringBuilder(1024);
                    StringBuilder Outstring = new StringBuilder(1024);

                // 函数调用
                System.Int32 Result = ((installCustomType_ShareConn)delegateDBSchema)(pszFilename, pszSPName, pszDBName, pszDsn, pszUser, pszPassword, Obj, Outstring);

                // 结果转化
                return new Adapter<string>
                    {
                        Obj = Obj.ToString(),
                        Outstring = Outstring.ToString(),
                        State = Result == 0 ? ResultState.Success : ResultState.Fail
                    };
                }
                );

        }

        /// <summary>
        /// Same pattern as SPInstall_ShareConn; only the native function called through
        /// TGRInstall_ShareConn differs.
        /// </summary>
        [Secure("pszPassword")]
        [AdapterBaseErrorHandle]
        AdapterBase ISetupUtility.TGRInstall_ShareConn(string pszFilename, string pszSPName, string pszDBName, string pszDsn, string pszUser, string pszPassword)
        {
            return win32.DllImport(typeof(TGRInstall_ShareConn),
                delegate (Delegate delegateDBSchema)
                {
                // 变量
                StringBuilder Obj = new StringBuilder(1024);
                    StringBuilder Outstring = new StringBuilder(1024);

                // 函数调用
                System.Int32 Result = ((TGRInstall_ShareConn)delegateDBSchema)(pszFilename, pszSPName, pszDBName, pszDsn, pszUser, pszPassword, Obj, Outstring);

                // 结果转化
                return new Adapter<string>
                    {
                        Obj = Obj.ToString(),
                        Outstring = Outstring.ToString(),
                        State = Result == 0 ? ResultState.Success : ResultState.Fail
                    };
                }
                );

        }

        /// <summary>
        /// Same pattern as the other _ShareConn methods, invoking the FunctionInstall_ShareConn
        /// delegate.
        /// </summary>
        [Secure("pszPassword")]
        [AdapterBaseErrorHandle]
        AdapterBase ISetupUtility.FunctionInstall_ShareConn(string pszFilename, string pszSPName, string pszDBName, string pszDsn, string pszUser, string pszPassword)
        {
            return win32.DllImport(typeof(FunctionInstall_ShareConn),
                delegate (Delegate delegateDBSchema)
                {
                // 变量
                StringBuilder Obj = new StringBuilder(1024);
                    StringBuilder Outstring = new StringBuilder(1024);

                // 函数调用
                System.Int32 Result = ((FunctionInstall_ShareConn)delegateDBSchema)(pszFilename, pszSPName, pszDBName, pszDsn, pszUser, pszPassword, Obj, Outstring);

                // 结果转化
                return new Adapter<string>
                    {
                        Obj = Obj.ToString(),
                        Outstring = Outstring.ToString(),
                        State = Result == 0 ? ResultState.Success : ResultState.Fail

                    };
                }
                );

        }

        /// <summary>
        /// Hashes the bytes that Encoding.Default produces, so a non-ASCII password can hash
        /// differently under another default encoding. A 5-character ASCII password gives inputLen
        /// 5.
        /// </summary>
        [Secure("szPwd")]
        [AdapterBaseErrorHandle]
        Adapter ISetupUtility.GetMD5Hash(string szPwd)
        {
            byte[] userPwd = Encoding.Default.GetBytes(szPwd);

            System.UInt32 inputLen = (System.UInt32)userPwd.Length;

            StringBuilder pszHash = new StringBuilder(1024);
            
            int hashLen = pszHash.Capacity;

            // Unlike the other methods, the callback returns the raw bool, which DllImport hands
            // back. pszHash is filled in place, and hashLen passes its capacity of 1024.
            bool result = win32.DllImport(typeof(GetMD5Hash),
                delegate (Delegate delegateDBSchema)
                {
                    // 函数调用
                    return((GetMD5Hash)delegateDBSchema)(userPwd, inputLen, pszHash, hashLen);
                }
                );

            // The buffer's text is returned even when the native call reports false; only the
            // state shows the failure.
            return new Adapter(pszHash.ToString(), result?ResultState.Success:ResultState.Fail);
        }

        /// <summary>
        /// Same two-buffer call as ExecuteSQL, with pszSuperUserID first. Its Adapter&lt;string&gt;
        /// is returned through the AdapterBase signature.
        /// </summary>
        [Secure("pszPassword")]
        [AdapterBaseErrorHandle]
        AdapterBase ISetupUtility.initRelation(string pszSuperUserID, string pszDsn, string pszUser, string pszPassword)
        {
            return win32.DllImport(typeof(initRelation),
                delegate (Delegate delegateDBSchema)
                {
                // 变量
                StringBuilder Obj = new StringBuilder(1024);
                    StringBuilder Outstring = new StringBuilder(1024);

                // 函数调用
                System.Int32 Result = ((initRelation)delegateDBSchema)(pszSuperUserID, pszDsn, pszUser, pszPassword, Obj, Outstring);

                // 结果转化
                return new Adapter<string>
                    {
                        Obj = Obj.ToString(),
                        Outstring = Outstring.ToString(),
                        State = Result == 0 ? ResultState.Success : ResultState.Fail
                    };
                }
                );
        }        

        /// <summary>
        /// Uses the same bool mapping as InitTable, with pszInstallPath passed as a fourth argument
        /// after the credentials.
        /// </summary>
        [Secure("pszPWD")]
        [AdapterBaseErrorHandle]
        AdapterBase ISetupUtility.InitMCPAgentGuid(string pszDSN, string pszUID, string pszPWD, string pszInstallPath)
        {
            return win32.DllImport(typeof(InitMCPAgentGuid),
                delegate (Delegate delegateDBSchema)
                {
                    // 函数调用
                    bool Result = ((InitMCPAgentGuid)delegateDBSchema)(pszDSN, pszUID, pszPWD, pszInstallPath);
                    // 结果转化
                    return new AdapterBase
                    {
                        State = Result ? ResultState.Success : ResultState.Fail
                    };
                }
                );
        }                  
        #endregion
    }
}
