// The missing half of the partial StartServicesFactory (its Main), written like InstallServicesFactory:
// starts the product service through the service manager command.
using RenmeNo.Configs;
using RenmeNo.Enums;
using RenmeNo.Interfaces;
using RenmeNo.Modules;

namespace RenmeNo.Factories
{
    public partial class StartServicesFactory
    {
        Adapter IActionInstall.Main()
        {
            if (this.iExec.ServiceManager(ServiceStatus.Start.ToString(), AppConfig.InstallDef.TVCS_SERVICE_NAME).Exec.State != ResultState.Success)
            {
                return this.Result;
            }
            this.Result.State = ResultState.Success;
            return this.Result;
        }
    }
}
