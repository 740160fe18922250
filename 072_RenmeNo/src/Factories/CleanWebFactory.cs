/*
 * Undoes the IIS setup for the session's web site. It clears the ISAPI/CGI restriction for one
 * extension name, then removes the web app and download virtual directories along with the
 * application pool. It returns the result of that removal.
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
    public class CleanWebFactory : BaseFactoryLib, IActionUnInstall
    {
        private Func<string, IWeb> funcWeb { get; set; }
        public CleanWebFactory(Action<LogLevelEx, string> log, Dictionary<string, string> session, Func<string, IWeb> funcWeb) : base(log, session)
        {
            this.funcWeb = funcWeb;
        }
        Adapter IActionUnInstall.Main()
        {
            // now remove isapi_restriction
            funcWeb.Invoke(Session[AppConfig.Bootstrapper.WebSite])
            .ClearIsapiCgiRestriction(AppConfig.InstallDef.TMCM_CGI_EXT_NAME);

            return funcWeb.Invoke(Session[AppConfig.Bootstrapper.WebSite])
            .RemoveVirtualDir(AppConfig.InstallDef.WEBAPP_VIR_DIR_NAME,AppConfig.InstallDef.TMCM_APPLICATION_POOL_NAME
                , AppConfig.InstallDef.TVCS2_VIR_DIR_NAME , AppConfig.InstallDef.TVCS1_VIR_DIR_NAME , AppConfig.InstallDef.TVCS_DOWNLOAD_VIR_DIR_NAME);
        }
    }
}
