/*
 * Holds a 16-byte identifier taken from a new or sequential Guid and prints it as hex in a
 * 12-8-4-4-4 digit layout.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace AlmeZo.CALLEDOR.LogProcessor
{
    public sealed class Tuid
    {
        const string TUID_FORMAT = "{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}-{6:X2}{7:X2}{8:X2}{9:X2}-{10:X2}{11:X2}-{12:X2}{13:X2}-{14:X2}{15:X2}";
        private byte[] m_tuid;

        private Tuid()
        {
        }

        public static Tuid NewTUID()
		{
			Tuid tuid = new Tuid();
            tuid.m_tuid = Guid.NewGuid().ToByteArray();
            return tuid;
		}

        public static Tuid NewSequentialTUIDForString()
        {
            return ConvertGuidToTuid(SequentialGUIDGenerator.NewSequentialGUIDForString());
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // First four bytes reversed, then 5,4 and 7,6, then 8 to 15 in order, so the digits
            // follow Guid.ToString: 00112233-4455-6677-8899-AABBCCDDEEFF prints as
            // 001122334455-66778899-AABB-CCDD-EEFF.
            sb.AppendFormat(TUID_FORMAT,
                m_tuid[3],
                m_tuid[2],
                m_tuid[1],
                m_tuid[0],
                m_tuid[5],
                m_tuid[4],
                m_tuid[7],
                m_tuid[6],
                m_tuid[8],
                m_tuid[9],
                m_tuid[10],
                m_tuid[11],
                m_tuid[12],
                m_tuid[13],
                m_tuid[14],
                m_tuid[15]
                );
            return sb.ToString();
        }

        public static Tuid ConvertGuidToTuid(Guid guid)
        {
            Tuid tuid = new Tuid();
            tuid.m_tuid = guid.ToByteArray();
            return tuid;
        }
    }

}
