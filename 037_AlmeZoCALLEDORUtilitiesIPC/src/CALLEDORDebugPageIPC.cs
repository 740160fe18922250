using System;
using System.Linq;
using AlmeZo.CALLEDOR.Utilities.IPC;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.Web;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Diagnostics;

namespace AlmeZo.CALLEDOR.Utilities.IPC
{
  public class CALLEDORDebugPageIPC
  {
    private const string m_strLocalHost = "127.0.0.1";

    // Debug
    private const ushort MU_TURN_ON_DEBUG_REQUEST = 4;
    private const ushort MU_TURN_ON_DEBUG_REPLY = 5;
    private const ushort MU_TURN_OFF_DEBUG_REQUEST = 6;
    private const ushort MU_TURN_OFF_DEBUG_REPLY = 7;
    private const ushort MU_SET_DEBUG_LEVEL_REQUEST = 15;
    private const ushort MU_SET_DEBUG_LEVEL_REPLY = 16;
    private const ushort MU_TURN_ON_TVCS_DEBUG_REQUEST = 17;
    private const ushort MU_TURN_ON_TVCS_DEBUG_REPLY = 18;

    // Command handler debug
    private const ushort SC_UPDATE_CMD_HANDLER_DEBUG_MODE_REQUEST = 2321;
    private const ushort SC_UPDATE_CMD_HANDLER_DEBUG_MODE_REPLY = 2322;
    private const ushort SC_UPDATE_CAS_HANDLER_DEBUG_MODE_REQUEST = 2327;
    private const ushort SC_UPDATE_CAS_HANDLER_DEBUG_MODE_REPLY = 2328;

    // CDT
    private const ushort MU_BEGIN_CDT_REQUEST = 1001;
    private const ushort MU_QUERY_CDT_REQUEST = 1002;
    private const ushort MU_STOP_CDT_REQUEST = 1003;
    private const ushort MU_CDT_REQUEST = 1005;
    /// <summary>
    /// The value of DoCDTAction's action argument that selects the stop request; any other value
    /// selects begin.
    /// </summary>
    private const int MU_END_CDT_ID = 1;

    /// <summary>
    /// Always sends the TVCS debug request id, with bEnable carried as a ushort flag of 1 or 0, so
    /// turning debug on and off uses the same command.
    /// </summary>
    public void UpdateMsgReceiverDebugStatus(int nPort, bool bEnable)
    {
      ushort usRequestCommand = MU_TURN_ON_TVCS_DEBUG_REQUEST;
      ushort usReplyCommand = MU_TURN_ON_TVCS_DEBUG_REPLY;
      byte[] recvByteArray;
      ushort usEnabled = 0;
      if (bEnable) usEnabled = 1;

      using (StreamBuffer sbuifToAgent = new StreamBuffer())
      {
        sbuifToAgent.AddSalt(Helper.Secret);
        sbuifToAgent.AddUInt16(usRequestCommand);
        sbuifToAgent.AddUInt16(usEnabled);
        recvByteArray = sbuifToAgent.MemStream.ToArray();

        IPC.IPCClient clientToAgent = new IPC.IPCClient(m_strLocalHost, nPort);
        byte[] recvBuf = clientToAgent.Send(sbuifToAgent);
        // The reply id is read straight from bytes 0 and 1 with BitConverter, so it follows the
        // machine's byte order. A reply shorter than two bytes throws.
        ushort recvCmd = BitConverter.ToUInt16(recvBuf, 0);
        Trace.Assert(recvCmd == usReplyCommand);
      }
    }

    /// <summary>
    /// Uses the same layout as the on/off message plus a 32-bit level after the flag. For example,
    /// enabling with level 3 sends id 15, then 1, then 3.
    /// </summary>
    public void SetBRAVIBEXProcessDebugLevel(int nPort, bool bEnable, int nDebugLevel)
    {
      ushort usRequestCommand = MU_SET_DEBUG_LEVEL_REQUEST;
      ushort usReplyCommand = MU_SET_DEBUG_LEVEL_REPLY;
      byte[] recvByteArray;
      ushort usEnabled = 0;
      if (bEnable) usEnabled = 1;

      using (StreamBuffer sbuifToAgent = new StreamBuffer())
      {
        sbuifToAgent.AddSalt(Helper.Secret);
        sbuifToAgent.AddUInt16(usRequestCommand);
        sbuifToAgent.AddUInt16(usEnabled);
        sbuifToAgent.AddInt32(nDebugLevel);
        recvByteArray = sbuifToAgent.MemStream.ToArray();

        IPC.IPCClient clientToAgent = new IPC.IPCClient(m_strLocalHost, nPort);
        byte[] recvBuf = clientToAgent.Send(sbuifToAgent);
        ushort recvCmd = BitConverter.ToUInt16(recvBuf, 0);
        Trace.Assert(recvCmd == usReplyCommand);
      }
    }

    public void UpdateProcessDebugStatus(int port, bool bEnable)
    {
      ushort usRequestCommand = MU_TURN_OFF_DEBUG_REQUEST;
      ushort usReplyCommand = MU_TURN_OFF_DEBUG_REPLY;

      // Unlike the TVCS variant, on and off are separate commands. True sends id 4 and expects 5,
      // false sends 6 and expects 7, and no flag follows the id.
      if (bEnable)
      {
        usRequestCommand = MU_TURN_ON_DEBUG_REQUEST;
        usReplyCommand = MU_TURN_ON_DEBUG_REPLY;
      }
      byte[] recvByteArray = null;

      using (StreamBuffer sbuifToAgent = new StreamBuffer())
      {
        sbuifToAgent.AddSalt(Helper.Secret);
        sbuifToAgent.AddUInt16(usRequestCommand);
        recvByteArray = sbuifToAgent.MemStream.ToArray();

        IPC.IPCClient clientToAgent = new IPC.IPCClient(m_strLocalHost, port);
        byte[] recvBuf = clientToAgent.Send(sbuifToAgent);
        ushort recvCmd = BitConverter.ToUInt16(recvBuf, 0);
        Trace.Assert(recvCmd == usReplyCommand);
      }
    }

    /// <summary>
    /// Writes the level, then the handler count, then each name as an ANSI string. An empty list
    /// sends a count of 0, and a null list throws before anything is sent.
    /// </summary>
    private void updateHandlerDebugLevel(int nPort, int nLevel, List<string> handlerList,
                                          ushort usRequest, ushort usReply)
    {
      using (StreamBuffer sbuifToAgent = new StreamBuffer())
      {
        sbuifToAgent.AddSalt(Helper.Secret);
        sbuifToAgent.AddUInt16(usRequest);
        sbuifToAgent.AddInt(nLevel);
        sbuifToAgent.AddInt(handlerList.Count);
        foreach (String handlerName in handlerList)
        {
          sbuifToAgent.AddAnsiStr(handlerName);
        }

        IPC.IPCClient clientToAgent = new IPC.IPCClient(m_strLocalHost, nPort);
        byte[] recvBuf = clientToAgent.Send(sbuifToAgent);
        // The id is read as a signed short and widened to int before it is compared with the
        // ushort reply id. The reply ids passed in (2322 and 2328) are below 32768, so the values
        // match.
        int recvCmd = BitConverter.ToInt16(recvBuf, 0);
        Trace.Assert(recvCmd == usReply);
      }
    }

    /// <summary>
    /// Command-handler variant: sends request 2321 and expects reply 2322.
    /// </summary>
    public void UpdateCmdHandlerDebugLevel(int nPort, int nLevel, List<string> handlerList)
    {
      updateHandlerDebugLevel(nPort, nLevel,
                              handlerList,
                              SC_UPDATE_CMD_HANDLER_DEBUG_MODE_REQUEST,
                              SC_UPDATE_CMD_HANDLER_DEBUG_MODE_REPLY);
    }

    /// <summary>
    /// Builds the same message as UpdateCmdHandlerDebugLevel, but with ids 2327 and 2328.
    /// </summary>
    public void UpdateCasHandlerDebugLevel(int nPort, int nLevel, List<string> handlerList)
    {
      updateHandlerDebugLevel(nPort, nLevel,
                              handlerList,
                              SC_UPDATE_CAS_HANDLER_DEBUG_MODE_REQUEST,
                              SC_UPDATE_CAS_HANDLER_DEBUG_MODE_REPLY);
    }

    // Add to support CDT
    public string DoCDTAction(int nCmdProcessorPort, string userGuid, int action, int ndebugTime)
    {
      string strMessage = string.Empty;
      uint unStatus = 0;
      // Begin and stop both travel under the outer CDT id 1005, with the specific action as a
      // second ushort. Action 1 gives 1003; anything else gives 1001.
      ushort nAction = MU_BEGIN_CDT_REQUEST;

      if (action == MU_END_CDT_ID)
      {
        nAction = MU_STOP_CDT_REQUEST;
      }

      using (StreamBuffer sbuifToAgent = new StreamBuffer())
      {
        sbuifToAgent.AddSalt(Helper.Secret);
        sbuifToAgent.AddUInt16(MU_CDT_REQUEST);
        sbuifToAgent.AddUInt16(nAction);
        // The duration is sent as text; for example, 300 becomes the Unicode string "300".
        sbuifToAgent.AddUnicodeStr(ndebugTime.ToString()); // Time duration
        sbuifToAgent.AddUnicodeStr(userGuid);

        IPCClient clientToAgent = new IPCClient(m_strLocalHost, nCmdProcessorPort);
        byte[] recvBuf = clientToAgent.Send(sbuifToAgent);
        IPCBufferReader stream = new IPCBufferReader(recvBuf);

        // return status code. 0 for successfully. Others are failed.
        unStatus = stream.PopUInt32();
        // The status has to be popped first because it comes before the message in the reply. The
        // message is then returned whatever the status was.
        strMessage = stream.PopUnicodeStr();
      }
      return strMessage;
    }

    public string GetCDTStatus(int nCmdProcessorPort)
    {
      string strMessage = string.Empty;
      uint unStatus = 0;

      using (StreamBuffer sbuifToAgent = new StreamBuffer())
      {
        sbuifToAgent.AddSalt(Helper.Secret);
        sbuifToAgent.AddUInt16(MU_CDT_REQUEST);
        sbuifToAgent.AddUInt16(MU_QUERY_CDT_REQUEST);
        // The duration and user slots are filled with empty strings, so the query keeps the same
        // layout as DoCDTAction's request.
        sbuifToAgent.AddUnicodeStr(string.Empty);
        sbuifToAgent.AddUnicodeStr(string.Empty);

        IPCClient clientToAgent = new IPCClient(m_strLocalHost, nCmdProcessorPort);
        byte[] recvBuf = clientToAgent.Send(sbuifToAgent);
        IPCBufferReader stream = new IPCBufferReader(recvBuf);

        // return status code. 0 for successfully. Others are failed.
        unStatus = stream.PopUInt32();
        // On status 0, the CDT status text follows and is returned. Otherwise the status number
        // itself is returned as text (for example, 5 becomes "5"), and no string is read.
        if (unStatus == 0)
          strMessage = stream.PopUnicodeStr(); // return CDT status
        else
          strMessage = unStatus.ToString();// return error code
      }
      return strMessage;
    }
  }
}
