// Written from its callers: the public methods of ServerDao, as SqlDaoFactory hands it out (replaceable in tests).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using Newtonsoft.Json;
using log4net;
using System.Linq;

namespace Core.Utility.BaseUtil.SqlDao.Interface
{
    public interface IServerDao : IDisposable
    {
        CMEFErrorCode GetServerList(int serverType, out Dictionary<string, ParmDictionary> serverInfos);
        CMEFErrorCode GetTMCMSDKServerInfo(ParmDictionary queryKVP, out List<ParmDictionary> tmcmSDKServerInfoList);
        CMEFErrorCode GetServerListByScanScheduleId(long scanScheduleId, TMCM_UserInfo userInfo, int productType, out Dictionary<string, ParmDictionary> serverInfos);
        CMEFErrorCode GetServerListByServerListId(int serverListId, out ParmDictionary serverInfoDic);
        CMEFErrorCode GetServerListByServerTuid(string serverTuid, out ParmDictionary serverInfoDic);
        CMEFErrorCode GetServerListByScanSummaryId(long scanSummaryId, TMCM_UserInfo userInfo, int productType, out Dictionary<string, ParmDictionary> serverInfos);
        CMEFErrorCode GetDBUTCDateTime(ref System.DateTime utcDateTime);
    }
}
