/*
 * Sends one enable-scan request to the local process registered as ID_CMD_PROCESSOR, whose port
 * the constructor looks up, and hands back the tracking number from its reply. The request carries
 * the AP info, user id, command type, enable value and product types, in that order. Only the user
 * id is written as a Unicode string.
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
  public class CALLEDOREnableScanIPC
  {    
    public enum enMessage
    {
      SC_ENABLE_SCAN_REST_REQUEST = 2127,
      /// <summary>
      /// Implicitly 2128, one above the request id.
      /// </summary>
      SC_ENABLE_SCAN_REST_REPLY,
    }

    private const string m_ServerAddress = "127.0.0.1";
    private int m_port;

    public CALLEDOREnableScanIPC()
    {
      WebConnectionStrings conn = new WebConnectionStrings("db_CMConnectionString");
      m_port = ProcessInfoTable.GetProcessInfoTable(conn).ProcessesInfo["ID_CMD_PROCESSOR"].Port;
    }
    
    public void SendEnableScanRequest(string strAPInfo,
                          string strUserID, int iCommandType, int iEnable,
                          string strProductTypes,
                          ref string strTrackingNum)
    {
      using (StreamBuffer sbuifToAgent = new StreamBuffer())
      {
        sbuifToAgent.AddSalt(Helper.Secret);
        sbuifToAgent.AddUInt16((ushort)CALLEDOREnableScanIPC.enMessage.SC_ENABLE_SCAN_REST_REQUEST);
        sbuifToAgent.AddAnsiStr(strAPInfo);
        sbuifToAgent.AddUnicodeStr(strUserID);
        sbuifToAgent.AddInt32(iCommandType);
        sbuifToAgent.AddInt32(iEnable);
        sbuifToAgent.AddAnsiStr(strProductTypes);

        IPCClient clientToAgent = new IPCClient(m_ServerAddress, m_port);
        byte[] recvBuf = clientToAgent.Send(sbuifToAgent);

        IPCBufferReader stream = new IPCBufferReader(recvBuf);
        ushort usReplyMessageId = stream.PopUInt16();
        Trace.Assert(usReplyMessageId == (ushort)CALLEDOREnableScanIPC.enMessage.SC_ENABLE_SCAN_REST_REPLY);
        // strTrackingNum is only written here, so its incoming value is ignored. It is read from
        // the ASCII string that follows the reply id.
        strTrackingNum = stream.PopUnicodeStrFromAsciiStr();
      }
    }    
  }
}
