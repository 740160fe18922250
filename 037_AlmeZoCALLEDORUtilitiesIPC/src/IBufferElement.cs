/*
 * Defines the contract StreamBuffer serializes: each element reports its byte count in Length and
 * writes exactly that many bytes in Write.
 */
namespace AlmeZo.CALLEDOR.Utilities.IPC
{
    using System.Text;
    using System.IO;

    public abstract class IBufferElement
    {
        protected int m_length;
        public int Length { get { return m_length; } }

        public abstract BinaryWriter Write(BinaryWriter br);
    }

    public class SecretBuffer : IBufferElement
    {
        byte[] m_data = null;
        public SecretBuffer(string data)
        {
            m_data = Encoding.ASCII.GetBytes(data);
            // The extra byte is the NUL written after the text, so "abc" gives a Length of 4.
            m_length = m_data.Length + 1;
        }
        public override BinaryWriter Write(BinaryWriter br)
        {
            br.Write(m_data);
            br.Write((byte)0);
            return br;
        }
    }
}
