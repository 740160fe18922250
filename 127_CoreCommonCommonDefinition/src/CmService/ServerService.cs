/*
 * Finds server GUIDs for a product and plugin, and server details for a GUID array, through one
 * SDK ServerService per wrapper. Each call runs inside IlogExtensions.TryCatchException.
 */
using System.Collections.Generic;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using log4net;
using Core.Common.CommonDefinition.Extensions;

namespace Core.Common.CommonDefinition.CmService
{
    public interface IServerService
    {
        string[] GetServerGuidListByProductID(string strProductID, string strPluginID, bool bWithRBAC = true);
        /// <summary>
        /// Calls made through IServerService use the defaults declared here, not those on
        /// MyServerService. Changing the defaults on only one side would alter only the calls typed
        /// against that side.
        /// </summary>
        List<TMCMServerEntity> GetServerInfoByGuid(string[] ServerGuidList, bool isWithPassword = false, bool bNeedSSO = true);
    }

    class MyServerService : IServerService
    {
        private readonly ServerService serverService = new ServerService();

        public string[] GetServerGuidListByProductID(string strProductID, string strPluginID, bool bWithRBAC = true)
        {
            return IlogExtensions.TryCatchException(() => { return serverService.GetServerGuidListByProductID(strProductID, strPluginID, bWithRBAC); });
        }

        public List<TMCMServerEntity> GetServerInfoByGuid(string[] ServerGuidList, bool isWithPassword = false, bool bNeedSSO = true)
        {
            return IlogExtensions.TryCatchException(() => { return serverService.GetServerInfoByGuid(ServerGuidList, isWithPassword, bNeedSSO); });
        }
    }
}
