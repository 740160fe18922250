/*
 * Looks up endpoints through one SDK EndpointService kept per wrapper, with each call run inside
 * IlogExtensions.TryCatchException. The optional user defaults to null in both the interface and
 * the class, and is passed through as given.
 */
using System.Collections.Generic;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using log4net;
using Core.Common.CommonDefinition.Extensions;

namespace Core.Common.CommonDefinition.CmService
{
    public interface IEndpointService
    {
        /// <summary>
        /// Calls made through IEndpointService, as CmServiceFactory callers make them, take their
        /// defaults from this declaration. Keep these defaults equal to the ones on
        /// MyEndpointService.
        /// </summary>
        List<EndpointInfo> GetEndpointInfoByGuidList(List<EndpointEntity> GuidList, int iProductType, int iProductPluginID, TMCM_UserInfo user = null);
        List<EndpointEntity> GetEndpointsByGuid(string parentGuid, TMCM_UserInfo user = null);
    }

    class MyEndpointService : IEndpointService
    {
        private readonly EndpointService endpointService = new EndpointService();

        public List<EndpointInfo> GetEndpointInfoByGuidList(List<EndpointEntity> GuidList, int iProductType, int iProductPluginID, TMCM_UserInfo user = null)
        {
            return IlogExtensions.TryCatchException(() => { return endpointService.GetEndpointInfoByGuidList(GuidList, iProductType, iProductPluginID, user); });
        }

        public List<EndpointEntity> GetEndpointsByGuid(string parentGuid, TMCM_UserInfo user = null)
        {
            return IlogExtensions.TryCatchException(() => { return endpointService.GetEndpointsByGuid(parentGuid, user); });
        }
    }
}
