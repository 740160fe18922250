using Core.Common.CommonDefinition.Entity;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Utility.CommandUtil.Util.Interface
{
    /// <summary>
    /// IServerAliveInfoUtil : util interface for format manipulation and processing with ServerAliveInfoUtil
    /// </summary>
    public interface IServerAliveInfoUtil
    {
        /// <summary>
        /// Builds the cached form of a server entity, using alive info taken from
        /// serverTuid2ServerAliveInfoDic.
        /// </summary>
        TMCMServerEntity GetServerEntity4Cache(TMCMServerEntity tmcmServerEntity, ParmDictionary serverTuid2ServerAliveInfoDic);
        /// <summary>
        /// Get non duplicated failed server alive information list in ServerAliveInfoCache.
        /// <para>1) getFailedServerAliveInfo : duplicated data handling at serverAliveInfoDic.serverTuid</para>
        /// </summary>
        CMEFErrorCode GetFailedServerAliveInfo(out MyDictionary<string, ParmDictionary> serverTuid2ServerAliveInfoDic);

        /// <summary>
        /// Looks up the alive info for one server. Check the returned error code before reading
        /// serverAliveInfoDic.
        /// </summary>
        CMEFErrorCode GetServerAliveInfoDic(string serverTuid, out ParmDictionary serverAliveInfoDic);

        /// <summary>
        /// @DataHandlingCondition (alive or unalive status is changed)
        /// 
        /// When aliveStatus is changed 
        /// should update status, lastSucceedDateTime or lasttimeoutDateTime below two status.
        /// <para>1) update inMemeoryCahce</para>
        /// <para>2) update dbCache</para>
        /// </summary>
        void SetServerAliveStatus(string serverTuid, bool aliveStatus, ParmDictionary parms, string errorResponse = "");

        /// <summary>
        /// @DataHandlingCondition (alive or unalive status is changed)
        /// When ssoStatus is changed 
        /// should update status, lastSucceedDateTime or lasttimeoutDateTime below two status.
        /// <para>1) update inMemeoryCahce</para>
        /// <para>2) update dbCache</para>
        /// </summary>
        void SetServerSsoStatus(string serverTuid, bool ssoStatus, ParmDictionary parms);
        /// <summary>
        /// Reports whether a URL is meant for a managed server and returns the URL with the server
        /// marker removed.
        /// </summary>
        bool IsRequest2ServerByUrl(string url, out string originalUrl);
        /// <summary>
        /// Entity-aware form of IsRequest2ServerByUrl. When the request should not go out,
        /// errorResponse carries the reply to return instead.
        /// </summary>
        bool IsRequest2Server(TMCMServerEntity server, string url, out string originalUrl, out JObject errorResponse);
        /// <summary>
        /// Returns the marker that IsRequest2ServerByUrl looks for in a URL.
        /// </summary>
        string GetRequest2ServerSymbol4Url();
        /// <summary>
        /// True when the server is in the failed-alive cache. errorResponse then holds the reply to
        /// return.
        /// </summary>
        bool IsTMCMServerEntityInFailedCache(TMCMServerEntity server, out JObject errorResponse);
        /// <summary>
        /// Removes alive info for the listed servers, for example when unregistered servers are
        /// purged.
        /// </summary>
        CMEFErrorCode PurgeServerAliveInfoByServerTuidList(List<string> serverTuidList);
    }
}
