using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

// The product's message blob library (AlmeZo.CALLEDOR.MCP, also named AlmeZo.TMCM.MCP by its
// callers; the callers' using lines were joined to this one name). No part holds it: written from
// its callers (LogProcessor's field commands and actions, 052 BlobParser, 139 SyncSo_Pull) with the
// members they call; stubs/MCP (the kernel that sends a message to a product) uses this Message. A message is a run of elements: Int32 id, UInt16 data type, UInt32 length,
// then the value; numbers (and UTF-16 text) in network (big-endian) or host (little-endian) order.
// A group holds a message; an array holds a run of group elements.
namespace AlmeZo.CALLEDOR.MCP
{
    public enum DataType : ushort
    {
        DATATYPE_STR_ANSI = 1,
        DATATYPE_STR_UNICODE = 2,
        DATATYPE_BYTES = 3,
        DATATYPE_INT16 = 4,
        DATATYPE_UINT16 = 5,
        DATATYPE_INT32 = 6,
        DATATYPE_UINT32 = 7,
        DATATYPE_INT64 = 8,
        DATATYPE_INT16_ARRAY = 9,
        DATATYPE_UINT16_ARRAY = 10,
        DATATYPE_GROUP = 100,
        DATATYPE_ARRAY = 102,
        // the names 139 and 140 use
        MTString = DATATYPE_STR_UNICODE, MTS = DATATYPE_STR_UNICODE, STRING = DATATYPE_STR_UNICODE,
        MTUInt16 = DATATYPE_UINT16, USHORT = DATATYPE_UINT16,
        MTUInt32 = DATATYPE_UINT32, MTUI = DATATYPE_UINT32, UINT = DATATYPE_UINT32
    }

    public interface IMsgElement
    {
        int ID { get; }
        DataType DataType { get; }
        Message GetGroup();
    }

    public interface IMsgElementArray
    {
        int Count { get; }
        MsgElement this[int index] { get; }
    }

    public class MsgElement : IMsgElement, IMsgElementArray
    {
        readonly byte[] m_value;
        readonly bool m_network;
        readonly Message m_owner;
        List<MsgElement> m_array;

        public MsgElement(int id, DataType type, byte[] value, bool network, Message owner)
        {
            ID = id; DataType = type; m_value = value; m_network = network; m_owner = owner;
        }

        public int ID { get; private set; }
        public DataType DataType { get; private set; }
        internal byte[] Value { get { return m_value; } }
        internal bool Network { get { return m_network; } }

        // integers of any width (1, 2, 4 or 8 bytes) are read as their data type says and widened
        long integer()
        {
            byte[] b = (byte[])m_value.Clone();
            if (m_network == BitConverter.IsLittleEndian) Array.Reverse(b);
            switch (b.Length)
            {
                case 1: return b[0];
                case 2: return DataType == DataType.DATATYPE_UINT16 ? (long)BitConverter.ToUInt16(b, 0) : BitConverter.ToInt16(b, 0);
                case 4: return DataType == DataType.DATATYPE_UINT32 ? (long)BitConverter.ToUInt32(b, 0) : BitConverter.ToInt32(b, 0);
                case 8: return BitConverter.ToInt64(b, 0);
                default: throw new InvalidCastException("Element " + ID + " (" + DataType + ", " + b.Length + " bytes) is not an integer");
            }
        }

        public string GetString()
        {
            if (DataType == DataType.DATATYPE_STR_ANSI) return Encoding.UTF8.GetString(m_value).TrimEnd('\0');
            if (DataType != DataType.DATATYPE_STR_UNICODE) throw new InvalidCastException("Element " + ID + " is " + DataType + ", not a string");
            return (m_network ? Encoding.BigEndianUnicode : Encoding.Unicode).GetString(m_value).TrimEnd('\0');
        }
        public short GetInt16() { return (short)integer(); }
        public ushort GetUint16() { return (ushort)integer(); }
        public int GetInt32() { return (int)integer(); }
        public uint GetUint32() { return (uint)integer(); }
        public long GetInt64() { return integer(); }
        public byte[] GetBytes() { return (byte[])m_value.Clone(); }

        public Message GetGroup()
        {
            if (DataType != DataType.DATATYPE_GROUP) throw new InvalidCastException("Element " + ID + " is " + DataType + ", not a group");
            return Message.Parse(m_value, 0, m_value.Length, m_network, m_owner == null ? null : m_owner.Root);
        }

        public IMsgElementArray GetElementArray()
        {
            if (DataType != DataType.DATATYPE_ARRAY) throw new InvalidCastException("Element " + ID + " is " + DataType + ", not an array");
            if (m_array == null)
                m_array = new List<MsgElement>(Message.Parse(m_value, 0, m_value.Length, m_network, m_owner == null ? null : m_owner.Root).Elements);
            return this;
        }

        int IMsgElementArray.Count { get { return m_array.Count; } }
        MsgElement IMsgElementArray.this[int index] { get { return m_array[index]; } }
    }

    public class MessageElementCollection : IEnumerable<MsgElement>
    {
        readonly List<MsgElement> m_list = new List<MsgElement>();

        public int Count { get { return m_list.Count; } }
        public bool Contains(int id) { return m_list.Exists(e => e.ID == id); }
        public MsgElement GetById(int id)
        {
            MsgElement e = m_list.Find(x => x.ID == id);
            if (e == null) throw new KeyNotFoundException("No element with ID=" + id);
            return e;
        }
        internal void Add(MsgElement e) { m_list.Add(e); }
        public IEnumerator<MsgElement> GetEnumerator() { return m_list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return m_list.GetEnumerator(); }
    }

    public class Message
    {
        readonly MessageElementCollection m_elements = new MessageElementCollection();
        Message m_root;

        public Message() { }

        public MessageElementCollection Elements { get { return m_elements; } }
        /// <summary>The outermost message this group belongs to (itself for a whole message).</summary>
        public Message Root { get { return m_root ?? this; } }

        /// <summary>The elements as (id, value) pairs: uint, ushort, string, a nested Message, ... (MCPKernel's JSON).</summary>
        public List<KeyValuePair<int, object>> Items
        {
            get
            {
                var items = new List<KeyValuePair<int, object>>();
                foreach (MsgElement e in m_elements)
                {
                    object v;
                    switch (e.DataType)
                    {
                        case DataType.DATATYPE_STR_ANSI: case DataType.DATATYPE_STR_UNICODE: v = e.GetString(); break;
                        case DataType.DATATYPE_INT16: v = e.GetInt16(); break;
                        case DataType.DATATYPE_UINT16: v = e.GetUint16(); break;
                        case DataType.DATATYPE_INT32: v = e.GetInt32(); break;
                        case DataType.DATATYPE_UINT32: v = e.GetUint32(); break;
                        case DataType.DATATYPE_INT64: v = e.GetInt64(); break;
                        case DataType.DATATYPE_GROUP: v = e.GetGroup(); break;
                        default: v = e.GetBytes(); break;
                    }
                    items.Add(new KeyValuePair<int, object>(e.ID, v));
                }
                return items;
            }
        }

        public Newtonsoft.Json.Linq.JArray ToJson()
        {
            var a = new Newtonsoft.Json.Linq.JArray();
            foreach (var i in Items)
                a.Add(new Newtonsoft.Json.Linq.JArray(i.Key, i.Value is Message m ? (Newtonsoft.Json.Linq.JToken)m.ToJson() : Newtonsoft.Json.Linq.JToken.FromObject(i.Value)));
            return a;
        }

        public void Add(int id, string value) { addValue(id, DataType.DATATYPE_STR_UNICODE, Encoding.Unicode.GetBytes(value ?? string.Empty)); }
        public void Add(int id, short value) { addValue(id, DataType.DATATYPE_INT16, BitConverter.GetBytes(value)); }
        public void Add(int id, ushort value) { addValue(id, DataType.DATATYPE_UINT16, BitConverter.GetBytes(value)); }
        public void Add(int id, int value) { addValue(id, DataType.DATATYPE_INT32, BitConverter.GetBytes(value)); }
        public void Add(int id, uint value) { addValue(id, DataType.DATATYPE_UINT32, BitConverter.GetBytes(value)); }
        public void Add(int id, long value) { addValue(id, DataType.DATATYPE_INT64, BitConverter.GetBytes(value)); }
        public void Add(int id, byte[] value) { addValue(id, DataType.DATATYPE_BYTES, value); }
        public void Add(int id, Message group) { m_elements.Add(new MsgElement(id, DataType.DATATYPE_GROUP, group.ToHostStream(), false, this)); }
        public void Add(int id, Message[] groups)
        {
            Message arr = new Message();
            foreach (Message g in groups) arr.Add(id, g);
            m_elements.Add(new MsgElement(id, DataType.DATATYPE_ARRAY, arr.ToHostStream(), false, this));
        }

        // values added here are kept in host order
        void addValue(int id, DataType type, byte[] hostBytes)
        {
            if (BitConverter.IsLittleEndian == false) throw new NotSupportedException("big-endian host");
            m_elements.Add(new MsgElement(id, type, hostBytes, false, this));
        }

        public static Message FromNetworkStream(byte[] buffer, int offset, int count) { return Parse(buffer, offset, count, true, null); }
        public static Message FromHostStream(byte[] buffer, int offset, int count) { return Parse(buffer, offset, count, false, null); }
        public byte[] ToNetworkStream() { return write(true); }
        public byte[] ToHostStream() { return write(false); }

        internal static Message Parse(byte[] buffer, int offset, int count, bool network, Message root)
        {
            Message msg = new Message { m_root = root };
            int end = offset + count;
            while (offset < end)
            {
                if (end - offset < 10) throw new FormatException("Truncated element header at byte " + offset);
                int id = (int)readUInt(buffer, offset, 4, network);
                DataType type = (DataType)readUInt(buffer, offset + 4, 2, network);
                uint len = readUInt(buffer, offset + 6, 4, network);
                offset += 10;
                if (len > end - offset) throw new FormatException("Element " + id + " claims " + len + " bytes, " + (end - offset) + " left");
                byte[] value = new byte[len];
                Buffer.BlockCopy(buffer, offset, value, 0, (int)len);
                offset += (int)len;
                msg.m_elements.Add(new MsgElement(id, type, value, network, msg));
            }
            return msg;
        }

        static uint readUInt(byte[] b, int at, int size, bool network)
        {
            uint v = 0;
            for (int i = 0; i < size; i++)
                v |= (uint)b[at + (network ? size - 1 - i : i)] << (8 * i);
            return v;
        }

        byte[] write(bool network)
        {
            MemoryStream ms = new MemoryStream();
            foreach (MsgElement e in m_elements)
            {
                byte[] value = e.Value;
                bool fromNetwork = e.Network;
                if (e.DataType == DataType.DATATYPE_GROUP || e.DataType == DataType.DATATYPE_ARRAY)
                {
                    Message inner = Parse(value, 0, value.Length, fromNetwork, Root);
                    value = inner.write(network);
                }
                else if (fromNetwork != network)
                {
                    value = (byte[])value.Clone();
                    int unit = e.DataType == DataType.DATATYPE_STR_UNICODE || e.DataType == DataType.DATATYPE_INT16_ARRAY || e.DataType == DataType.DATATYPE_UINT16_ARRAY ? 2
                        : (e.DataType >= DataType.DATATYPE_INT16 && e.DataType <= DataType.DATATYPE_INT64 ? value.Length : 1);
                    for (int i = 0; unit > 1 && i + unit <= value.Length; i += unit) Array.Reverse(value, i, unit);
                }
                writeUInt(ms, (uint)e.ID, 4, network);
                writeUInt(ms, (uint)e.DataType, 2, network);
                writeUInt(ms, (uint)value.Length, 4, network);
                ms.Write(value, 0, value.Length);
            }
            return ms.ToArray();
        }

        static void writeUInt(Stream s, uint v, int size, bool network)
        {
            for (int i = 0; i < size; i++)
                s.WriteByte((byte)(v >> (8 * (network ? size - 1 - i : i))));
        }
    }
}
