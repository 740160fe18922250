/*
 * Process-wide buffer of byte blobs, reached through Instance. Push copies each blob with its
 * command type and a timestamp, adds its length to a running byte count, and calls the threshold
 * delegate while the lock is held once the count reaches the threshold. Flush hands the whole list
 * to a caller-supplied delegate, then empties the list and resets the count. The list, size,
 * threshold and delegate are static, and the only instance holds the lock.
 */
using System;
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.LogProcessor
{
    /// <summary>
    /// Thread-safe in-memory buffer for registration blobs, with a size threshold notification.
    /// </summary>
    public class SimpleMemoryBuffer
    {
        private object m_objThreadLock;
        private static List<RegBlob> m_List;
        private static uint m_iThresholdInByte;
        private static uint m_iSizeInByte;
        private static DataSizeMeetThresholdDelegate m_DataSizeMeetThresholdDelegate;

        /// <summary>
        /// the single instance.
        /// </summary>
        public static SimpleMemoryBuffer Instance
        {
            get
            {
                return SimpleMemoryBufferHolder.Instance;
            }
        }

        /// <summary>
        /// the current data size in bytes.
        /// </summary>
        public static uint Size
        {
            get
            {
                return m_iSizeInByte;
            }
        }

        public uint ThresholdInByte
        {
            get
            {
                return m_iThresholdInByte;
            }
            set
            {
                m_iThresholdInByte = value;
            }
        }

        public DataSizeMeetThresholdDelegate DataSizeMeetThreshold
        {
            set
            {
                m_DataSizeMeetThresholdDelegate = value;
            }
        }

        /// <summary>
        /// Private, so the nested holder creates the only instance; the null checks keep the static
        /// list from being replaced.
        /// </summary>
        private SimpleMemoryBuffer()
        {
            if (m_List == null)
            {
                m_List = new List<RegBlob>();
            }
            if (m_objThreadLock == null)
            {
                m_objThreadLock = new object();
            }
        }

        /// <summary>
        /// Copy the data into the buffer, and notify when the threshold is met.
        /// </summary>
        public bool Push(byte[] arrByteData, RegCmdType regCmdType)
        {
            DateTime now = DateTime.Now;
            lock (m_objThreadLock)
            {
                RegBlob blob = new RegBlob();
                blob.regCmdType = regCmdType;
                // The blob is copied, so the caller may reuse or change its array after Push
                // returns.
                blob.arrByteBlob = new byte[arrByteData.Length];
                blob.dtTimestamp = now;
                Buffer.BlockCopy(arrByteData, 0, blob.arrByteBlob, 0, arrByteData.Length);
                m_List.Add(blob);
                m_iSizeInByte += (uint)arrByteData.Length;
                Logger.Instance.DebugFormat("[SimpleMemoryBuffer]: current m_iSizeInByte = {0}, m_iThresholdInByte = {1}", m_iSizeInByte, m_iThresholdInByte);
                // A threshold of 0 turns notification off. Once reached, the delegate fires on
                // every Push until Flush resets the count: with threshold 1000, pushes of 600 and
                // 600 fire it at 1200, and a further push fires it again.
                if (m_iThresholdInByte != 0 && m_DataSizeMeetThresholdDelegate != null && m_iSizeInByte >= m_iThresholdInByte)
                {
                    // The delegate runs inside the lock; on the same thread it can call Flush
                    // because the lock is re-entrant, while other threads calling Push or Flush
                    // wait.
                    m_DataSizeMeetThresholdDelegate(m_iSizeInByte);
                }
            }
            return true;
        }

        /// <summary>
        /// Hand all buffered data to the destination, then empty the buffer.
        /// </summary>
        public bool Flush(FlushToDestDelegate flushToDest)
        {
            bool result = false;
            lock (m_objThreadLock)
            {
                // The list is cleared whatever flushToDest returns. If flushToDest throws, the
                // lock is released and the data stays buffered.
                result = flushToDest(m_List);
                m_List.Clear();
                m_iSizeInByte = 0;
            }
            return result;
        }

        static SimpleMemoryBuffer()
        {
        }

        private static class SimpleMemoryBufferHolder
        {
            /// <summary>
            /// The empty static constructors stop the runtime from running type initialisation
            /// early, so the instance is created on first access to Instance.
            /// </summary>
            internal static readonly SimpleMemoryBuffer Instance = new SimpleMemoryBuffer();

            static SimpleMemoryBufferHolder()
            {
            }
        }
    }
}
