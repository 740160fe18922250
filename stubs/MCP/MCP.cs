// Stands in for the MCP kernel of the product's MCP library (AlmeZo.CALLEDOR.MCP: the message protocol between the
// console and its managed products; not in this code): the members 140's McpBlackListUtility and 139's SyncSo_Pull call.
// The Message is the library's (122_AlmeZo/src/MCP: elements as (key, value) pairs); so this file builds into
// Security.dll (see Security.csproj), not Stubs.dll. MCPKernel.SendMessage
// posts the message as JSON ({"guid", "action", "message": [[key, value], ...]}) to <protocol>://<server>:<port>/
// and answers ReturnCode 0 for a 2xx reply (success, as 139's SyncSo_Pull and 009's DDCloudService read it), else 1.
using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json.Linq;

namespace AlmeZo.CALLEDOR.MCP
{
    public enum McpActionSet : uint { MSG_Info = 1 }
    public enum MessageAction { MSG_REQUEST = 1 }

    public enum McpKeySet
    {
        MCP_Action = 1, MCP_ProductGUID, MCP_Sender, MCP_DataType, MCP_IsSLFFile, MCP_Message, SOSyncFrom,
        SLF_SO = 100, SLF_Action, SLF_Type, SLF_Data, SLF_DataMD5, SLF_RiskLevel, SLF_ViolatedDTASPolicy, SLF_ExpireDateTimeStamp,
        SLF_SourceSHA1, SLF_RootFileSHA1, SLF_FilterCRC, SLF_Detectable, SLF_SubmitTime, SLF_AnalyzeTime, SLF_SubmitterProductName,
        SLF_Submitter, SLF_SubmitterIPAddress, SLF_OriginalFileName, SLF_TrueFileType, SLF_DetectionName, SLF_ThreatCategory,
        SLF_SampleIdentity, SLF_ReportID, SLF_Protocol, SLF_Source, SLF_Destination, SLF_ScanAction, SLF_SourceType, SLF_Status
    }

    public class CALLEDORConnectionInfo
    {
        public string Server { get; }
        public int Port { get; }
        public string Protocol { get; }
        public CALLEDORConnectionInfo(string server, int port, string protocol) { Server = server; Port = port; Protocol = protocol; }
    }

    public class MCPResponse : IDisposable
    {
        public int ReturnCode { get; set; }
        public void Dispose() { }
    }

    public class MCPKernel : IDisposable
    {
        readonly string guid;
        readonly CALLEDORConnectionInfo server;
        public MCPKernel(string guid, CALLEDORConnectionInfo server) { this.guid = guid; this.server = server; }

        public MCPResponse SendMessage(MessageAction action, Message message, int timeout)
        {
            var req = (HttpWebRequest)WebRequest.Create($"{server.Protocol}://{server.Server}:{server.Port}/");
            req.Method = "POST";
            req.Timeout = timeout * 1000;
            req.ContentType = "application/json";
            byte[] body = System.Text.Encoding.UTF8.GetBytes(new JObject { ["guid"] = guid, ["action"] = (int)action, ["message"] = message.ToJson() }.ToString(Newtonsoft.Json.Formatting.None));
            using (var s = req.GetRequestStream()) s.Write(body, 0, body.Length);
            try { using (var resp = (HttpWebResponse)req.GetResponse()) return new MCPResponse { ReturnCode = 0 }; }
            catch (WebException e) when (e.Response != null) { return new MCPResponse { ReturnCode = 1 }; }
        }

        public void Dispose() { }
    }
}
