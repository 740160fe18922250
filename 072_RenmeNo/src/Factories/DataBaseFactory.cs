/*
 * Creates the product database and its ODBC data source during install. Main loads the setup
 * utility from the TVCS folder under the source path and reads the schema file to get the database
 * name. In Windows authentication mode it runs the schema passes while impersonating the database
 * account. It then points the ODBC DSN at the chosen database for both 32-bit and 64-bit odbcconf,
 * and finally creates the data source, whose state becomes the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using RenmeNo.Commons;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using RenmeNo.Configs;
using RenmeNo.Enums;
using RenmeNo.Extension;
using RenmeNo.Interfaces;
using RenmeNo.Modules;

namespace RenmeNo.Factories
{
    public class DataBaseFactory
        : BaseFactoryLib
        , IActionInstall
    {
        #region 方法參照
        
        Func<string, string, ISetupUtility> funcSetupUtility { get; set; }

        #endregion

        #region 屬性參照
        public IFile iFileIO { get; private set; }
        public ISetupUtility iSetupUtility { get; private set; }
        public IExecCommand iExec { get; private set; }

        #endregion

        #region 建構子

        public DataBaseFactory(Action<LogLevelEx, string> log, Dictionary<string, string> session, IFile fileIO, Func<string, string, ISetupUtility> funcSetupUtility, IExecCommand exec)
            : base(log, session)
        {
            this.iFileIO = fileIO;
            this.funcSetupUtility = funcSetupUtility;
            this.iExec = exec;
        }

        #endregion

        #region Interface

        Adapter IActionInstall.Main()
        {


            // Built from ExecSourcePath rather than the destination; the setup DLL, the schema and
            // the data source files are all read from here.
            var installPath = Path.Combine(this.Session[AppConfig.Bootstrapper.ExecSourcePath], AppConfig.InstallDef.TVCS_INSTALL_PATH);

            iSetupUtility = funcSetupUtility(installPath, AppConfig.InstallDef.SetupUtilityDll);

            var schema = iFileIO.SaftReadSchemaFile(installPath, AppConfig.InstallDef.SCHEMA_FILE_NAME, AppConfig.InstallDef.SCHEMA_DTD_FILE_NAME);

            // Throws if the schema has no DBSchema element or that element has no Name attribute.
            var databaseName = schema.SelectSingleNode("//DBSchema").Attributes["Name"].Value;


            // 如果是Windows，設定特權
            ImpersonateUser.SafeTokenHandle safeTokenHandle = null;
            // Only the exact string "Windows" gets an impersonation handle and SeServiceLogonRight
            // for the account; in any other mode safeTokenHandle stays null.
            if ("Windows" == this.Session[AppConfig.Bootstrapper.DbMode])
            {
                safeTokenHandle = ImpersonateUser.GetImpersonatedHandle(
                    this.Session[AppConfig.Bootstrapper.DbAccount],
                    this.Session[AppConfig.Bootstrapper.DbPassword]);

                this.iSetupUtility.CMSetLocalPrivilegeToAccount(this.Session[AppConfig.Bootstrapper.DbAccount], "SeServiceLogonRight");
            }

            // Enum.Parse is case-sensitive here and throws if DbMode is not a DataBaseMode name.
            var szConnectStr = Utility.GeneralSqlConnectionString(this.Session[AppConfig.Bootstrapper.DbServer],
                string.Empty,
                this.Session[AppConfig.Bootstrapper.DbAccount],
                this.Session[AppConfig.Bootstrapper.DbPassword],
                (DataBaseMode)Enum.Parse(typeof(DataBaseMode), this.Session[AppConfig.Bootstrapper.DbMode], false)
                );

            // A null using resource is allowed, so outside Windows mode the block runs under the
            // process identity. Impersonation ends with the block, before the ODBC and data source
            // steps.
            using (safeTokenHandle != null ? WindowsIdentity.Impersonate(safeTokenHandle.DangerousGetHandle()) : null)
            {
                // DBSchema runs as pass 0 and then pass 1. If the database already exists, pass 0
                // is dropped and only pass 1 runs. Pass 0 gets the database name in square
                // brackets, and pass 1 gets it bare.
                var indexs = new List<int>() { 0, 1 };
                if (Utility.IsDatabaseExisting(szConnectStr, this.Session[AppConfig.Bootstrapper.DbDatabase]))
                {
                    indexs.Remove(0);
                }

                foreach (var user in indexs)
                {
                    var info = this.iSetupUtility.DBSchema(AppConfig.InstallDef.DB_TYPE_MSSQL,
                        user == 0 ? "[" + this.Session[AppConfig.Bootstrapper.DbDatabase] + "]" : this.Session[AppConfig.Bootstrapper.DbDatabase],
                        databaseName, AppConfig.InstallDef.TVCS_DSN_NAME,
                        this.Session[AppConfig.Bootstrapper.DbAccount],
                        this.Session[AppConfig.Bootstrapper.DbPassword],
                        Path.Combine(installPath, AppConfig.InstallDef.SCHEMA_FILE_NAME),
                        string.Empty,
                        string.Empty,
                        string.Empty,
                        user,
                        20);

                    if (info.State != ResultState.Success)
                    {
                        // Returns the adapter from the first failing pass, which skips any later
                        // pass and all the ODBC steps.
                        return info;
                    }
                }
            }

            var szConfig = string.Format(AppConfig.InstallDef.CMD_EDIT_DSN_DATABASE, AppConfig.InstallDef.TVCS_DSN_NAME, this.Session[AppConfig.Bootstrapper.DbDatabase]);

            // The DSN is edited for both bitnesses. Any failure returns Result without calling
            // CreateDS.
            foreach (var bit in new List<string>() { OdbcConfType.Bit32, OdbcConfType.Bit64 })
            {
                if (this.iExec.OdbcConf(bit, szConfig).Exec.State != ResultState.Success)
                {
                    return this.Result;
                }
            }

            this.Result.State = iSetupUtility.CreateDS(
                Path.Combine(installPath, AppConfig.InstallDef.DATA_SOURCE_FILE_NAME),
                AppConfig.InstallDef.TVCS_DSN_NAME,
                this.Session[AppConfig.Bootstrapper.DbAccount],
                this.Session[AppConfig.Bootstrapper.DbPassword]).State;

            return this.Result;
        }

        #endregion
    }
}
