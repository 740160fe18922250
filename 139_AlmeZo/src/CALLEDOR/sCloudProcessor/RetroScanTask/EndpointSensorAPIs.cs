// Written from its callers (QuickInvScheduleTask, RCAScheduleTask; declared in no part): the Endpoint Sensor
// REST client and the task, request and response classes, with only the members those callers use.
// The client speaks the console's Core command envelope {"Url","TaskType","IsSync","Payload"} (129 RequestJson),
// whose aggregated reply {"Data":{"Code","CodeType","Data","ErrorServers":[{"statusCode",..}]},"Meta"} is what
// ES_APIResponse reads (124/127). It posts to <m_strProtocol>://<m_strLoopBackIP>:<port>/WebApp/CoreApi.ashx, the
// console address of SystemConfiguration.xml as IISKeepAliveScheduleTask builds it. The Core Urls are those of
// 128/132 for these contents (CreateQuickScan, ShowContent, CreateScan, ShowScanListByScanSummaryGuid); nothing
// names the RCA result Url, nor how the creating user is carried: "V1/Task/ShowScanResult" and an X-UserGuid
// header are the plainest forms.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness
{
    public class EndpointSensorAPIs
    {
        ES_APIResponse Post(string url, object payload, string userId = null)
        {
            var cfg = new SystemConfigurationXmlWrapper();
            cfg.LoadFromFile();
            string protocol = cfg.GetValueByParameterName("m_strProtocol");
            string port = cfg.GetValueByParameterName(protocol == "https" ? "m_uiWebServer_Https_Port" : "m_uiWebServer_Port");
            var request = (HttpWebRequest)WebRequest.Create($"{protocol}://{cfg.GetValueByParameterName("m_strLoopBackIP")}:{port}/WebApp/CoreApi.ashx");
            request.Method = "POST";
            request.ContentType = "application/json";
            if (userId != null) request.Headers["X-UserGuid"] = userId;
            byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { Url = url, TaskType = (int)Core.Common.CommonDefinition.Type.TaskType.V1, IsSync = true, Payload = payload }));
            using (var s = request.GetRequestStream()) s.Write(body, 0, body.Length);
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
                return JsonConvert.DeserializeObject<ES_APIResponse>(reader.ReadToEnd());
        }

        T Content<T>(ES_APIResponse r) where T : class => r?.Data?.Data == null ? null : JObject.FromObject(r.Data.Data).ToObject<T>();

        public ES_APIResponse TriggerQuickInvTask(QuickInvSubmitTaskRequest request, string userId) => Post("V1/Task/CreateQuickScan", request, userId);

        public QuickInvQueryTaskResultResponse QueryQuickInvTaskResult(string taskId, string lastContentId, int limit) =>
            Content<QuickInvQueryTaskResultResponse>(Post("V1/Content/ShowContent", new { taskId, lastContentId, limit }));

        public ES_APIResponse TriggerRCATask(RCASubmitTaskRequest request, string userId) => Post("V1/Task/CreateScan", request, userId);

        public RCATaskScanStatusResponse TriggerQueryRCATaskScanStatus(RCATaskScanStatusRequest request) =>
            Content<RCATaskScanStatusResponse>(Post("V1/Task/ShowScanListByScanSummaryGuid", request));

        public RCATaskResultResponse TriggerQueryRCATaskResult(RCATaskResultRequest request) =>
            Content<RCATaskResultResponse>(Post("V1/Task/ShowScanResult", request));
    }
}

namespace AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Shared
{
    public class ES_APIResponse
    {
        public ResponseData Data { get; set; }
        public class ResponseData
        {
            public int CodeType { get; set; }
            public object Data { get; set; }
            public List<ErrorServer> ErrorServers { get; set; }
        }
        public class ErrorServer { public int statusCode { get; set; } }
    }

    public class QuickInvTaskInfo
    {
        public long SeqID { get; set; }
        public string TaskID { get; set; }
        public string Criteria { get; set; }
        public int CriteriaType { get; set; }
        public int CriteriaSource { get; set; }
        public bool IsManual { get; set; }
        public bool HasMore { get; set; }
        public string LastContentID { get; set; }
        public string CT_ID { get; set; }
        public string CIT_ID { get; set; }
        public string CreateUserID { get; set; }
        public DateTime CreationTime { get; set; }
    }

    public class QuickInvMatchObjectInfo
    {
        public string TaskID { get; set; }
        public string AgentID { get; set; }
        public string ServerID { get; set; }
        public string MetaValue { get; set; }
        public int MetaCategory { get; set; }
        public DateTime FirstSeenUTCTime { get; set; }
        public string CreateUserID { get; set; }
    }

    public class RCATaskInfo
    {
        public long SeqID { get; set; }
        public string TaskID { get; set; }
        public string AgentID { get; set; }
        public string ServerID { get; set; }
        public string Criteria { get; set; }
        public int CriteriaType { get; set; }
        public string SLF_Key { get; set; }
        public string ScanSummaryID { get; set; }
        public int Status { get; set; }
        public bool IsAffected { get; set; }
        public string CreateUserID { get; set; }
        public DateTime CreationTime { get; set; }
    }

    public class RCAMatchObject
    {
        public string TaskID { get; set; }
        public string AgentID { get; set; }
        public string FileFullPath { get; set; }
        public DateTime FileCreationUTCTime { get; set; }
    }

    /// <summary>No part gives its values: -1 keeps FullyFail apart from the scan statuses the server reports (0, 1).</summary>
    public enum RCATaskStatusType { FullyFail = -1 }

    public class CriteriaItem
    {
        public int typeId { get; set; }
        public string condition { get; set; }
        public List<string> value { get; set; }
    }

    public class QuickInvSubmitTaskRequest
    {
        public int criteriaSource { get; set; }
        public CriteriaArray criteria { get; set; }
        public class CriteriaArray
        {
            [JsonProperty("operator")] public string Operator { get; set; }
            public List<CriteriaObject> item { get; set; }
            public class CriteriaObject : CriteriaItem { }
        }
    }

    public class QuickInvSubmitTaskResponse { public string taskId { get; set; } }

    public class QuickInvQueryTaskResultResponse
    {
        public bool hasMore { get; set; }
        public string lastContentId { get; set; }
        public List<Entry> content { get; set; }
        public class Entry { public Content content { get; set; } }
        public class Content { public List<AgentServerMeta> agentServerMeta { get; set; } }
        public class AgentServerMeta
        {
            public string agentGuid { get; set; }
            public string serverGuid { get; set; }
            public List<ServerMeta> serverMeta { get; set; }
        }
        public class ServerMeta
        {
            public string metaValue { get; set; }
            public int metaCategory { get; set; }
            public long firstSeen { get; set; }
        }
    }

    public class RCASubmitTaskRequest
    {
        public long scanScheduleId { get; set; }
        public string scanScheduleGuid { get; set; }
        public string name { get; set; }
        public int scanType { get; set; }
        public TimeRange timeRange { get; set; }
        public List<string> serverGuid { get; set; }
        public Dictionary<string, List<string>> agentGuid { get; set; }
        public List<string> tag { get; set; }
        public RetroCriteria retroCriteria { get; set; }
        public class TimeRange { public string rangeType { get; set; } }
        public class RetroCriteria
        {
            [JsonProperty("operator")] public string Operator { get; set; }
            public List<Item> item { get; set; }
        }
        public class Item : CriteriaItem { }
    }

    public class RCASubmitTaskResponse
    {
        public string taskId { get; set; }
        public List<Entry> content { get; set; }
        public class Entry { public Content content { get; set; } }
        public class Content { public string scanSummaryGuid { get; set; } }
    }

    public class RCATaskScanStatusRequest
    {
        public Pagination pagination { get; set; }
        public int scanStatus { get; set; }
        public List<int> scanType { get; set; }
        public List<string> scanSummaryGuid { get; set; }
        public class Pagination
        {
            public int offset { get; set; }
            public int limit { get; set; }
        }
        /// <summary>Manual is the RETRO scan type of 127's ScanType (0).</summary>
        public enum ScanType { Manual = 0 }
    }

    public class RCATaskScanStatusResponse
    {
        public List<Entry> content { get; set; }
        public class Entry { public Content content { get; set; } }
        public class Content
        {
            public List<ScanEntity> scanEntity { get; set; }
            public Page pagination { get; set; }
        }
        public class ScanEntity
        {
            public string agentGuid { get; set; }
            public string scanSummaryGuid { get; set; }
            public int status { get; set; }
            public int riskCount { get; set; }
        }
        public class Page { public int total { get; set; } }
    }

    public class RCATaskResultRequest
    {
        public string scanSummaryGuid { get; set; }
        public string agentGuid { get; set; }
        public List<string> serverGuid { get; set; }
    }

    public class RCATaskResultResponse
    {
        public bool hasMore { get; set; }
        public List<Entry> content { get; set; }
        public class Entry { public Content content { get; set; } }
        public class Content { public List<ObjectProperty> objectProperty { get; set; } }
        public class ObjectProperty
        {
            public string objectName { get; set; }
            public long minTimestamp { get; set; }
        }
    }
}
