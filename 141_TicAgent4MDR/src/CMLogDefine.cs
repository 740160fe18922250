/*
 * Lays out a local log packet header as an 8-byte block: a 4-byte type at offset 0, then a 4-byte
 * length. It also lists the database log categories.
 */
namespace TicAgent4MDR
{
    static class CMLogPacket
    {
        public const int LOG_TYPE_LENGTH = 4;
        public const int LOG_TYPE_INDEX = 0;
        public const int LOG_LENGTH = 4;
        /// <summary>
        /// The length field starts right after the type field, at offset 0 + 4 = 4.
        /// </summary>
        public const int LOG_INDEX = LOG_TYPE_INDEX + LOG_TYPE_LENGTH;
        public const int LOG_LOCAL_PACKET_HEAD_LENGTH = LOG_TYPE_LENGTH + LOG_LENGTH;

    }
    internal enum DBLOGTYPE
    {
        General,
        Folder,
        ClientInfo,
        ClientInfoManager,
        EntityInfo,
        EntityPattern,
        EntityEngine,
        CMInfo,
        CMPattern,
        CMEngine,
        ClientPattern,
        ClientEngine
    }
}
