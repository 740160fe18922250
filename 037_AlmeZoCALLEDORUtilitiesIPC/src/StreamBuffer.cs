/*
 * Collects request fields as IBufferElement objects and serializes them on demand into a packet: a
 * 4-byte total length, byte-reversed through Helper.ntohl, followed by each element's bytes in the
 * order added. Both the total length and the serialized MemoryStream are cached. Every Add clears
 * the cached length and closes the cached stream, so the next read rebuilds them. The Add methods
 * return the same instance so calls can be chained, and Dispose closes the cached stream.
 */
namespace AlmeZo.CALLEDOR.Utilities.IPC
{
    using System;
    using System.Collections.Generic;
    using System.IO;


    /// <summary>
    /// Class StreamBuffer
    /// </summary>
    public class StreamBuffer : IDisposable
    {
        /// <summary>
        /// Elements in write order; the receiver reads fields in this same order.
        /// </summary>
        List<IBufferElement> m_datas = new List<IBufferElement>();
        MemoryStream m_ms = null;
        /// <summary>
        /// Cached packet size, where 0 means not yet computed; a computed value is always at least
        /// 4, so 0 never collides with a real size.
        /// </summary>
        int m_totalLen = 0;

        /// <summary>
        /// Add
        /// </summary>
        /// <param name="buf"></param>
        public void Add(IBufferElement buf)
        {
            m_datas.Add(buf);
            m_totalLen = 0;
            if (m_ms != null)
            {
                // Closing here also invalidates any MemoryStream a caller got earlier from
                // MemStream.
                m_ms.Close();
                m_ms = null;
            }
        }

        /// <summary>
        /// AddBool
        /// </summary>
        public StreamBuffer AddBool(bool n)
        {
            Add(new BoolBuffer(n));
            return this;
        }

        public StreamBuffer AddInt(int n)
        {
            Add(new IntBuffer(n));
            return this;
        }

        /// <summary>
        /// AddInt16
        /// </summary>
        public StreamBuffer AddInt16(Int16 n)
        {
            Add(new Int16Buffer(n));
            return this;
        }

        public StreamBuffer AddInt32(Int32 n)
        {
            Add(new Int32Buffer(n));
            return this;
        }

        public StreamBuffer AddUInt16(UInt16 n)
        {
            Add(new UInt16Buffer(n));
            return this;
        }

        /// <summary>
        /// AddUInt32
        /// </summary>
        public StreamBuffer AddUInt32(UInt32 n)
        {
            Add(new UInt32Buffer(n));
            return this;
        }

        /// <summary>
        /// AddSalt
        /// </summary>
        public StreamBuffer AddSalt(string salt)
        {
            Add(new SecretBuffer(salt));
            return this;
        }

        public StreamBuffer AddAnsiStr(string str)
        {
             Add(new AnsiStringBuffer(str));
             return this;
        }

        public StreamBuffer AddUnicodeStr(String str)
        {
             Add(new StringBuffer(str));
             return this;
         }

        public StreamBuffer AddByteArray(byte[] byteArray)
        {
            Add(new ByteArrayBuffer(byteArray));
            return this;
        }

        public int Length 
        { 
            get 
            {
                if (this.m_totalLen == 0)
                {
                    foreach (IBufferElement buf in m_datas)
                    {
                        this.m_totalLen += buf.Length;
                    }

                    // The total counts the 4-byte prefix itself, so a salt "abc" (4) plus an Int16
                    // (2) gives 10.
                    this.m_totalLen += 4; // length prefix
                }

                return this.m_totalLen;
            } 
        }

        /// <summary>
        /// MemStream
        /// </summary>
        public MemoryStream MemStream
        {
            get
            {
                if (m_ms == null)
                {
                    // initial ms and bw
                    m_ms = new MemoryStream();
                    System.IO.BinaryWriter bw = new System.IO.BinaryWriter(m_ms);

                    // write total length in network byte order
                    uint n = Helper.ntohl((uint)Length);
                    bw.Write(n);

                    // write buffer
                    foreach (IBufferElement data in m_datas)
                    {
                        data.Write(bw);
                    }
                }
                // The stream position is left at the end; IPCClient reads it with ToArray, which
                // ignores position.
                return m_ms;
            }
        }

        /// <summary>
        /// Builds a new stream on every call, without the length prefix and without caching; the
        /// caller owns the result, and its position ends after the last byte.
        /// </summary>
        public MemoryStream MemMsgStream
        {
            get
            {
                // initial ms and bw
                MemoryStream _ms = new MemoryStream();
                System.IO.BinaryWriter _bw = new System.IO.BinaryWriter(_ms);

                // write buffer
                foreach (IBufferElement data in m_datas)
                {
                    data.Write(_bw);
                }

                return _ms;
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Only the cached stream is released; the element list stays, so a later MemStream
            // read rebuilds it.
            if (m_ms != null)
            {
                m_ms.Close();
                m_ms = null;
            }
        }
    }
}
