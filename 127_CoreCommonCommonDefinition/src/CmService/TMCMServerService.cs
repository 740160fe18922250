/*
 * Returns TMCM server information by forwarding to a static SDK call inside
 * IlogExtensions.TryCatchException; the wrapper itself keeps no state.
 */
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using log4net;
using Core.Common.CommonDefinition.Extensions;

namespace Core.Common.CommonDefinition.CmService
{
    public interface ITMCMServerService
    {
        TMCMInfo GetTMCMInfo();
    }

    class MyTMCMServerService: ITMCMServerService
    {
        public TMCMInfo GetTMCMInfo()
        {
            return IlogExtensions.TryCatchException(() => { return TMCMServerService.GetTMCMInfo(); });
        }
    }
}
