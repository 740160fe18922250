/*
 * Serves one accepted connection. It completes the accept, reads a fixed-size header, reads the
 * body in as many receives as needed, passes the body to the response handler and sends back what
 * the handler wrote. Each step is started from the previous step's callback, so the order is
 * header, body, response, close. A receive error, a short header, a header that fails to decode,
 * or an early end of stream closes the socket.
 */
using System;
using System.Linq;
using System.Net.Sockets;

namespace AlmeZo.CALLEDOR.Utilities.IPC
{
  public class IPCSession : IDisposable
  {
    private Socket m_workSocket = null;
    private IPCMessage m_recv_msg = null;
    private IPCResponseHandler m_responseHandler = null;

    public IPCSession(IAsyncResult ar, IPCResponseHandler responseHandler)
    {
      // The listening socket arrives as the async state, and the accepted socket becomes this
      // session's work socket.
      m_workSocket = ((Socket)ar.AsyncState).EndAccept(ar);
      m_recv_msg = new IPCMessage();
      m_responseHandler = responseHandler;

      ReceiveMessage();
    }

    private void ReceiveMessage()
    {
      m_workSocket.BeginReceive(m_recv_msg.Header, 0, IPCMessageHeader.HeaderLength, 0,
                                  new AsyncCallback(ReadHeader), null);
    }

    private void ReadHeader(IAsyncResult ar)
    {
      int numOfHeaderReadin;
      try
      {
        numOfHeaderReadin = m_workSocket.EndReceive(ar);
      }
      catch
      {
        Dispose();
        return;
      }

      // The whole header must arrive in a single receive; a partial read closes the session.
      if (numOfHeaderReadin != IPCMessageHeader.HeaderLength)
      {
        Dispose();
        return;
      }
      else if (m_recv_msg.DecodeHeader() == false)
      {
        Dispose();
        return;
      }
      else
      {
        // The state 0 starts the running count of body bytes read.
        m_workSocket.BeginReceive(m_recv_msg.Body, 0, (int)m_recv_msg.BodyLength, 0,
                                    new AsyncCallback(ReadBody), 0);
      }
    }

    private void ReadBody(IAsyncResult ar)
    {
      int numOfBodyReadin;
      try
      {
        numOfBodyReadin = m_workSocket.EndReceive(ar);
      }
      catch
      {
        Dispose();
        return;
      }
      int totalBodyReadin = (int)ar.AsyncState + numOfBodyReadin;

      // A zero-byte read before the body is complete means the peer closed the connection.
      if (totalBodyReadin != m_recv_msg.BodyLength && numOfBodyReadin == 0)
      {
        Dispose();
        return;
      }
      else if (totalBodyReadin < m_recv_msg.BodyLength)
      {
        // For example, with a 79-byte body and 50 bytes read so far, the next receive asks for 29
        // bytes at offset 50 and passes 50 as its state.
        m_workSocket.BeginReceive(m_recv_msg.Body, totalBodyReadin, (int)m_recv_msg.BodyLength - totalBodyReadin, 0,
                                    new AsyncCallback(ReadBody), totalBodyReadin);
      }
      else
      {
        IPCBufferReader readBuffer = new IPCBufferReader(m_recv_msg.Body);
        StreamBuffer responseBuf = new StreamBuffer();

        // With no handler, the freshly created response buffer is sent as it is.
        if (m_responseHandler != null)
        {
          m_responseHandler.Invoke(readBuffer, ref responseBuf);
        }

        byte[] responseBytes = responseBuf.MemMsgStream.ToArray();
        m_workSocket.BeginSend(responseBytes, 0, responseBytes.Length, 0,
                                new AsyncCallback(WriteResponse), null);

        responseBuf.Dispose();
      }
    }

    private void WriteResponse(IAsyncResult ar)
    {
      try
      {
        int num = m_workSocket.EndSend(ar);        
        // The socket is closed only after the send completes.
        Dispose();
      }
      catch
      {
      }
    }

    public void Dispose()
    {
      if (m_workSocket != null)
      {
        m_workSocket.Close();
        m_workSocket = null;
      }
    }
  }
}
