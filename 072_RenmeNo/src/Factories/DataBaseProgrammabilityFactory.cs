/*
 * Prepares the product database during installation. It builds the setup-utility and SQL wrappers
 * from the injected factories and impersonates the database account when the mode is Windows. It
 * then runs a fixed chain of SQL scripts, stored-procedure calls and user-creation steps. Every
 * step reads the server, database, account, password and mode from the Session dictionary passed
 * to the base class. The first step whose State is not Success ends Main, and only a full run sets
 * Result.State to Success. iSetupUtility, iFileIO and iSql stay null until Main runs, because the
 * constructor only stores factories.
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
    /// <summary>
    /// Uilitys Class
    /// </summary>
    public class DataBaseProgrammabilityFactory : BaseFactoryLib, IActionInstall
    {
        /// <summary>
        /// Method type
        /// </summary>
        /// <param name="path">path</param>
        /// <param name="dllFilename">dllFilename</param>
        /// <param name="result">Interfaces.ISetupUtility</param>
        private Func<string, string, ISetupUtility> funcSetupUtility { get; set; }

        /// <summary>
        /// Method type
        /// </summary>
        /// <param name="setupUtility">Interfaces.ISetupUtility</param>
        /// <param name="result">Interfaces.IFile</param>
        private Func<ISetupUtility, IFile> funcfileIO { get; set; }

        /// <summary>
        /// Method type
        /// </summary>
        /// <param name="connectionstring">connectionstring</param>
        /// <param name="result">Interfaces.ISql</param>
        private Func<string, ICryptography, ISql> funcSql { get; set; }

        /// <summary>
        /// Wrapper interfaces of Kernel32
        /// </summary>
        public IFile iFileIO { get; private set; }

        /// <summary>
        /// Wrapper interfaces of SetupUtility
        /// </summary>
        public ISetupUtility iSetupUtility { get; private set; }

        /// <summary>
        /// Wrapper interfaces of Executable command
        /// </summary>
        public IExecCommand iExec { get; private set; }

        /// <summary>
        /// Wrapper interfaces of Encrypt & Decrypt
        /// </summary>
        public ICryptography iCryptography { get; private set; }

        /// <summary>
        /// Wrapper interfaces of SqlServer
        /// </summary>
        public ISql iSql { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataBaseProgrammabilityFactory"/> class. 
        /// </summary>
        /// <param name="log">Writelog</param>
        /// <param name="session">Session</param>
        /// <param name="funcSetupUtility">new instance of SetupUtility</param>
        /// <param name="funcfileIO">new instance of Kernel32</param>
        /// <param name="exec">new instance of exec</param>
        /// <param name="funcSql">new instance of Sql</param>
        public DataBaseProgrammabilityFactory(
            Action<LogLevelEx, string> log,
            Dictionary<string, string> session,
            Func<string, string, ISetupUtility> funcSetupUtility,
            Func<ISetupUtility, IFile> funcfileIO,
            IExecCommand exec,
            ICryptography iCryptography,
            Func<string, ICryptography, ISql> funcSql)
            : base(log, session)
        {
            // The constructor stores only the factory delegates, because the wrappers they build
            // depend on the install path read from Session inside Main.
            this.funcSetupUtility = funcSetupUtility;
            this.funcfileIO = funcfileIO;
            // exec and iCryptography are kept as given, while the setup utility, file and SQL
            // wrappers are rebuilt on each call of Main.
            this.iExec = exec;
            this.iCryptography = iCryptography;
            // funcSql is later given both the connection string built in Main and iCryptography.
            this.funcSql = funcSql;
        }

        /// <summary>
        /// Escapes a value placed inside a quoted SQL string literal
        /// </summary>
        /// <param name="value">value</param>
        /// <returns>escaped value</returns>
        private static string EscapeSqlLiteral(string value)
        {
            // Doubles each single quote so that a value stays inside one '...' literal; for
            // example it's becomes it''s. A null value returns null through ?., and null
            // concatenates as an empty string.
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Escapes a value placed inside a bracketed SQL identifier
        /// </summary>
        /// <param name="value">value</param>
        /// <returns>escaped value</returns>
        private static string EscapeSqlIdentifier(string value)
        {
            // Doubles each closing bracket so that a name stays inside one [...] identifier; for
            // example a]b becomes a]]b. A null value returns null.
            return value?.Replace("]", "]]");
        }

        /// <summary>
        /// Mathod for override Interface.IActionInstall
        /// </summary>
        /// <returns>Result Task</returns>
        Adapter IActionInstall.Main()
        {
            // This is the base folder for the setup utility DLL and for every script path below. A
            // Session key that is absent throws KeyNotFoundException from the Dictionary indexer
            // before any SQL runs.
            var setupUtilityDynamicPath = Path.Combine(
                this.Session[AppConfig.Bootstrapper.ExecSourcePath],
                AppConfig.InstallDef.TVCS_INSTALL_PATH);

            // Setup utility Wrapper
            this.iSetupUtility = this.funcSetupUtility(
                                    setupUtilityDynamicPath,
                                    AppConfig.InstallDef.SetupUtilityDll);

            // The file wrapper is built from the setup utility created just above, so this
            // assignment has to come after it.
            this.iFileIO = this.funcfileIO(this.iSetupUtility);

            // Enum.Parse with ignoreCase false is case-sensitive, so DbMode must match a
            // DataBaseMode name exactly or an ArgumentException ends Main before any database
            // work.
            this.iSql = this.funcSql(
                            Commons.Utility.GeneralSqlConnectionString(
                                                    this.Session[AppConfig.Bootstrapper.DbServer],
                                                    this.Session[AppConfig.Bootstrapper.DbDatabase],
                                                    this.Session[AppConfig.Bootstrapper.DbAccount],
                                                    this.Session[AppConfig.Bootstrapper.DbPassword],
                                                    (DataBaseMode)Enum.Parse(typeof(DataBaseMode), this.Session[AppConfig.Bootstrapper.DbMode], false)),
                            this.iCryptography);

            // if WindowsAuthentication
            ImpersonateUser.SafeTokenHandle safeTokenHandle = null;
            // This string comparison is case-sensitive as well. Any DbMode other than exactly
            // "Windows" skips impersonation and is passed as false to the SQLExecutor calls.
            var isWindowsAuthentication = this.Session[AppConfig.Bootstrapper.DbMode] == "Windows";
            if (isWindowsAuthentication)
            {
                // Builds a token from the database account's own name and password, so that the
                // steps inside the using block run as that Windows user.
                safeTokenHandle = ImpersonateUser.GetImpersonatedHandle(
                                                            this.Session[AppConfig.Bootstrapper.DbAccount],
                                                            this.Session[AppConfig.Bootstrapper.DbPassword]);
            }

            // WindowsIdentity.Impersonate switches the thread to the token's user, and disposing
            // the returned context reverts it. A using block accepts null, so SQL authentication
            // simply runs unimpersonated. Every early return below still reverts, because Dispose
            // runs when the block is left.
            using (var newId = safeTokenHandle != null ? WindowsIdentity.Impersonate(safeTokenHandle.DangerousGetHandle()) : null)
            {
                // Runs in master through the fixed DSN and sets the target database to the SIMPLE
                // recovery model. The database name is bracket-escaped because it is concatenated
                // into the statement.
                var userTableRes = this.iSetupUtility.ExecuteSQL(
                                            "use master; ALTER DATABASE [" + EscapeSqlIdentifier(this.Session[AppConfig.Bootstrapper.DbDatabase]) + "] SET RECOVERY SIMPLE;",
                                            AppConfig.InstallDef.TVCS_DSN_NAME,
                                            this.Session[AppConfig.Bootstrapper.DbAccount],
                                            this.Session[AppConfig.Bootstrapper.DbPassword]);
                // The same rule holds for each check that follows: a failed step returns at once
                // and no later step is attempted.
                if (userTableRes.State != ResultState.Success)
                {
                    // this.Result is returned without its State being changed here, so only the
                    // assignment after the block marks success.
                    return this.Result;
                }

                // Runs the default-constraint script from the Setup folder through the DSN, using
                // the database account credentials.
                var initSQL = this.iSetupUtility.initSQL(
                                            Path.Combine(setupUtilityDynamicPath, "Setup", AppConfig.InstallDef.AddDefaultConstraint),
                                            AppConfig.InstallDef.TVCS_DSN_NAME,
                                            this.Session[AppConfig.Bootstrapper.DbAccount],
                                            this.Session[AppConfig.Bootstrapper.DbPassword]);
                if (initSQL.State != ResultState.Success)
                {
                    // This return also stops InitTable and all stored-procedure scripts.
                    return this.Result;
                }

                // InitTable and the UTC-offset update take only the DSN and the credentials. Both
                // run after the constraint script and before the stored-procedure scripts.
                var initTable = this.iSetupUtility.InitTable(
                                            AppConfig.InstallDef.TVCS_DSN_NAME,
                                            this.Session[AppConfig.Bootstrapper.DbAccount],
                                            this.Session[AppConfig.Bootstrapper.DbPassword]);
                if (initTable.State != ResultState.Success)
                {
                    return this.Result;
                }

                // Updates the UTC offset in the system configuration data through the same DSN.
                var updateUTC = this.iSetupUtility.UpdateUTCTimeOffsetInSystemConfigure(
                                            AppConfig.InstallDef.TVCS_DSN_NAME,
                                            this.Session[AppConfig.Bootstrapper.DbAccount],
                                            this.Session[AppConfig.Bootstrapper.DbPassword]);
                if (updateUTC.State != ResultState.Success)
                {
                    return this.Result;
                }

                // Runs the SPList script list from the Setup folder, passing the MSSQL folder and
                // SQLUDTypeMapping.csv. Unlike the ExecuteSQL steps, SQLExecutor gets the server
                // and database names directly instead of the DSN, together with the
                // Windows-authentication flag.
                var createProcedureRes = this.iExec.SQLExecutor(
                                            setupUtilityDynamicPath,
                                            Path.Combine(setupUtilityDynamicPath, "Setup", AppConfig.InstallDef.SPList),
                                            Path.Combine(setupUtilityDynamicPath, "MSSQL"),
                                            Path.Combine(setupUtilityDynamicPath, "Setup", "SQLUDTypeMapping.csv"),
                                            this.Session[AppConfig.Bootstrapper.DbServer],
                                            this.Session[AppConfig.Bootstrapper.DbDatabase],
                                            this.Session[AppConfig.Bootstrapper.DbAccount],
                                            this.Session[AppConfig.Bootstrapper.DbPassword],
                                            this.Session[AppConfig.Bootstrapper.DbMode] == "Windows");

                // SQLExecutor returns an object whose Exec member carries the State. The
                // setup-utility calls instead expose State directly.
                if (createProcedureRes.Exec.State != ResultState.Success)
                {
                    return this.Result;
                }

                // This second list run uses the DDM script list and passes an empty string where
                // the previous call passed the type-mapping CSV.
                var addStoreProcedureRes = this.iExec.SQLExecutor(
                                            setupUtilityDynamicPath,
                                            Path.Combine(setupUtilityDynamicPath, "Setup", AppConfig.InstallDef.SPList_DDM_Txt),
                                            Path.Combine(setupUtilityDynamicPath, "MSSQL"),
                                            string.Empty,
                                            this.Session[AppConfig.Bootstrapper.DbServer],
                                            this.Session[AppConfig.Bootstrapper.DbDatabase],
                                            this.Session[AppConfig.Bootstrapper.DbAccount],
                                            this.Session[AppConfig.Bootstrapper.DbPassword],
                                            this.Session[AppConfig.Bootstrapper.DbMode] == "Windows");

                if (addStoreProcedureRes.Exec.State != ResultState.Success)
                {
                    return this.Result;
                }

                // Uses the shorter SQLExecutor overload with one script path under the MSSQL type
                // folder. It passes the isWindowsAuthentication flag computed earlier, which gives
                // the same value as the inline comparisons above.
                var initSqlRes = this.iExec.SQLExecutor(
                                    setupUtilityDynamicPath,
                                    Path.Combine(setupUtilityDynamicPath, AppConfig.InstallDef.DB_TYPE_MSSQL, AppConfig.InstallDef.InitSql),
                                    this.Session[AppConfig.Bootstrapper.DbServer],
                                    this.Session[AppConfig.Bootstrapper.DbDatabase],
                                    this.Session[AppConfig.Bootstrapper.DbAccount],
                                    this.Session[AppConfig.Bootstrapper.DbPassword],
                                    isWindowsAuthentication);

                if (initSqlRes.Exec.State != ResultState.Success)
                {
                    return this.Result;
                }

                // recount tree
                var recountTreeRes = this.iSetupUtility.ExecuteSQL(
                                            "EXEC [dbo].[sp_aclRecountTree];",
                                            AppConfig.InstallDef.TVCS_DSN_NAME,
                                            this.Session[AppConfig.Bootstrapper.DbAccount],
                                            this.Session[AppConfig.Bootstrapper.DbPassword]);
                // sp_aclRecountTree is executed only after every script step above has succeeded.
                if (recountTreeRes.State != ResultState.Success)
                {
                    return this.Result;
                }

                // update sp_sync_EntityInfo_to_server
                var val = this.iSetupUtility.initSQL(
                                            Path.Combine(
                                                setupUtilityDynamicPath,
                                                "Setup",
                                                AppConfig.InstallDef.SyncEntityInfoToServerList),
                                            AppConfig.InstallDef.TVCS_DSN_NAME,
                                            this.Session[AppConfig.Bootstrapper.DbAccount],
                                            this.Session[AppConfig.Bootstrapper.DbPassword]);

                // The sync-entity list is the last script run before user creation begins.
                if (val.State != ResultState.Success)
                {
                    return this.Result;
                }

                // get md5 code 
                var md5Res = this.iSetupUtility.GetMD5Hash(this.Session[AppConfig.Bootstrapper.SuperUserPwd]);
                // md5Res.Outstring is used twice: as the password argument of sp_InsertNewUser and
                // as the input to SuperUserPwdEncrypt.
                if (md5Res.State != ResultState.Success)
                {
                    return this.Result;
                }

                // create superuser
                var newUserRes = this.iSetupUtility.ExecuteSQL(
                                            $"EXEC [dbo].[sp_InsertNewUser] '{EscapeSqlLiteral(this.Session[AppConfig.Bootstrapper.SuperUserId])}',1,1,'{EscapeSqlLiteral(this.Session[AppConfig.Bootstrapper.SuperUserFullName])}','','','',"
                                             + $"'{EscapeSqlLiteral(md5Res.Outstring)}','{EscapeSqlLiteral(this.Session[AppConfig.Bootstrapper.SuperUserMail])}','','','','',1",
                                            AppConfig.InstallDef.TVCS_DSN_NAME,
                                            this.Session[AppConfig.Bootstrapper.DbAccount],
                                            this.Session[AppConfig.Bootstrapper.DbPassword]);
                // In the insert above, the user id, full name, hash and mail are embedded as
                // quoted literals escaped by EscapeSqlLiteral. The other positional arguments are
                // fixed.
                if (newUserRes.State != ResultState.Success)
                {
                    return this.Result;
                }

                // Encrypt superuser
                var encrypt = this.iSql.SuperUserPwdEncrypt(md5Res.Outstring, AppConfig.ClientSide.TRENDEncryptKey);

                // SuperUserPwdEncrypt goes through the ISql wrapper built from the connection
                // string, not the DSN. It receives the hash from md5Res and a key from
                // AppConfig.ClientSide.
                if (encrypt.State != ResultState.Success)
                {
                    return this.Result;
                }

                // Puts the super user in the _SuperUsers role. The id is escaped the same way as
                // in the insert, so both calls name the same user.
                var insertRoleRes = this.iSetupUtility.ExecuteSQL($"EXEC [dbo].[sp_InsertUserInRole] '{EscapeSqlLiteral(this.Session[AppConfig.Bootstrapper.SuperUserId])}','_SuperUsers'",
                                                                AppConfig.InstallDef.TVCS_DSN_NAME,
                                                                this.Session[AppConfig.Bootstrapper.DbAccount],
                                                                this.Session[AppConfig.Bootstrapper.DbPassword]);

                if (insertRoleRes.State != ResultState.Success)
                {
                    return this.Result;
                }

                // initRelation receives SuperUserId without EscapeSqlLiteral.
                var initRelationRes = this.iSetupUtility.initRelation(
                                                this.Session[AppConfig.Bootstrapper.SuperUserId],
                                                AppConfig.InstallDef.TVCS_DSN_NAME,
                                                 this.Session[AppConfig.Bootstrapper.DbAccount],
                                                this.Session[AppConfig.Bootstrapper.DbPassword]);

                if (initRelationRes.State != ResultState.Success)
                {
                    // A failure here leaves the super user inserted and in its role, but not
                    // initiated.
                    return this.Result;
                }

                // sp_InitiateSuperUser is the last super-user call, following the insert, role and
                // relation steps.
                var initUserRes = this.iSetupUtility.ExecuteSQL(
                                            $"EXEC [dbo].[sp_InitiateSuperUser] '{EscapeSqlLiteral(this.Session[AppConfig.Bootstrapper.SuperUserId])}'",
                                            AppConfig.InstallDef.TVCS_DSN_NAME,
                                            this.Session[AppConfig.Bootstrapper.DbAccount],
                                            this.Session[AppConfig.Bootstrapper.DbPassword]);
                if (initUserRes.State != ResultState.Success)
                {
                    return this.Result;
                }

                // create system user
                var systemUserRes = this.iSetupUtility.ExecuteSQL(
                                            "EXEC [dbo].[sp_InsertNewUser] 'System', 1, 2, 'System', '', '', '', NULL,'','','','','',1",
                                            AppConfig.InstallDef.TVCS_DSN_NAME,
                                            this.Session[AppConfig.Bootstrapper.DbAccount],
                                            this.Session[AppConfig.Bootstrapper.DbPassword]);
                // The System user insert passes 2 instead of 1 as its third argument and NULL
                // where the super user passes a hash. No Session value is embedded, so no escaping
                // is needed.
                if (systemUserRes.State != ResultState.Success)
                {
                    return this.Result;
                }

                // System is placed in the Administrators role, not _SuperUsers.
                var systemInRoleRes = this.iSetupUtility.ExecuteSQL(
                                            "EXEC [dbo].[sp_InsertUserInRole] 'System','Administrators'",
                                            AppConfig.InstallDef.TVCS_DSN_NAME,
                                            this.Session[AppConfig.Bootstrapper.DbAccount],
                                            this.Session[AppConfig.Bootstrapper.DbPassword]);
                if (systemInRoleRes.State != ResultState.Success)
                {
                    return this.Result;
                }

                // System then goes through sp_InitiateSuperUser in the same way as the super user.
                var systemInitSuperRes = this.iSetupUtility.ExecuteSQL(
                                                "EXEC [dbo].[sp_InitiateSuperUser] 'System'",
                                                AppConfig.InstallDef.TVCS_DSN_NAME,
                                                this.Session[AppConfig.Bootstrapper.DbAccount],
                                                this.Session[AppConfig.Bootstrapper.DbPassword]);
                if (systemInitSuperRes.State != ResultState.Success)
                {
                    return this.Result;
                }

                // InitMCPAgentGuid also receives the setup path, unlike the other setup-utility
                // calls, which take only the DSN and the credentials.
                var mcpRes = this.iSetupUtility.InitMCPAgentGuid(
                                                    AppConfig.InstallDef.TVCS_DSN_NAME,
                                                    this.Session[AppConfig.Bootstrapper.DbAccount],
                                                    this.Session[AppConfig.Bootstrapper.DbPassword],
                                                    setupUtilityDynamicPath);
                if (mcpRes.State != ResultState.Success)
                {
                    return this.Result;
                }
            }

            // Reached only after every step has succeeded and the impersonation context has been
            // disposed.
            this.Result.State = ResultState.Success;
            return this.Result;
        }
    }
}
