/*
 * Declares server lookups that return TMCMServerEntity lists or ParmDictionary records by server
 * tuid, server list id, scan summary id or scan schedule id, with optional flags for RBAC, SSO,
 * passwords and Windows-only results. Methods that accept a TMCM_UserInfo default it to null.
 */
using Core.Common.CommonDefinition.Entity;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using System;
using System.Collections.Generic;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Utility.CommandUtil.Util.Interface
{
    public interface IServerUtil
    {
        List<TMCMServerEntity> GetWinServerEntityListWithStatusCheckingWithFilter(List<string> queryServerTuidList, ParmDictionary parms, bool isFilter, bool withRBAC = true, bool bNeedSSO = true, TMCM_UserInfo userInfo = null);
        /// <summary>
        /// The third bool here is withRBAC, while the overload below takes includeOnlySupportServer
        /// in that position; named arguments make clear which one a call means.
        /// </summary>
        List<TMCMServerEntity> GetWinServerEntityListWithStatusChecking(List<string> specifiedServerTuidList, ParmDictionary parms, bool withRBAC = true, bool bNeedSSO = true, TMCM_UserInfo userInfo = null);
        List<TMCMServerEntity> GetWinServerEntityListWithStatusChecking(List<string> specifiedServerTuidList, ParmDictionary parms, bool includeOnlySupportServer, bool includeHasExceptionServer = false);
        List<TMCMServerEntity> GetMacAndWinServerEntityListWithStatusChecking(List<string> specifiedServerTuidList, ParmDictionary parms, bool withRBAC = true, bool bNeedSSO = true, TMCM_UserInfo userInfo = null, bool isOnlyGetWinServerEntityList = false);
        List<TMCMServerEntity> GetServerListOfMacNWin(ParmDictionary parms, bool withRBAC = true, bool isWithPassword = false, bool bNeedSSO = true, bool isOnlyWin = false);
        List<TMCMServerEntity> GetServerInfoByGuidWithCache(string[] serverTuidList, ParmDictionary parms, bool isWithPassword = false, bool bNeedSSO = true);
        ParmDictionary GetServerListByServerListId(int serverListId);
        ParmDictionary GetServerListByServerTuid(string serverTuid);
        /// <summary>
        /// Results are keyed by string, and productTypeId defaults to ProductType.Win cast to int,
        /// so any other product type must be passed explicitly.
        /// </summary>
        Dictionary<string, ParmDictionary> GetServerListByScanSummaryId(Int64 scanSummaryId, TMCM_UserInfo userInfo, int productTypeId = (int)ProductType.Win);
        Dictionary<string, ParmDictionary> GetServerListByScanScheduleId(Int64 scanScheduleId, TMCM_UserInfo userInfo, int productTypeId = (int)ProductType.Win);

        DateTime GetUTCDateTime();
        /// <summary>
        /// Both methods return an error code and hand the server info list back through the out
        /// parameter.
        /// </summary>
        CMEFErrorCode GetWinAndMacTMCMSDKServerInfo(out List<ParmDictionary> tmcmSDKServerInfoList);
        CMEFErrorCode GetWinTMCMSDKServerInfo(out List<ParmDictionary> tmcmSDKServerInfoList);

        MyDictionary<string, string> GetMacSrvTuid2WinSrvTuidDic();
        bool IsSsoFailed(TMCMServerEntity server);
        /// <summary>
        /// Because serverTuidList is passed by ref, the implementation can replace the caller's
        /// array, so read the variable again after the call.
        /// </summary>
        void ServerListFilterBySpecifiedServerTuidList(ref string[] serverTuidList, List<string> specifiedServerTuidList);
    }
}
