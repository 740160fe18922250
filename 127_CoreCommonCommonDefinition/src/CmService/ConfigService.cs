/*
 * Reads one system configuration setting through the static SDK ConfigService, with the call
 * wrapped in IlogExtensions.TryCatchException. The value always comes back typed as a string,
 * whichever property is asked for.
 */
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using log4net;
using Core.Common.CommonDefinition.Extensions;

namespace Core.Common.CommonDefinition.CmService
{
    public interface IConfigService
    {
        string GetSystemConfigurationSetting(SystemConfigurationProperty propertyName);
    }

    class MyConfigService : IConfigService
    {
        public string GetSystemConfigurationSetting(SystemConfigurationProperty propertyName)
        {
            return IlogExtensions.TryCatchException(() => { return ConfigService.GetSystemConfigurationSetting(propertyName); });
        }
    }
}
