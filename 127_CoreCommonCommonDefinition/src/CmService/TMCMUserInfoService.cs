/*
 * Looks up a TMCM user by GUID string through one SDK TMCMUserInfoService created per wrapper,
 * with the call inside IlogExtensions.TryCatchException. No lookup result is cached here.
 */
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using log4net;
using Core.Common.CommonDefinition.Extensions;

namespace Core.Common.CommonDefinition.CmService
{
    public interface ITMCMUserInfoService
    {
        TMCM_UserInfo GetTMCMUserByGuid(string strGuid);
    }

    class MyTMCMUserInfoService : ITMCMUserInfoService
    {
        private readonly TMCMUserInfoService tmcmUserInfoService = new TMCMUserInfoService();

        public TMCM_UserInfo GetTMCMUserByGuid(string strGuid)
        {
            return IlogExtensions.TryCatchException(() => { return tmcmUserInfoService.GetTMCMUserByGuid(strGuid); });
        }
    }
}
