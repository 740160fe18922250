/*
 * Decodes a reply byte array field by field from the front. A cursor is advanced by each Pop
 * method by the bytes it consumed, so fields must be popped in the order the peer wrote them.
 * Numbers are read with BitConverter in host byte order. Strings are read as a 4-byte length
 * followed by text whose length includes its terminator.
 */
namespace AlmeZo.CALLEDOR.Utilities.IPC
{
    using System.Text;

    using System;
    using System.Net.Sockets;



    public class IPCBufferReader
    {
        byte[] m_data;
        /// <summary>
        /// Byte offset of the next unread field; it only moves forward.
        /// </summary>
        int m_iCurrPos = 0;

        public IPCBufferReader(byte[] data)
        {
            m_data = data;
        }

        /// <summary>
        /// Copy an byte array into an new array.
        /// </summary>
        /// <param name="data">the source array</param>
        /// <param name="iBeginIdx">The source array's index to be copied as the begining</param>
        /// <param name="iSize">The size to be copied.</param>
        public static byte[] CopyByteArray(ref byte[] data, int iBeginIdx, int iSize)
        {
            // Copies byte by byte; reading past the end of data throws IndexOutOfRangeException,
            // which is how a short reply surfaces in the Pop methods.
            byte[] tmpByteArray = new byte[iSize];
            for (int i = 0; i < iSize; i++)
            {
                tmpByteArray[i] = data[iBeginIdx + i];
            }
            return tmpByteArray;
        }

        public byte[] Buffer
        {
            get
            {
                return m_data;
            }
        }

        public bool PopBool()
        {
            byte[] temp = CopyByteArray(ref m_data, m_iCurrPos, sizeof(bool));
            bool dataRead = BitConverter.ToBoolean(temp, 0);
            
            m_iCurrPos += sizeof(bool);

            return dataRead;
        }

        public Int16 PopInt16()
        {
            byte[] temp = CopyByteArray(ref m_data, m_iCurrPos, sizeof(Int16));
            Int16 dataRead = BitConverter.ToInt16(temp, 0);

            m_iCurrPos += sizeof(Int16);

            return dataRead;
        }

        public UInt16 PopUInt16()
        {
            byte[] temp = CopyByteArray(ref m_data, m_iCurrPos, sizeof(UInt16));
            UInt16 dataRead = BitConverter.ToUInt16(temp, 0);

            m_iCurrPos += sizeof(UInt16);

            return dataRead;
        }

        public Int32 PopInt32()
        {
            byte[] temp = CopyByteArray(ref m_data, m_iCurrPos, sizeof(Int32));
            Int32 dataRead = BitConverter.ToInt32(temp, 0);

            m_iCurrPos += sizeof(Int32);

            return dataRead;
        }

        public UInt32 PopUInt32()
        {
            byte[] temp = CopyByteArray(ref m_data, m_iCurrPos, sizeof(UInt32));
            UInt32 dataRead = BitConverter.ToUInt32(temp, 0);

            m_iCurrPos += sizeof(UInt32);

            return dataRead;
        }

        public string PopUnicodeStrFromAsciiStr()
        {
            //get 4-byte length of ansi string
            int iLength = PopInt32();

            // The prefix counts a trailing NUL, so one byte fewer is decoded and the full count is
            // skipped: a length of 4 over 'a','b','c',0 yields "abc" and moves the cursor by 4.
            string strDataRead = Encoding.ASCII.GetString(m_data, m_iCurrPos, iLength - 1);

            m_iCurrPos += iLength;

            return strDataRead;
        }

        public string PopUnicodeStr()
        {
            //get 4-byte length of unicode string
            int iLength = PopInt32();
            // Same rule with a two-byte terminator: a prefix of 6 decodes 4 bytes as "ab" in
            // little-endian UTF-16 and skips all 6.
            string strDataRead = Encoding.Unicode.GetString(m_data, m_iCurrPos, iLength - 2);

            m_iCurrPos += iLength;

            return strDataRead;
        }

        /// <summary>
        /// Pops a UTF-16 string and compares it for exact equality with the key from
        /// CommonRegistry; the field is consumed whether or not it matches.
        /// </summary>
        public bool PopAndCheckInternalIPCKey()
        {
            bool iRet = false;
            string strIPCKey = CommonRegistry.GetCalledorInternalIPCKey();

            string isKey = PopUnicodeStr();
            if (isKey == strIPCKey)
                iRet = true;

            return iRet;
        }
    }
}
