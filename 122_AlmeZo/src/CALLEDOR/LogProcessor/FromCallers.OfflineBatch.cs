using System;
using System.Collections.Generic;

// Offline-batch names that no part holds, written from their callers with only the members they use.
namespace AlmeZo.CALLEDOR.LogProcessor
{
    /// <summary>The registration-log recorder's monthly file name, as RegLogMgr archives it (RegLog-2012-05.db).</summary>
    public class LogRecordingWorker
    {
        public string GetCurrentDbFileName(DateTime dt)
        {
            return "RegLog-" + dt.ToString("yyyy-MM") + ".db";
        }
    }
}

// Tag3rdPartyInformation's DDI/DDEI tagging service (the appliances' REST services and the detection-view
// tables) is in no part: the names are written from its calls. Setting them up does nothing; reading or
// tagging logs refuses, so an enabled tagging job (m_PlugInMenuListEnabled 1) logs that failure.
namespace AlmeZo.DDMOrange.RestfulServiceUtility
{
    using System.Collections.Generic;

    public class TaggedLog { public long SID; }
    public class DDILog : TaggedLog { }
    public class DDEILog : TaggedLog { }
    public class DDEIFileLog : TaggedLog { }
    public class DDEIURLLog : TaggedLog { }

    static class TaggingService
    {
        public static System.NotSupportedException Missing() =>
            new System.NotSupportedException("The DDI/DDEI tagging service is in no part of this build.");
    }

    public class TaggingQueryResult { public int ProcessedCount, ProcessedSuccess, ProcessedFail; }

    public class TaggingServiceManager<T> where T : TaggedLog
    {
        public void setConnectionString(string connectionStr) { }
        public TaggingQueryResult query(List<T> logs) { throw TaggingService.Missing(); }
        public void rating(List<T> logs) { throw TaggingService.Missing(); }
    }
    public class DDIServiceManager : TaggingServiceManager<DDILog> { public DDIServiceManager(bool orange, string services, int maxMins) { } }
    public class DDEIServiceManager : TaggingServiceManager<DDEILog> { public DDEIServiceManager(string services, int maxMins) { } }
    public class DDEIFileServiceManager : TaggingServiceManager<DDEIFileLog> { public DDEIFileServiceManager(int maxMins) { } }
    public class DDEIURLServiceManager : TaggingServiceManager<DDEIURLLog> { public DDEIURLServiceManager(string services, int maxMins) { } }

    public static class ERSService<T> { public static void SetERS_AC_Code(string code) { } }

    public class WebDetectionViewDataProvider
    {
        public WebDetectionViewDataProvider(string connectionStr) { }
        public void InitialTaggingWatermark() { }
        public List<DDILog> getUntaggedDDILogByBatch(int batchSize) { throw TaggingService.Missing(); }
        public List<DDEILog> getUntaggedDDEILogByBatch(int batchSize, long maxID) { throw TaggingService.Missing(); }
        public List<DDEIFileLog> getUntaggedDDEIFileLogByBatch(int batchSize, long maxID) { throw TaggingService.Missing(); }
        public List<DDEIURLLog> getUntaggedDDEIURLLogByBatch(int batchSize, long maxID) { throw TaggingService.Missing(); }
        public void updateTaggedInformation<T>(List<T> logs) where T : TaggedLog { throw TaggingService.Missing(); }
        public void updateDDILogWatermark(long id) { throw TaggingService.Missing(); }
        public void updateDDEILogWatermark(long id) { throw TaggingService.Missing(); }
        public void ApplyIgnoreRuleOnDDI() { throw TaggingService.Missing(); }
        public void ApplyIgnoreRuleOnDDEI() { throw TaggingService.Missing(); }
    }

    public class EmailDetectionViewDataProvider
    {
        public EmailDetectionViewDataProvider(string connectionStr) { }
        public long GetMaximumID() { throw TaggingService.Missing(); }
    }
}

namespace AlmeZo.CALLEDOR.LogProcessor.OfflineBatch
{
    using System.Collections.Generic;
    using System.Net;

    /// <summary>
    /// The TippingPoint reputation client DeploySuspiciousObject calls (in no part): each call is one HTTPS
    /// request to the appliance's repEntries service; the result is the HTTP status, ReturnCode/ErrorMessage
    /// keep the last failure.
    /// </summary>
    public static class TippingPointUtility
    {
        public enum Type { Ip, Domain }

        public static TippingPointProxy GetTippingPointProxy(string server, string user, string password)
        {
            return new TippingPointProxy { m_server = server, m_user = user, m_password = password };
        }

        public class TippingPointProxy
        {
            internal string m_server, m_user, m_password;
            public int ReturnCode { get; private set; }
            public string ErrorMessage { get; private set; }

            public int TestConnection() => Send("repEntries/query", "ip=127.0.0.1");

            public int Add(Type type, string data, Dictionary<string, string> columns)
            {
                string q = Key(type) + "=" + WebUtility.UrlEncode(data);
                foreach (KeyValuePair<string, string> c in columns)
                    q += "&TagData=" + WebUtility.UrlEncode(c.Key + "," + c.Value);
                return Send("repEntries/add", q);
            }

            public int Delete(Type type, string data) => Send("repEntries/delete", Key(type) + "=" + WebUtility.UrlEncode(data));

            static string Key(Type type) => type == Type.Ip ? "ip" : "dns";

            int Send(string path, string query)
            {
                string url = (m_server.Contains("://") ? m_server : "https://" + m_server).TrimEnd('/') + "/" + path
                    + "?smsuser=" + WebUtility.UrlEncode(m_user) + "&smspass=" + WebUtility.UrlEncode(m_password) + "&" + query;
                try
                {
                    using (HttpWebResponse r = (HttpWebResponse)WebRequest.Create(url).GetResponse())
                        return ReturnCode = (int)r.StatusCode;
                }
                catch (WebException e)
                {
                    ReturnCode = e.Response is HttpWebResponse hr ? (int)hr.StatusCode : -1;
                    ErrorMessage = e.Message;
                    return ReturnCode;
                }
            }
        }
    }
}

namespace AlmeZo.CALLEDOR.LogProcessor
{
    using System.Collections.Generic;

    /// <summary>The IPC requests IPCMessageHandler answers (values declared in no part: stop/ack as 139's stop pair).</summary>
    public enum SystemInternalMessage : short
    {
        SM_IS_WIN_EXIT = 1,
        SM_ACK_WIN_EXIT = 2,
        SM_GET_PROCESS_INFO_REQ = 5,
        SM_ACK_PROCESS_INFO_RESP = 6,
        SM_PRODUCT_SYNCNOW_REQ = 7,
        SM_TIPPINGPOINT_SYNCNOW_REQ = 8
    }

    /// <summary>
    /// The suspicious-object "sync now" steps IPCMessageHandler runs (in no part). No sync is allowed here:
    /// the steps behind the checks are not had, and Post (always called) does nothing.
    /// </summary>
    public class SyncNow
    {
        public SyncNow(string connString) { }
        public bool IsAllowTippingPointSyncNow(ref bool isTippingPointAll, ref bool sendCommand) => false;
        public bool IsAllowProuductSyncNow(ref bool isProduct16, ref bool sendCommand) => false;
        public void Execute_Step_Pre(bool tippingPoint) => throw Missing();
        public void Execute_Step_SyncWithVA() => throw Missing();
        public int Execute_Step_ConsolidateSO() => throw Missing();
        public List<string> Execute_Step_NotifyManagedProducts(int soId, ref string cmdGUIDCat) => throw Missing();
        public void Execute_Step_WaitManagedProductsSync(int soId, List<string> cmdGUIDs, string cmdGUIDCat) => throw Missing();
        public void writeTippingPointCommandTracking(bool ret) => throw Missing();
        public void Execute_Step_Post(bool tippingPoint) { }
        static NotSupportedException Missing() => new NotSupportedException("The suspicious-object sync steps are in no part of this build.");
    }
}

namespace AlmeZo.CALLEDOR.LogProcessor.OfflineBatch
{
    using System.Collections.Generic;
    using AlmeZo.CALLEDOR.Utilities.DB;

    /// <summary>The AD group add/remove steps DefaultImportantFilterLabels calls (in no part): each refuses.</summary>
    public class ADSyncProcessorUtility
    {
        public ADSyncProcessorUtility(TmConnectionPool pool) { }
        public bool CheckAddManyADGroupsProcess(List<string> groups) => false;
        public bool CheckDecreaseManyADGroupsProcess(List<string> groups) => false;
    }
}

namespace AlmeZo.CALLEDOR.Utilities.IPC
{
    /// <summary>
    /// The updates process's IPC client ParseProductInfos calls (in no part, nor its message): the change
    /// request is not sent and -1 comes back; the caller only logs the result.
    /// </summary>
    public class TMCMUpdatesIPC
    {
        public TMCMUpdatesIPC(string connectionString) { }
        public int ScheduleDownloadChangeRequest(string downloadID, int downloadCompID) => -1;
    }
}

namespace AlmeZo.CALLEDOR.LogProcessor.OfflineBatch
{
    using AlmeZo.CALLEDOR.Utilities.DB;

    /// <summary>
    /// Main's AD start-up step (in no part): it keeps the pool; the auto-add of the joined domain's AD
    /// setting is 003's ADSyncUtility.AutoAddADSettingByJoinedDomain, which is not in this build, so it only logs.
    /// </summary>
    public static class ADSyncScheduler
    {
        static TmConnectionPool m_connPool;
        public static void SetConnectionPool(TmConnectionPool connPool) { m_connPool = connPool; }
        public static void AutoAddADSettings()
        {
            log4net.LogManager.GetLogger(typeof(ADSyncScheduler)).Info("AutoAddADSettings: the AD sync utility (003) is not in this build; nothing added.");
        }
    }

    /// <summary>The DDEI notification job's pool (Main sets it; the job's own class is in no part).</summary>
    public static class DDEINotification
    {
        static TmConnectionPool m_connPool;
        public static void SetConnectionPool(TmConnectionPool connPool) { m_connPool = connPool; }
    }
}
