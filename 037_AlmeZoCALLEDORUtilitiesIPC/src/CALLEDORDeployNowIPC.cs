/*
 * Sends deploy-now and client-sync requests to the local process registered as ID_CMD_PROCESSOR
 * and turns each reply into a result code and a tracking number. A constructor resolves the port
 * once, either through ProcessInfoTable with the web connection string or by querying
 * tb_ProcessInfo directly. Both request methods reuse that port. Results come back through ref
 * parameters rather than return values.
 */
using System;
using AlmeZo.CALLEDOR.Utilities.IPC;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.Web;
using System.Data.SqlClient;
using System.Data;
using System.Security.Cryptography;
using System.Diagnostics;

namespace AlmeZo.CALLEDOR.Utilities.IPC
{
  public class CALLEDORDeployNowIPC
  {
    public enum eMessage
    {
      TVCS_MSG_BASE14 = 1900,

      SC_DEPLOY_NOW_REST_REQUEST = 1965,
      SC_DEPLOY_NOW_REST_REPLY = 1966,

      TVCS_MSG_BASE16 = 2100,

      EN_CMD_SYNC_OSCE_CLIENTS_REQUEST = 2125,
      EN_CMD_SYNC_OSCE_CLIENTS_REPLY = 2126,
    }

    /// <summary>
    /// Component values are distinct bits (1, 2, 4 up to 0x40). The trailing names are aliases of
    /// the first five values and add no new ones.
    /// </summary>
    public enum eDEPLOY_TYPE
    {
      NO_COMPONENT                = 0,
      TM_VIRUS_PATTERN            = 1,
      TM_SCAN_ENGINE              = 2,
      TM_PROGRAM                  = 4,
      TM_SPAM_RULE                = 8,
      TM_MMP                      = 0x10, // Mobile Malware Pattern(MMP)
      TM_DAMAGE_CLEANUP_TEMPLATE  = 0x20, // TDC pattern
      TM_DAMAGE_CLEANUP_ENGINE    = 0x40, // TDC engine
      // 144's UpdateUtility names for the same types
      UNKNOWN = NO_COMPONENT, PATTERN = TM_VIRUS_PATTERN, ENGINE = TM_SCAN_ENGINE, PROGRAM = TM_PROGRAM, ANTI_SPAM_RULE = TM_SPAM_RULE
    }

    /// <summary>
    /// UNDEFINED and DEPLOY_NO_FILE_NEEDED_TO_DEPLOY are both -1, so a result of -1 compares equal
    /// to either. SUCCESS is an alias of DEPLOY_OK.
    /// </summary>
    public enum eDEPLOY_RESULT
    {
      UNDEFINED = -1,

      DEPLOY_OK = 1,
      DEPLOY_NO_FILE_TO_DEPLOY = 0,
      DEPLOY_NO_FILE_NEEDED_TO_DEPLOY = -1,
      DEPLOY_SYNC_OSCE_CLIENT_INFO = 1024,
      // 144's UpdateUtility names: SUCCESS is DEPLOY_OK; SAME_COMPONENT_IS_RUNNING (no part gives its value) written from that caller
      SUCCESS = DEPLOY_OK, SAME_COMPONENT_IS_RUNNING = 2
    }

    private const string m_ServerAddress = "127.0.0.1";
    /// <summary>
    /// Stays 0 when the connection-string constructor finds no matching row.
    /// </summary>
    private int m_port;

    public CALLEDORDeployNowIPC()
    {
      WebConnectionStrings conn = new WebConnectionStrings("db_CMConnectionString");
      m_port = ProcessInfoTable.GetProcessInfoTable(conn).ProcessesInfo["ID_CMD_PROCESSOR"].Port;
    }

    public CALLEDORDeployNowIPC(string connStr)
    {
      // Only PI_ListenPort of the first returned row is used.
      string strSQL = "SELECT PI_Name,PI_State,PI_FileName,PI_ListenPort,PI_HostName FROM tb_ProcessInfo WITH(NOLOCK) WHERE PI_Name='ID_CMD_PROCESSOR'";
      using (DataTable dt = new DataTable())
      {
        using (SqlConnection conn = new SqlConnection(connStr))
        {
          using (SqlCommand cmd = new SqlCommand(strSQL, conn))
          {
            conn.Open();
            cmd.CommandType = CommandType.Text;
            using (SqlDataAdapter sad = new SqlDataAdapter(cmd))
            {
              sad.Fill(dt);
            }

            // With no row, m_port keeps its default of 0. A non-numeric PI_ListenPort makes
            // Int32.Parse throw.
            if (dt.Rows.Count > 0)
            {
              m_port = Int32.Parse(dt.Rows[0]["PI_ListenPort"].ToString());
            }
          }
        }
      }
    }

    public void DeployNow(eDEPLOY_TYPE eDeployType,
                          string strNodeInfo,
                          string strUserName,
                          string strApInfo,
                          string strLoginToken,
                          ref string strTrackingNum,
                          ref eDEPLOY_RESULT eResult)
    {
      using (StreamBuffer sbuifToAgent = new StreamBuffer())
      {
        string strGuid = Guid.NewGuid().ToString();
        // A fresh GUID is converted into the tracking number sent with the request. The ref
        // argument is overwritten before sending, so its incoming value is ignored.
        strTrackingNum = GuidTuidUtil.GUIDConvertToTUID(strGuid);
        sbuifToAgent.AddSalt(Helper.Secret);
        sbuifToAgent.AddUInt16((ushort)CALLEDORDeployNowIPC.eMessage.SC_DEPLOY_NOW_REST_REQUEST);
        sbuifToAgent.AddInt32((int)eDeployType);
        // The deploy target field is always sent as -1.
        int deployTarget = -1;
        sbuifToAgent.AddInt32(deployTarget);
        sbuifToAgent.AddAnsiStr(strNodeInfo);
        sbuifToAgent.AddAnsiStr(strTrackingNum);
        sbuifToAgent.AddUnicodeStr(strUserName);
        sbuifToAgent.AddAnsiStr(strApInfo);
        sbuifToAgent.AddAnsiStr(strLoginToken);

        IPCClient clientToAgent = new IPCClient(m_ServerAddress, m_port);
        byte[] recvBuf = clientToAgent.Send(sbuifToAgent);

        IPCBufferReader stream = new IPCBufferReader(recvBuf);
        ushort usReplyMessageId = stream.PopUInt16();
        Trace.Assert(usReplyMessageId == (ushort)eMessage.SC_DEPLOY_NOW_REST_REPLY);        

        // Fields after the id are read only when the id matches. On a mismatch, eResult keeps the
        // caller's value and strTrackingNum keeps the number generated above.
        if (usReplyMessageId == (ushort)eMessage.SC_DEPLOY_NOW_REST_REPLY)
        {
          Int32 nDeployResult = stream.PopInt32();
          eResult = eDEPLOY_RESULT.UNDEFINED;
          // A code outside the enum maps to UNDEFINED. For example, 1 gives DEPLOY_OK and 7 gives
          // UNDEFINED (-1).
          if (Enum.IsDefined(typeof(eDEPLOY_RESULT), nDeployResult))
          {
            eResult = (eDEPLOY_RESULT)nDeployResult;
          }
          // The reply's tracking number replaces the one generated before sending.
          strTrackingNum = stream.PopUnicodeStrFromAsciiStr();
        }
      }
    }

    public void SyncOSCEClientInfo(string strNodeID,
                          string strUserName,
                          ref string strTrackingNum,
                          ref eDEPLOY_RESULT eResult)
    {
      // The caller receives this starting value, DEPLOY_NO_FILE_TO_DEPLOY (0), if the reply id
      // does not match.
      eResult = CALLEDORDeployNowIPC.eDEPLOY_RESULT.DEPLOY_NO_FILE_TO_DEPLOY;
      using (StreamBuffer sbuifToAgent = new StreamBuffer())
      {
        sbuifToAgent.AddSalt(Helper.Secret);
        sbuifToAgent.AddUInt16((ushort)CALLEDORDeployNowIPC.eMessage.EN_CMD_SYNC_OSCE_CLIENTS_REQUEST);
        sbuifToAgent.AddAnsiStr(strNodeID);
        sbuifToAgent.AddUnicodeStr(strUserName);

        IPCClient clientToAgent = new IPCClient(m_ServerAddress, m_port);
        byte[] recvBuf = clientToAgent.Send(sbuifToAgent);

        IPCBufferReader stream = new IPCBufferReader(recvBuf);
        ushort usReplyMessageId = stream.PopUInt16();
        Trace.Assert(usReplyMessageId == (ushort)eMessage.EN_CMD_SYNC_OSCE_CLIENTS_REPLY);        

        if (usReplyMessageId == (ushort)eMessage.EN_CMD_SYNC_OSCE_CLIENTS_REPLY)
        {
          strTrackingNum = stream.PopUnicodeStrFromAsciiStr();
          // A matching reply always yields DEPLOY_SYNC_OSCE_CLIENT_INFO (1024); no result code is
          // read from the reply.
          eResult = eDEPLOY_RESULT.DEPLOY_SYNC_OSCE_CLIENT_INFO;
        }
      }
    }

  } // end of class CALLEDORDeployNowIPC
} // end of namespace
