/*
 * Converts identifiers between GUID and TUID string forms by forwarding to static SDK methods
 * inside IlogExtensions.TryCatchException. The wrapper holds no state.
 */
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services;
using log4net;
using Core.Common.CommonDefinition.Extensions;

namespace Core.Common.CommonDefinition.CmService
{
    public interface ICommonUtilityService
    {
        /// <summary>
        /// Input and output are both plain strings; no format check happens at this layer.
        /// </summary>
        string GUIDConvertToTUID(string strGUID);
        string TUIDConvertToGUID(string strTUID);
    }

    class MyCommonUtilityService : ICommonUtilityService
    {

        public string GUIDConvertToTUID(string strGUID)
        {
            return IlogExtensions.TryCatchException(() => { return CommonUtilityService.GUIDConvertToTUID(strGUID); });
        }

        public string TUIDConvertToGUID(string strTUID)
        {
            return IlogExtensions.TryCatchException(() => { return CommonUtilityService.TUIDConvertToGUID(strTUID); });
        }
    }
}
