/*
 * Drops the product database on uninstall. Main builds a connection string from the server,
 * database, account, password and mode in Session, creates ISql through the injected factory, and
 * returns the adapter from dropping the database named in Session.
 */
using System;
using System.Collections.Generic;
using RenmeNo.Commons;
using RenmeNo.Configs;
using RenmeNo.Enums;
using RenmeNo.Interfaces;

namespace RenmeNo.Factories
{
    public class RemoveDataBaseFactory : BaseFactoryLib, IActionUnInstall
    {
        private Func<string, ISql> funcSql { get; set; }

        public ISql iSql { get; private set; }

        public RemoveDataBaseFactory(Action<LogLevelEx, string> log, Dictionary<string, string> session, Func<string, ISql> funcSql) : base(log, session)
        {
            this.funcSql = funcSql;
        }

        Modules.Adapter IActionUnInstall.Main()
        {
            // DbMode must match a DataBaseMode name exactly; Enum.Parse with ignoreCase false
            // throws otherwise.
            iSql = funcSql(Utility.GeneralSqlConnectionString(
                    Session[AppConfig.Bootstrapper.DbServer],
                    Session[AppConfig.Bootstrapper.DbDatabase],
                    Session[AppConfig.Bootstrapper.DbAccount],
                    Session[AppConfig.Bootstrapper.DbPassword],
                    (DataBaseMode)Enum.Parse(typeof(DataBaseMode), Session[AppConfig.Bootstrapper.DbMode], false)));

            return iSql.DropDataBase(Session[AppConfig.Bootstrapper.DbDatabase]);
        }
    }
}
