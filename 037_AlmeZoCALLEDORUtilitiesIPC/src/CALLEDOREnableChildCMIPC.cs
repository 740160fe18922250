/*
 * Sends cascaded-configuration deploy and query requests for a child server to the local process
 * registered as ID_CAS_PROCESSOR; the constructor looks up its port once. Every request carries
 * the child's GUID, then a count of 1 and a single action code. Deploy requests also carry a
 * tracking number before the count and a message string after the action. Query replies are read
 * as id, result, current action and an ASCII message, and the status query reads one more int
 * after that.
 */
using AlmeZo.CALLEDOR.Utilities.IPC;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.Web;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Diagnostics;

namespace AlmeZo.CALLEDOR.Utilities.IPC
{
  public class CALLEDOREnableChildCMIPC
  {
    /// <summary>
    /// These action codes are written after the count of 1 in every request this class builds.
    /// </summary>
    public enum enAction
    {
      // 1-Enable Child Server 2-Disable Child Server.
      ENABLE_CHILD_CM = 1,
      DISABLE_CHILD_CM = 2,
      LOG_UPLOAD_CONFIG = 3
    }
    
    public enum enMessage
    {
      SC_CASCADED_CONFIG_DEPLOY_REQUEST = 2236,
      /// <summary>
      /// Implicitly 2237, one above the deploy request id.
      /// </summary>
      SC_CASCADED_CONFIG_DEPLOY_REPLY,

      SC_CASCADED_CONFIG_QUERY_REQUEST = 2242,
      /// <summary>
      /// Implicitly 2243, one above the query request id.
      /// </summary>
      SC_CASCADED_CONFIG_QUERY_REPLY,
    }

    private const string m_ServerAddress = "127.0.0.1";
    private int m_port;

    public CALLEDOREnableChildCMIPC()
    {
      WebConnectionStrings conn = new WebConnectionStrings("db_CMConnectionString");
      m_port = ProcessInfoTable.GetProcessInfoTable(conn).ProcessesInfo["ID_CAS_PROCESSOR"].Port;
    }

    public void QueryChildCMLogUploadConfig(string strChildCMGuid, ref string strMessage)
    {
      int iAction = (int)CALLEDOREnableChildCMIPC.enAction.LOG_UPLOAD_CONFIG;
      using (StreamBuffer sbuifToAgent = new StreamBuffer())
      {
        sbuifToAgent.AddSalt(Helper.Secret);
        sbuifToAgent.AddUInt16((ushort)enMessage.SC_CASCADED_CONFIG_QUERY_REQUEST);
        sbuifToAgent.AddAnsiStr(strChildCMGuid);
        // The number of action codes that follow, which is always one here.
        sbuifToAgent.AddInt32(1);
        sbuifToAgent.AddInt32(iAction);

        IPCClient clientToAgent = new IPCClient(m_ServerAddress, m_port);
        byte[] recvBuf = clientToAgent.Send(sbuifToAgent);

        IPCBufferReader stream = new IPCBufferReader(recvBuf);
        ushort usReplyMessageId = stream.PopUInt16();
        // The result and current action have to be popped to reach the message, which is handed
        // back through strMessage.
        uint unReplyResult = stream.PopUInt32();
        uint uICurrentAction = stream.PopUInt32();
        strMessage = stream.PopUnicodeStrFromAsciiStr();
      }
    }
    
    /// <summary>
    /// Queries with the ENABLE_CHILD_CM action code. The status is the int that comes after the
    /// message in the reply.
    /// </summary>
    public void QueryChildCMStatus(string strChildCMGuid, ref int iStatus)
    {
      CALLEDOREnableChildCMIPC.enAction eAction = CALLEDOREnableChildCMIPC.enAction.ENABLE_CHILD_CM;
      int iAction = (int)eAction;

      using (StreamBuffer sbuifToAgent = new StreamBuffer())
      {
        sbuifToAgent.AddSalt(Helper.Secret);
        sbuifToAgent.AddUInt16((ushort)enMessage.SC_CASCADED_CONFIG_QUERY_REQUEST);
        sbuifToAgent.AddAnsiStr(strChildCMGuid);
        sbuifToAgent.AddInt32(1);
        sbuifToAgent.AddInt32(iAction);

        IPCClient clientToAgent = new IPCClient(m_ServerAddress, m_port);
        byte[] recvBuf = clientToAgent.Send(sbuifToAgent);

        IPCBufferReader stream = new IPCBufferReader(recvBuf);
        ushort usReplyMessageId = stream.PopUInt16();
        uint unReplyResult = stream.PopUInt32();
        uint uICurrentAction = stream.PopUInt32();
        string strMessage = stream.PopUnicodeStrFromAsciiStr();
        iStatus = stream.PopInt32();
      }
    }
        
    /// <summary>
    /// Sends the given log upload configuration text as an ANSI string after the LOG_UPLOAD_CONFIG
    /// action code. unStatus gets the uint that follows the reply id.
    /// </summary>
    public void SetChildCMLogUploadConfig(string strChildCMGuid, string strTrackingNum,
                          string strMessage, ref uint unStatus)
    {
      int iAction = (int)CALLEDOREnableChildCMIPC.enAction.LOG_UPLOAD_CONFIG;

      string strXMLMessage = strMessage;

      using (StreamBuffer sbuifToAgent = new StreamBuffer())
      {
        sbuifToAgent.AddSalt(Helper.Secret);
        sbuifToAgent.AddUInt16((ushort)CALLEDOREnableChildCMIPC.enMessage.SC_CASCADED_CONFIG_DEPLOY_REQUEST);
        sbuifToAgent.AddAnsiStr(strChildCMGuid);
        sbuifToAgent.AddAnsiStr(strTrackingNum);
        sbuifToAgent.AddInt32(1);
        sbuifToAgent.AddInt32(iAction);
        sbuifToAgent.AddAnsiStr(strXMLMessage);

        IPCClient clientToAgent = new IPCClient(m_ServerAddress, m_port);
        byte[] recvBuf = clientToAgent.Send(sbuifToAgent);

        IPCBufferReader stream = new IPCBufferReader(recvBuf);
        ushort usReplyMessageId = stream.PopUInt16();
        Trace.Assert(usReplyMessageId == (ushort)CALLEDOREnableChildCMIPC.enMessage.SC_CASCADED_CONFIG_DEPLOY_REPLY);
        unStatus = stream.PopUInt32();
      }
    }

    public void SendEnableChildCMRequest(string strChildCMGuid, bool bEnable, string strTrackingNum, ref uint unStatus)
    {
      int iAction = (int)CALLEDOREnableChildCMIPC.enAction.ENABLE_CHILD_CM;
      string strMessage = "ID_ENABLE_CHILD_SERVER";
      // bEnable selects both the action code and the message. True gives 1 with
      // ID_ENABLE_CHILD_SERVER; false gives 2 with ID_DISABLE_CHILD_SERVER.
      if (!bEnable)
      {
        iAction = (int)CALLEDOREnableChildCMIPC.enAction.DISABLE_CHILD_CM;
        strMessage = "ID_DISABLE_CHILD_SERVER";
      }
      
      using (StreamBuffer sbuifToAgent = new StreamBuffer())
      {
        sbuifToAgent.AddSalt(Helper.Secret);
        sbuifToAgent.AddUInt16((ushort)CALLEDOREnableChildCMIPC.enMessage.SC_CASCADED_CONFIG_DEPLOY_REQUEST);
        sbuifToAgent.AddAnsiStr(strChildCMGuid);
        sbuifToAgent.AddAnsiStr(strTrackingNum);
        sbuifToAgent.AddInt32(1);
        sbuifToAgent.AddInt32(iAction);
        sbuifToAgent.AddAnsiStr(strMessage);

        IPCClient clientToAgent = new IPCClient(m_ServerAddress, m_port);
        byte[] recvBuf = clientToAgent.Send(sbuifToAgent);

        IPCBufferReader stream = new IPCBufferReader(recvBuf);
        ushort usReplyMessageId = stream.PopUInt16();
        Trace.Assert(usReplyMessageId == (ushort)CALLEDOREnableChildCMIPC.enMessage.SC_CASCADED_CONFIG_DEPLOY_REPLY);
        // The status is the uint that comes right after the reply id.
        unStatus = stream.PopUInt32();
      }
    }

  }
}
