// Written from their callers (CommandUtilFactory and 128/131-134): the utils the factory hands out
// whose classes were missing. Each goes to the DAO or SDK service its interface names.
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Web;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using Core.Common.CommonDefinition.Auditing;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.BaseUtil.SqlDao;
using Core.Utility.CommandUtil.Util.Interface;
using Newtonsoft.Json.Linq;

namespace Core.Utility.CommandUtil.Util
{
    /// <summary>The cookies of the current request (the console's SSO session), sent on to the task's URI.</summary>
    public class CookieUtil : ICookieUtil
    {
        public CookieContainer GetCookieContainer(string uriTask, HttpContext currentHttpContext)
        {
            CookieContainer container = new CookieContainer();
            Uri uri = new Uri(uriTask);
            HttpCookieCollection cookies = currentHttpContext?.Request.Cookies;
            for (int i = 0; cookies != null && i < cookies.Count; i++)
            {
                container.Add(uri, new Cookie(cookies[i].Name, cookies[i].Value));
            }
            return container;
        }
    }

    public class AuditingUtil : IAuditingUtil
    {
        public void WriteAuditLog(string eventName, UserOperationResult operationResult, string[] args, TMCM_UserInfo user)
        {
            AuditingService.AuditUserBehavior(AuditingService.GetAuditEventIDByName(eventName), (int)operationResult, args, user);
        }
    }

    public class PageNotificationUtil : IPageNotificationUtil
    {
        /// <summary>Replaces tb_PageNotification with the given notifications (keys as NotificationDao reads them back).</summary>
        public void CleanAndBulkUpdatePageNotification(List<ParmDictionary> notifications)
        {
            using (NotificationDao dao = new NotificationDao())
            using (DataTable dt = new DataTable())
            {
                dt.Columns.Add("Category");
                dt.Columns.Add("PageId", typeof(short));
                dt.Columns.Add("ServerGuid");
                dt.Columns.Add("MachineName");
                dt.Columns.Add("Content");
                dt.Columns.Add("TimeStamp", typeof(DateTime));
                foreach (ParmDictionary n in notifications)
                {
                    dt.Rows.Add(n.GetString("category"), (short)n.GetInt("pageId"), n.GetString("serverGuid"), n.GetString("serverName"), n.GetString("content"), DateTime.Now);
                }
                DaoCall.Check(dao.TruncatePageNotification(), "Failed to clean page notifications");
                DataTable table = dt;
                DaoCall.Check(dao.BulkInsertPageNotification(ref table), "Failed to insert page notifications");
            }
        }

        public List<ParmDictionary> GetPageNotification(ParmDictionary queryKVP)
        {
            using (NotificationDao dao = new NotificationDao())
            {
                DaoCall.Check(dao.GetPageNotification(out List<ParmDictionary> list, queryKVP), "Failed to get page notifications");
                return list;
            }
        }
    }

    public class ACInfoUtil : IACInfoUtil
    {
        public List<ParmDictionary> GetACInfo()
        {
            using (ACInfoDao dao = new ACInfoDao())
            {
                DaoCall.Check(dao.GetACInfo(out List<ParmDictionary> list), "Failed to get AC info");
                return list;
            }
        }
    }

    /// <summary>
    /// The mail (CAS) sweeping and impact assessment calls of 131. How the product reaches its CAS
    /// service is not in the code: the status is the default config
    /// /Utility/CommandUtil/CasMailUtil/ Status (0 when not set) and a request answers 503 with an empty body.
    /// </summary>
    public class CasMailUtil : ICasMailUtil
    {
        public int GetCasStatus()
        {
            return Convert.ToInt32(CommandUtilFactory.CreateConfigUtil().GetDefaultConfig("/Utility/CommandUtil/CasMailUtil/", "Status", "0"));
        }

        public void SendMailSweeping(IDictionary<string, string> queryStringDict, long fileDropTime, out HttpStatusCode statusCode, out JObject bodyObj)
        {
            statusCode = HttpStatusCode.ServiceUnavailable;
            bodyObj = new JObject();
        }

        public void SendMailImapctAssessment(IDictionary<string, string> queryStringDict, out HttpStatusCode statusCode, out JObject bodyObj)
        {
            statusCode = HttpStatusCode.ServiceUnavailable;
            bodyObj = new JObject();
        }
    }
}
