using System.Collections.Generic;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Common.CommonDefinition.CmService
{
    /// <summary>
    /// Reads console server records; callers first resolve GUIDs by product and plugin, then fetch
    /// full entities for those GUIDs.
    /// </summary>
    public interface IServerService
    {
        /// <summary>  
        ///  Get server guid list by the plugin id which is needed (Only Standard data)
        /// </summary>
        string[] GetServerGuidListByProductID(string strProductID, string strPluginID, bool bWithRBAC = true);
        
        /// <summary>  
        ///  Get the server info by the ServerGuid list which is needed (With all data)
        /// </summary>
        List<TMCMServerEntity> GetServerInfoByGuid(string[] ServerGuidList, bool isWithPassword = false, bool bNeedSSO = true);
    }
}
