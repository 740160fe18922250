// Written from its callers (109 ProfileWrapper/CasReportUtility, 117 ReportDeliverer) after its siblings in 037
// (CALLEDORCasProcessorIPC): report-server requests sent on 127.0.0.1 to the port the caller read from
// tb_ProcessInfo. Request: secret, 16-bit message ID, payload; reply: 16-bit reply ID (request + 1), then a
// 32-bit status (QueryUserInfo: the user XML as a Unicode string). The message IDs are not known from any
// part; these are this class's own.
using System;

namespace AlmeZo.CALLEDOR.Utilities.IPC
{
    public class CALLEDORReportServerIPC
    {
        public enum enReportServerIPCMessage
        {
            SC_RPT_RELOAD_OLD_SCHEDULE_REQUEST = 7201,
            SC_RPT_RELOAD_NEW_SCHEDULE_REQUEST = 7203,
            SC_RPT_DELETE_REPORT_REQUEST = 7205,
            SC_RPT_QUERY_USER_INFO_REQUEST = 7207
        }
        private const string m_ServerAddress = "127.0.0.1";

        private IPCBufferReader Send(int port, enReportServerIPCMessage id, Action<StreamBuffer> fields)
        {
            using (StreamBuffer request = new StreamBuffer())
            {
                request.AddSalt(Helper.Secret);
                request.AddUInt16((UInt16)id);
                if (fields != null) fields(request);
                IPCBufferReader reply = new IPCBufferReader(new IPCClient(m_ServerAddress, "ID_REPORT_SERVER", port).Send(request));
                if (reply.PopUInt16() != (UInt16)id + 1)
                    throw new InvalidOperationException("Unexpected reply to report server request " + id);
                return reply;
            }
        }

        public int ReloadOldReportSchedule(int port)
        {
            return Send(port, enReportServerIPCMessage.SC_RPT_RELOAD_OLD_SCHEDULE_REQUEST, null).PopInt32();
        }

        public int ReloadNewReportSchedule(int port)
        {
            return Send(port, enReportServerIPCMessage.SC_RPT_RELOAD_NEW_SCHEDULE_REQUEST, null).PopInt32();
        }

        /// <summary>Tells the server to upload the report delete queue (tb_ReportDelQueue).</summary>
        public int DeletetReportAtServer(int port)
        {
            return Send(port, enReportServerIPCMessage.SC_RPT_DELETE_REPORT_REQUEST, null).PopInt32();
        }

        /// <summary>Names and mail addresses of the users (comma-separated IDs) as UserInfoXmlWrapper reads them.</summary>
        public string QueryUserInfo(int port, string userList)
        {
            return Send(port, enReportServerIPCMessage.SC_RPT_QUERY_USER_INFO_REQUEST, r => r.AddUnicodeStr(userList)).PopUnicodeStr();
        }
    }
}
