using System;
using System.Diagnostics;
using System.Data;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.Web;
using System.Data.SqlClient;

namespace AlmeZo.CALLEDOR.Utilities.IPC
{
    public class CALLEDORUpdatesIPC
    {
        /// <summary>
        /// Unlisted members count up from the one before them. So the schedule-change pair is
        /// 1813/1814, manual download is 1901/1902, availability is 1907/1908, cancel is 1909/1910
        /// and the simple progress query is 1913/1914. The deploy ids run from 1951 to 1958.
        /// </summary>
        public enum eMessage
        {
            TVCS_MSG_BASE13 = 1800,
            SC_SCHEDULE_DOWNLOAD_TASK_CHANGE_REQUEST = TVCS_MSG_BASE13 + 13,
            SC_SCHEDULE_DOWNLOAD_TASK_CHANGE_REPLY,

            TVCS_MSG_BASE14 = 1900,
            SC_MANUAL_DOWNLOAD_REQUEST = TVCS_MSG_BASE14 + 1,
            SC_MANUAL_DOWNLOAD_REPLY,
            SC_SCHEDULE_DOWNLOAD_REQUEST,
            SC_SCHEDULE_DOWNLOAD_REPLY,
            SC_DOWNLOAD_PROGRESS_QUERY_REQUEST,
            SC_DOWNLOAD_PROGRESS_QUERY_REPLY,
            SC_MANUAL_DOWNLOAD_AVAILABLE_REQUEST,
            SC_MANUAL_DOWNLOAD_AVAILABLE_REPLY,
            SC_CANCEL_DOWNLOAD_REQUEST,
            SC_CANCEL_DOWNLOAD_REPLY,
            SC_SCHEDULEL_DOWNLOAD_AVAILABLE_REQUEST,
            SC_SCHEDULEL_DOWNLOAD_AVAILABLE_REPLY,
            SC_DOWNLOAD_PROGRESS_SIMPLE_QUERY_REQUEST,
            SC_DOWNLOAD_PROGRESS_SIMPLE_QUERY_REPLY,

            SC_DEPLOY_NOW_REQUEST = 1951,
            SC_DEPLOY_NOW_REPLY,
            SC_AUTO_DEPLOY_REQUEST,
            SC_AUTO_DEPLOY_REPLY,
            SC_DEPLOY_NOW_FROM_DEPLOYMENT_PLAN_REQUEST,
            SC_DEPLOY_NOW_FROM_DEPLOYMENT_PLAN_REPLY,
            SC_DEPLOY_NOW_EX_REQUEST,
            SC_DEPLOY_NOW_EX_REPLY
        }
        const string m_ServerAddress = @"127.0.0.1";

        /// <summary>
        /// Shared by every request method. It stays 0 if the connection-string constructor finds no
        /// matching row.
        /// </summary>
        private int m_port;
        private enum eSCHEDULE_TASK_UPDATE_MODE
        {
            STUM_UPDATE = 0,
            STUM_ADD,
            STUM_DELETE
        }

        /// <summary>
        /// Takes the port from the ProcessInfoTable entry keyed "ID_CMD_PROCESSOR", using the
        /// db_CMConnectionString setting. A missing key makes the dictionary lookup throw.
        /// </summary>
        public CALLEDORUpdatesIPC()
        {
            WebConnectionStrings webConn = new WebConnectionStrings("db_CMConnectionString");
            var procInfo = AlmeZo.CALLEDOR.Utilities.DB.ProcessInfoTable.GetProcessInfoTable(webConn);
            m_port = int.Parse(procInfo.ProcessesInfo["ID_CMD_PROCESSOR"].Port.ToString());
        }

        /// <summary>
        /// Reads PI_ListenPort for the ID_CMD_PROCESSOR row straight from the database, and parses
        /// it from the first row if several match. A non-numeric port makes Int32.Parse throw.
        /// </summary>
        public CALLEDORUpdatesIPC(string connStr)
        {
            // WITH(NOLOCK) reads the row without taking shared locks, so it can see uncommitted
            // data.
            string sqlStr = "SELECT PI_Name,PI_State,PI_FileName,PI_ListenPort,PI_HostName FROM tb_ProcessInfo WITH(NOLOCK) WHERE PI_Name='ID_CMD_PROCESSOR'";

            using (DataTable tmpDataTable = new DataTable())
            {
                using (SqlConnection sqlConnection = new SqlConnection(connStr))
                {
                    using (SqlCommand cmd = new SqlCommand(sqlStr, sqlConnection))
                    {
                        sqlConnection.Open();
                        cmd.CommandType = System.Data.CommandType.Text;
                        
                        using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                        {
                            adapter.Fill(tmpDataTable);
                        }

                        if (tmpDataTable.Rows.Count > 0)
                        {
                            m_port = Int32.Parse(tmpDataTable.Rows[0]["PI_ListenPort"].ToString());
                        }
                    }
                }
            }
        }

        public bool IsManualDownloadAvailable()
        {
            bool bIsAvailable = false;
            using (StreamBuffer request = new StreamBuffer())
            {
                request.AddSalt(Helper.Secret);
                request.AddUInt16((UInt16)eMessage.SC_MANUAL_DOWNLOAD_AVAILABLE_REQUEST);

                // Unlike the system-config client, this one is built from the address and port
                // only, with no process name.
                IPCClient client = new IPCClient(m_ServerAddress, m_port);
                byte[] bytesRead = client.Send(request);
                IPCBufferReader response = new IPCBufferReader(bytesRead);
                ushort messageID = response.PopUInt16();
                Trace.Assert(messageID == (int)eMessage.SC_MANUAL_DOWNLOAD_AVAILABLE_REPLY);
                int nIsAvailable = response.PopInt32();

                // Only an exact 1 counts as available; 0, negative or any other value returns
                // false.
                if (1 == nIsAvailable)
                {
                    bIsAvailable = true;
                }
            }

            return bIsAvailable;
        }

        /// <summary>
        /// Starts a manual download for the given user and returns two tracking numbers through the
        /// ref parameters. The reply's result code is read but not returned, and the tracking
        /// strings are read only after it.
        /// </summary>
        public void ManualDownloadRequest(string strImpersonatedUsername, ref string strTrackingNum, ref string strAutoDeployTrackingNum)
        {
            using (StreamBuffer request = new StreamBuffer())
            {
                request.AddSalt(Helper.Secret);
                request.AddUInt16((UInt16)eMessage.SC_MANUAL_DOWNLOAD_REQUEST);

                // The component id is sent as a fixed 0 ahead of the user name, which is written
                // as Unicode rather than ANSI.
                ushort wDownloadCompID = 0;
                request.AddUInt16(wDownloadCompID);
                request.AddUnicodeStr(strImpersonatedUsername);

                IPCClient client = new IPCClient(m_ServerAddress, m_port);
                byte[] bytesRead = client.Send(request);
                IPCBufferReader response = new IPCBufferReader(bytesRead);
                ushort messageID = response.PopUInt16();
                Trace.Assert(messageID == (int)eMessage.SC_MANUAL_DOWNLOAD_REPLY);
                int nResult = response.PopInt32();
                strTrackingNum = response.PopUnicodeStrFromAsciiStr();
                strAutoDeployTrackingNum = response.PopUnicodeStrFromAsciiStr();
            }
        }

        /// <summary>
        /// Sends an update-mode change for one component: mode STUM_UPDATE (0), schedule id 0, a
        /// component count, then one GUID and component-id pair. It returns the reply's status
        /// integer.
        /// </summary>
        public int ScheduleDownloadChangeRequest(string strDownloadGUID, int nDownloadCompID)
        {
            int hr = 0;

            using (StreamBuffer request = new StreamBuffer())
            {
                request.AddSalt(Helper.Secret);
                request.AddUInt16((UInt16)eMessage.SC_SCHEDULE_DOWNLOAD_TASK_CHANGE_REQUEST);
                request.AddInt32((int)eSCHEDULE_TASK_UPDATE_MODE.STUM_UPDATE);

                int nScheduleDownloadGUID = 0;
                request.AddInt32(nScheduleDownloadGUID);

                // The count of 1 must match the single GUID/component pair written after it.
                int nCompCount = 1;
                request.AddInt32(nCompCount);

                request.AddAnsiStr(strDownloadGUID);
                request.AddInt32(nDownloadCompID);

                IPCClient client = new IPCClient(m_ServerAddress, m_port);
                byte[] bytesRead = client.Send(request);
                IPCBufferReader response = new IPCBufferReader(bytesRead);
                ushort messageID = response.PopUInt16();
                Trace.Assert(messageID == (int)eMessage.SC_SCHEDULE_DOWNLOAD_TASK_CHANGE_REPLY);
                hr = response.PopInt32();
            }

            return hr;
        }

        /// <summary>
        /// Uses the simple progress query (1913/1914), not SC_DOWNLOAD_PROGRESS_QUERY_REQUEST. The
        /// reply holds progress and then status: progress goes out through the ref parameter and
        /// status is the return value.
        /// </summary>
        public int DownloadProgressQueryRequest(string strTrackingNum, ref int nProgress)
        {
            int nCurrentStatus = 0;

            using (StreamBuffer request = new StreamBuffer())
            {
                request.AddSalt(Helper.Secret);
                request.AddUInt16((UInt16)eMessage.SC_DOWNLOAD_PROGRESS_SIMPLE_QUERY_REQUEST);
                request.AddAnsiStr(strTrackingNum);

                IPCClient client = new IPCClient(m_ServerAddress, m_port);
                byte[] bytesRead = client.Send(request);
                IPCBufferReader response = new IPCBufferReader(bytesRead);
                ushort messageID = response.PopUInt16();
                Trace.Assert(messageID == (int)eMessage.SC_DOWNLOAD_PROGRESS_SIMPLE_QUERY_REPLY);
                nProgress = response.PopInt32();
                nCurrentStatus = response.PopInt32();
            }

            return nCurrentStatus;
        }

        /// <summary>
        /// The request carries no payload after the id; the reply's integer is returned as is.
        /// </summary>
        public int CancelDownloadRequest()
        {
            int nResult = 0;
            using (StreamBuffer request = new StreamBuffer())
            {
                request.AddSalt(Helper.Secret);
                request.AddUInt16((UInt16)eMessage.SC_CANCEL_DOWNLOAD_REQUEST);

                IPCClient client = new IPCClient(m_ServerAddress, m_port);
                byte[] bytesRead = client.Send(request);
                IPCBufferReader response = new IPCBufferReader(bytesRead);
                ushort messageID = response.PopUInt16();
                Trace.Assert(messageID == (int)eMessage.SC_CANCEL_DOWNLOAD_REPLY);
                nResult = response.PopInt32();
            }

            return nResult;
        }
    }
}
