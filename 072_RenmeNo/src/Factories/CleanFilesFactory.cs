/*
 * Removes the installed files by calling iFolder.Delete on the session's destination folder with
 * true as its second argument. It returns a fresh Adapter that carries only that call's State, not
 * the shared Result.
 */
using System;
using System.Collections.Generic;
using RenmeNo.Commons;
using RenmeNo.Configs;
using RenmeNo.Enums;
using RenmeNo.Extension;
using RenmeNo.Interfaces;
using RenmeNo.Modules;

namespace RenmeNo.Factories
{
    public class CleanFilesFactory : BaseFactoryLib, IActionUnInstall
    {
        public IFolder iFolder { get; private set; }
        public CleanFilesFactory(Action<LogLevelEx, string> log, Dictionary<string, string> session, IFolder iFolder) : base(log, session)
        {
            this.iFolder = iFolder;
        }
        Adapter IActionUnInstall.Main()
        {
            return new Adapter
            {
                State = iFolder.Delete(Session[AppConfig.Bootstrapper.DestFilePath], true).State
            };
        }
    }
}
