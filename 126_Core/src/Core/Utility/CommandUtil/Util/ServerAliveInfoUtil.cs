/*
 * Keeps per-server alive and SSO status in the database and uses it to decide whether a request
 * may go to a server. Status changes are written as single rows through a data table and
 * ServerAliveInfoDao, and failed entries are read back as a dictionary keyed by server TUID.
 * GetServerEntity4Cache stores one server's info as JSON in the entity's Others. IsRequest2Server
 * then reads that JSON unless the URL carries the Request2Server- marker. Each database method
 * opens its own DAO and disposes it before returning.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;

using Core.Utility.BaseUtil.SqlDao;
using Core.Utility.CommandUtil.MyDataTable;
using Core.Utility.CommandUtil.Util.Interface;
using log4net;
using CommandUtil.Json;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Utility.CommandUtil.Util
{
    using CommonDefinition;
    using Core.Common.CommonDefinition.Entity;
    using CommonDefinition.Interface;
    using Core.Common.CommonDefinition.Log;

    public class ServerAliveInfoUtil : IServerAliveInfoUtil
    {
        #region Variable Definition

        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");

        private const string CATEGORY = "/Utility/CommandUtil/ServerAliveInfoUtil/ServerAliveInfo/";
        private const string KEY_ENABLE_SERVER_ALIVE_INFO_CACHE = "EnableServerAliveInfoCache";
        /// <summary>
        /// Read once per instance from the default config with "True" as the fallback, so the
        /// failed-server cache stays on unless the setting turns it off.
        /// </summary>
        private readonly bool m_defaultEnableServerAliveInfoCache = System.Convert.ToBoolean(CommandUtilFactory.CreateConfigUtil().GetDefaultConfig(CATEGORY, KEY_ENABLE_SERVER_ALIVE_INFO_CACHE, System.Convert.ToString(true)));
        private readonly string REQUEST_2_SERVER_SYMBOL_4_URL = "Request2Server-";
        private readonly IJsonHelper m_jsonHelper = CommonDefinationFactory.CreateJsonHelper();
        #endregion
        /// <summary>
        /// Overwrites Others and returns the same instance; IsTMCMServerEntityInFailedCache later
        /// parses this string for the AliveStatus, SsoStatus and ErrorResponse keys.
        /// </summary>
        public TMCMServerEntity GetServerEntity4Cache(TMCMServerEntity tmcmServerEntity, ParmDictionary serverTuid2ServerAliveInfoDic)
        {
            tmcmServerEntity.Others = new TMCMServerEntityOthersJson(serverTuid2ServerAliveInfoDic).Serialize2String();
            return tmcmServerEntity;
        }

        public CMEFErrorCode GetFailedServerAliveInfo(out MyDictionary<string, ParmDictionary> serverTuid2ServerAliveInfoDic)
        {
            m_log.Debug(">>");
            CMEFErrorCode result = CMEFErrorCode.Error_Unknown;
            serverTuid2ServerAliveInfoDic = new MyDictionary<string, ParmDictionary>();

            // With the cache off the caller gets Error_Unknown and the empty dictionary, and no
            // query runs.
            if (!m_defaultEnableServerAliveInfoCache)
                return result;

            using (ServerAliveInfoDao dao = new ServerAliveInfoDao())
            {
                ParmDictionary cond = new ParmDictionary();
                cond.SetShort("AliveStatus", (short)0);
                cond.SetShort("SsoStatus", (short)0);
                result = dao.GetServerAliveInfoListByQueryKVP(cond, out serverTuid2ServerAliveInfoDic);
                return result;
            }
        }

        public CMEFErrorCode GetServerAliveInfoDic(string serverTuid, out ParmDictionary serverAliveInfoDic)
        {
            m_log.Debug(">>");
            serverAliveInfoDic = new ParmDictionary();
            using (ServerAliveInfoDao dao = new ServerAliveInfoDao())
            {
                ParmDictionary cond = new ParmDictionary();
                cond.SetString("ServerTuid", serverTuid);
                CMEFErrorCode result = dao.GetServerAliveInfoListByQueryKVP(cond, out MyDictionary<string, ParmDictionary> serverAliveInfoDicAll);
                // The query result is keyed by lower-case TUID, so the input is lowered before the
                // lookup.
                serverAliveInfoDic = serverAliveInfoDicAll[serverTuid.ToLower()]; // TModel use lower case.
                return result;
            }
        }

        public void SetServerAliveStatus(string serverTuid, bool aliveStatus, ParmDictionary parms, string errorResponse = "")
        {
            m_log.Debug(">>");
            using (ServerAliveInfoDao dao = new ServerAliveInfoDao())
            using (ServerAliveInfoDataTable dt = new ServerAliveInfoDataTable())
            {
                ParmDictionary cond = new ParmDictionary();
                // These flags tell the DAO which status column is updated; a null or empty
                // errorResponse sets HasErrorResponse false. Failures are only logged, never
                // returned.
                cond.SetBool("IsAliveStatusUpdate", true);
                cond.SetBool("HasErrorResponse", !string.IsNullOrEmpty(errorResponse));
                dt.AddRowAliveStatus(serverTuid, aliveStatus, parms, errorResponse);
                if (CMEFErrorResult.IsFailed(dao.UpdateServerAliveStatus(dt.Table, cond)))
                {
                    m_log.Warn("<< Cannot update server alive status.");
                }
            }
        }

        public void SetServerSsoStatus(string serverTuid, bool ssoStatus, ParmDictionary parms)
        {
            m_log.Debug(">>");
            using (ServerAliveInfoDao dao = new ServerAliveInfoDao())
            using (ServerAliveInfoDataTable dt = new ServerAliveInfoDataTable())
            {
                ParmDictionary cond = new ParmDictionary();
                cond.SetBool("IsSsoStatusUpdate", true);
                cond.SetBool("HasErrorResponse", true);
                dt.AddRowSsoStatus(serverTuid, ssoStatus, parms, null);
                // As with the alive update, a failed write is only logged and the caller is not
                // told.
                if (CMEFErrorResult.IsFailed(dao.UpdateServerAliveStatus(dt.Table, cond)))
                {
                    m_log.Warn("<< Cannot update server alive status.");
                }
            }
        }

        public CMEFErrorCode PurgeServerAliveInfoByServerTuidList(List<string> serverTuidList)
        {
            m_log.Debug(">>");

            using (ServerGuidDataTable serverGuidDataTable = new ServerGuidDataTable())
            using (ServerAliveInfoDao dao = new ServerAliveInfoDao())
            {
                // All TUIDs go to the DAO together in one table, so the whole list is purged in a
                // single call.
                serverGuidDataTable.AddRows(serverTuidList);
                CMEFErrorCode result = dao.PurgeServerAliveInfoByServerTuidList(serverGuidDataTable.Table);
                if (CMEFErrorResult.IsFailed(result))
                {
                    m_log.Error("<< Cannot purge server alive info by server TUID list.");
                }
                return result;
            }
        }

        public bool IsRequest2ServerByUrl(string url, out string originalUrl)
        {
            bool result = false;
            originalUrl = url;

            // The marker may appear anywhere and every occurrence is removed, e.g.
            // Request2Server-/api/status becomes /api/status; otherwise originalUrl stays equal to
            // the input, null included.
            if (null != url && "" != url && -1 != url.IndexOf(GetRequest2ServerSymbol4Url()))
            {
                result = true;
                originalUrl = url.Replace(GetRequest2ServerSymbol4Url(), "");
            }
            return result;
        }

        public bool IsRequest2Server(TMCMServerEntity server, string url, out string originalUrl, out JObject errorResponse)
        {
            errorResponse = new JObject();
            originalUrl = url;

            // A marked URL skips the failed cache. An unmarked one is refused (false) only when
            // the cache holds the server as failed, with its stored error response; any other
            // server is allowed.
            if (IsRequest2ServerByUrl(url, out originalUrl))
            {
                return true;
            }

            if (IsTMCMServerEntityInFailedCache(server, out errorResponse))
            {
                return false;
            }

            return true;
        }

        public bool IsTMCMServerEntityInFailedCache(TMCMServerEntity server, out JObject errorResponse)
        {
            bool result = false;
            errorResponse = new JObject();
            // No Others text means no cached status, so the server is not treated as failed.
            if ("" == server.Others || null == server.Others)
                return result;
            JObject othersJobj = JObject.Parse(server.Others);
            if (null == othersJobj)
                return result;

            // A missing AliveStatus or SsoStatus key counts as true, so only an explicit false
            // marks the server as failed.
            bool isAliveStatus = true;
            if (m_jsonHelper.GetJsonToken("AliveStatus", othersJobj, out JToken jp))
            {
                isAliveStatus = jp.ToObject<bool>();
            }

            bool isSsoStatus = true;
            if (m_jsonHelper.GetJsonToken("SsoStatus", othersJobj, out jp))
            {
                isSsoStatus = jp.ToObject<bool>();
            }

            if (!isAliveStatus || !isSsoStatus)
            {
                result = true;
                // ErrorResponse is kept as a JSON string inside Others and parsed again here; when
                // it is absent it becomes {}, and when it is empty the result is an empty object.
                string errorResponseStr = "{}";
                if (m_jsonHelper.GetJsonToken("ErrorResponse", othersJobj, out jp))
                {
                    errorResponseStr = jp.ToObject<string>();
                }

                errorResponse = string.IsNullOrEmpty(errorResponseStr) ? new JObject() : JObject.Parse(errorResponseStr);
            }

            m_log.Debug(string.Format("<< [errorResponse={0}][ret={1}]", errorResponse.ToString(Formatting.None), result));
            return result;
        }

        public string GetRequest2ServerSymbol4Url()
        {
            return REQUEST_2_SERVER_SYMBOL_4_URL;
        }
    }
}
