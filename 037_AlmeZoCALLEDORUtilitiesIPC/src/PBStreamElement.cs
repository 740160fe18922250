/*
 * Provides the concrete elements that StreamBuffer writes: length-prefixed ASCII and UTF-16
 * strings, fixed-size integers and booleans, and raw byte arrays. Each constructor sets Length to
 * the exact bytes its Write emits, because StreamBuffer sums these values into the packet's length
 * prefix. Numbers are written through BinaryWriter in little-endian order.
 */
using System;

namespace AlmeZo.CALLEDOR.Utilities.IPC
{
    public class AnsiStringBuffer : IBufferElement
    {
        byte[] m_data = null;
        public AnsiStringBuffer(string data)
        {
            m_data = System.Text.Encoding.ASCII.GetBytes(data);
            // Layout is a four-byte count, the text, then a NUL, so "abc" writes 4, then 3 bytes
            // and a zero, 8 bytes in all.
            m_length = m_data.Length + 1 + 4;
        }

        public override System.IO.BinaryWriter Write(System.IO.BinaryWriter br)
        {
            // The prefix counts the NUL but not itself, which matches what
            // IPCBufferReader.PopUnicodeStrFromAsciiStr expects.
            br.Write(m_data.Length + 1);
            br.Write(m_data);
            br.Write((byte)0);
            return br;
        }
    }

    public class StringBuffer : IBufferElement
    {
        byte[] m_data = null;

        public StringBuffer(string data)
        {
            m_data = System.Text.Encoding.Unicode.GetBytes(data);
            // UTF-16 takes two bytes per character plus a two-byte terminator: "ab" gives 4 data
            // bytes, a prefix of 6 and 10 bytes in total.
            m_length = m_data.Length + 2 + 4;   
        }

        public override System.IO.BinaryWriter Write(System.IO.BinaryWriter br)
        {
            byte[] zeroAry = new byte[2];

            br.Write(m_data.Length + 2);
            br.Write(m_data);
            br.Write(zeroAry);
            return br;
        }
    }

    public class BoolBuffer : IBufferElement
    {
        bool m_data = false;

        public BoolBuffer(bool data)
        {
            // BinaryWriter writes a bool as a single byte.
            m_length = 1;
            m_data = data;
        }

        public bool Data
        {
            get { return m_data; }
            // Changing Data after the element is added does not reset StreamBuffer's cached stream
            // or length.
            set { m_data = value; }
        }
        public override System.IO.BinaryWriter Write(System.IO.BinaryWriter br)
        {
            br.Write(m_data);
            return br;
        }
    }

    /// <summary>
    /// IntBuffer and Int32Buffer write the same four bytes; StreamBuffer exposes them as AddInt and
    /// AddInt32.
    /// </summary>
    public class IntBuffer : IBufferElement
    {
        int m_data = 0;

        public IntBuffer(int data)
        {
            m_length = 4;
			m_data = data;
        }

        public int Data
        {
            get { return m_data; }
            set { m_data = value; }
        }
        public override System.IO.BinaryWriter Write(System.IO.BinaryWriter br)
        {
            br.Write(m_data);
            return br;
        }
    }

    public class Int16Buffer : IBufferElement
    {
        Int16 m_data = 0;

        public Int16Buffer(Int16 data)
        {
            m_data = data;
            m_length = 2;
        }

        public override System.IO.BinaryWriter Write(System.IO.BinaryWriter br)
        {
            br.Write(m_data);
            return br;
        }
    }

    public class Int32Buffer : IBufferElement
    {
        int m_data = 0;

        public Int32Buffer(Int32 data)
        {
            m_data = data;
            m_length = 4;
        }

        public override System.IO.BinaryWriter Write(System.IO.BinaryWriter br)
        {
            br.Write(m_data);
            return br;
        }
    }

    public class UInt16Buffer : IBufferElement
    {
        UInt16 m_data = 0;

        public UInt16Buffer(UInt16 data)
        {
            m_data = data;
            m_length = 2;
        }

        public override System.IO.BinaryWriter Write(System.IO.BinaryWriter br)
        {
            br.Write(m_data);
            return br;
        }
    }

    public class UInt32Buffer : IBufferElement
    {
        UInt32 m_data = 0;

        public UInt32Buffer(UInt32 data)
        {
            m_data = data;
            m_length = 4;
        }

        public override System.IO.BinaryWriter Write(System.IO.BinaryWriter br)
        {
            br.Write(m_data);
            return br;
        }
    }

    public class ByteArrayBuffer : IBufferElement
    {
        byte[] m_data = null;

        public ByteArrayBuffer(byte[] data)
        {
            // The input is copied, so later changes to the caller's array do not alter the packet;
            // a null array throws on data.Length.
            m_data = new byte[data.Length];
            m_length = data.Length;
            Array.Copy(data, m_data, m_length);
        }

        /// <summary>
        /// No length prefix is written, so the receiver must know the size some other way.
        /// </summary>
        public override System.IO.BinaryWriter Write(System.IO.BinaryWriter br)
        {
            br.Write(m_data);
            return br;
        }
    }
}
