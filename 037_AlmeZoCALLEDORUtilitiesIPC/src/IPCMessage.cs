/*
 * Frames incoming IPC messages as a fixed-size header followed by a body. The header's first four
 * bytes hold the total message length in big-endian order, and the secret's length plus one byte
 * follows them. IPCMessageHeader decodes that length into a body size. Once the header decodes,
 * IPCMessage allocates a body buffer of exactly that size.
 */
using System;
using System.Linq;

namespace AlmeZo.CALLEDOR.Utilities.IPC
{
  public class IPCMessageHeader
  {
    private byte[]       m_header       = null;
    /// <summary>
    /// One byte more than the secret. With the 4-byte length in front, a secret of length 16 gives
    /// a header of 4 + 17 = 21 bytes.
    /// </summary>
    private static readonly int SECRET_LENGTH = Helper.Secret.Length + 1;
    private static readonly int HEADER_LENGTH = sizeof(uint) + SECRET_LENGTH;
    private uint         m_body_length  = 0;

    public static int HeaderLength
    {
      get
      {
        return HEADER_LENGTH;
      }
    }

    public uint BodyLength
    {
      get
      {
        return m_body_length;
      }
    }

    public byte[] Header
    {
      get
      {
        return m_header;
      }
    }


    public IPCMessageHeader()
    {
      m_header = new byte[HEADER_LENGTH];
    }


    public bool DecodeHeader()
    {
      uint total_length = 0;
      int total_length_size = sizeof(uint);
      byte[] header_byte = new byte[total_length_size];

      // Copy header of whole message.
      Array.Copy(m_header, header_byte, total_length_size);

      // Decode the length of whole message as big endian
      if (BitConverter.IsLittleEndian)
      {
        Array.Reverse(header_byte);
      }
        
      total_length = BitConverter.ToUInt32(header_byte, 0);
      // The total includes the header. A total of 100 with a 21-byte header gives a 79-byte body.
      // A total no larger than the header means no body and returns false.
      if (total_length <= (uint)IPCMessageHeader.HeaderLength)
      {
        m_body_length = 0;
        return false;
      }
      total_length -= (uint)IPCMessageHeader.HeaderLength;
      m_body_length = total_length;

      if (m_body_length <= 0)
      {
        return false;
      }
      else
      {
        return true;
      }
    }
    
  }


  public class IPCMessage
  {
    private IPCMessageHeader m_header = null;
    private byte[] m_body = null;

    public byte[] Body
    {
      get
      {
        return m_body;
      }
    }

    public IPCMessage()
    {
      m_header = new IPCMessageHeader();
    }

    public uint BodyLength
    {
      get
      {
        return m_header.BodyLength;
      }
    }

    public byte[] Header
    {
      get
      {
        return m_header.Header;
      }
    }

    public bool DecodeHeader()
    {
      bool bRet = false;

      if (m_header.DecodeHeader())
      {
        // The body buffer is allocated only after a successful decode, so Body stays null until
        // then.
        m_body = new byte[m_header.BodyLength];
        bRet = true;
      }
      return bRet;
    }

  }
}
