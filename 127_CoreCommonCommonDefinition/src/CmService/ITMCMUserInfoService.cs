using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Common.CommonDefinition.CmService
{
    /// <summary>
    /// Looks up a console user record by the user's GUID string.
    /// </summary>
    public interface ITMCMUserInfoService
    {
        /// <summary>  
        ///  Get the user's info by the user guid which is needed
        /// </summary>
        TMCM_UserInfo GetTMCMUserByGuid(string strGuid);
    }
}
