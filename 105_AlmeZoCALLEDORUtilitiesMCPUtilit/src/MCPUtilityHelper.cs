/*
 * Builds an unregister message for one entity through a native blob library and writes it to a
 * stream. A header comes from the entity GUID and action code, and a separate message handle
 * receives the GUID as a wide-string field. Both native buffers are copied to managed arrays and
 * written header first, then released along with the handle.
 */
using System;
using System.IO;
using System.Text;
using log4net;
using System.Runtime.InteropServices;

namespace AlmeZo.CALLEDOR.Utilities.MCPUtility
{
    public class MCPUtilityHelper
    {
        private static readonly ILog m_log = LogManager.GetLogger(typeof(MCPUtilityHelper));

        // Ent def
        public const int PRODUCT_ENTITY = 1;
        public const int ACCOUNT_ENTITY = 2;
        public const int DOMAIN_ENTITY = 3;

        // Value type def
        public const int X_WSTRING = 2;
        public const int X_BYTE = 3;
        public const int X_INT16 = 4;
        public const int X_UINT16 = 5;
        public const int X_INT32 = 6;
        public const int X_UINT32 = 7;
        public const int X_GROUP_START = 100;
        public const int X_GROUP_END = 101;
        public const int SLF_ProductGUID = 1001;

        [DllImport("En_BlobConvertUtility.dll")]
        public static extern int En_Msg_Prepare_Log_Header(string szEntityGuid, BlobActionType type, ref IntPtr pContent, ref UInt32 ubyteUsed);

        [DllImport("En_BlobConvertUtility.dll")]
        public static extern int En_Msg_GetContent(IntPtr hHandle, ref IntPtr pContent, ref UInt32 ubyteUsed);

        [DllImport("En_BlobConvertUtility.dll")]
        public static extern void En_Msg_FreeContent(IntPtr pContnet);

        [DllImport("En_BlobConvertUtility.dll")]
        public static extern int En_Msg_CreateHandle(ref IntPtr hMsgHandle);

        [DllImport("En_BlobConvertUtility.dll")]
        public static extern int En_Msg_CloseHandle(IntPtr hHandle);

        [DllImport("En_BlobConvertUtility.dll")]
        public static extern void Push_BLOB_by_Format(IntPtr hHandle, int nFormat, int nFieldID, byte[] szValue);

        public static void GenUnRegisterCommand(string strEntityGUID, BinaryWriter writer)
        {
            IntPtr hMsgHandle;
            IntPtr beacon = IntPtr.Zero;
            IntPtr lpPtr = IntPtr.Zero;
            hMsgHandle = IntPtr.Zero;
            uint beacon_length = 0;
            uint length = 0;

            // The header buffer and its byte count come back through beacon and beacon_length; the
            // same GUID also goes into the body below.
            En_Msg_Prepare_Log_Header(strEntityGUID, BlobActionType.AC_UNREGISTER, ref beacon, ref beacon_length);
            En_Msg_CreateHandle(ref hMsgHandle);

            // Encoding.Unicode yields UTF-16 little-endian bytes, two per char, so a 36-char GUID
            // string becomes 72 bytes.
            byte[] strtmp = Encoding.Unicode.GetBytes(strEntityGUID);
            Push_BLOB_by_Format(hMsgHandle, X_WSTRING, SLF_ProductGUID, strtmp);

            En_Msg_GetContent(hMsgHandle, ref lpPtr, ref length);

            byte[] beaconByte = new byte[beacon_length];
            // Copies into managed memory now, because both native buffers are freed at the end of
            // the method.
            Marshal.Copy(beacon, beaconByte, 0, (int)beacon_length);

            byte[] contentByte = new byte[length];
            Marshal.Copy(lpPtr, contentByte, 0, (int)length);

            // BinaryWriter.Write(byte[]) adds no length prefix, so the header and body bytes sit
            // back to back.
            writer.Write(beaconByte);
            writer.Write(contentByte);

            En_Msg_CloseHandle(hMsgHandle);
            En_Msg_FreeContent(lpPtr);
            En_Msg_FreeContent(beacon);
        }
    }
}
