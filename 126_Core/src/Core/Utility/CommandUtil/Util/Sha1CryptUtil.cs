using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Core.Utility.CommandUtil.Util
{
    public class Sha1CryptUtil
    {
        /// <summary>
        /// Hashes the UTF-8 bytes of the text. The 20-byte result is 28 Base64 characters.
        /// </summary>
        public static string GetHashBase64String(string input)
        {
            SHA1 sha1 = SHA1.Create();
            byte[] hashBytes = sha1.ComputeHash(Encoding.UTF8.GetBytes(input));
            return Convert.ToBase64String(hashBytes);
        }

        /// <summary>
        /// Gives 40 uppercase hex digits, two per hash byte. This is the same text the byte and
        /// stream overloads produce.
        /// </summary>
        public static string GetHashString(string input)
        {
            SHA1 sha1 = SHA1.Create();
            byte[] hashBytes = sha1.ComputeHash(Encoding.UTF8.GetBytes(input));
            StringBuilder sb = new StringBuilder();
            foreach (byte hashByte in hashBytes)
            {
                sb.Append(hashByte.ToString("X2"));
            }
            return sb.ToString();
        }

        public static string GetHashString(byte[] input)
        {
            SHA1 sha1 = SHA1.Create();
            return BitConverter.ToString(sha1.ComputeHash(input)).Replace("-", string.Empty);
        }

        /// <summary>
        /// Hashes from the stream's current position to its end.
        /// </summary>
        public static string GetHashString(Stream input)
        {
            SHA1 sha1 = SHA1.Create();
            return BitConverter.ToString(sha1.ComputeHash(input)).Replace("-", string.Empty);
        }

        /// <summary>
        /// 依照Rfc 4122規定來產生GUID, 給定一個byte array來產生一個GUID
        /// <remarks>
        /// The Guid created from the SHA-1 hash value will follow the algorithm and specification laid out in Section 4.1.3 of RFC 4122.
        /// Any implicit or expicit change in behavior is an affront to the original spec and is likely to only cause the world to cry more.
        /// Do NOT change the content of this method, nor the content of the SwapByteOrder method unless you are absolutely positive
        /// that what you are doing is well advised. Again, it's bad. So bad that the world will cry.
        /// Really, it will.
        /// </remarks>
        /// </summary>
        /// <param name="input">SHA1 hash value</param>
        /// <returns>A new Guid instance</returns>
        public static Guid GetHashGuid(byte[] input)
        {
            //得到SHA-1的hash值
            SHA1 sha1 = SHA1.Create();
            byte[] tmpBytes = sha1.ComputeHash(input);
            // A GUID is 16 bytes, so only the first 16 of SHA-1's 20 hash bytes are kept.
            byte[] toBytes = new byte[16];
            //取得Hash值，但是只取前面的16位元，後16位元捨去
            Array.Copy(tmpBytes, 0, toBytes, 0, 16);
            //為了符合RFC 4122的規定來處理Hash值
            toBytes[6] = (byte)((toBytes[6] & 0x0F) | 0x50);
            // Keeps the low 6 bits of byte 8 and sets the top bits to 10, the RFC 4122 variant.
            // For example, 0xFF becomes 0xBF.
            toBytes[8] = (byte)((toBytes[8] & 0x3F) | 0x80);
            //依據RTC 4122的定義，重定義Byte順序
            SwapByteOrder(toBytes);
            //這是由Microsoft所自行定義的建構式作法
            return new Guid(toBytes);
        }

        /// <summary>
        /// 依照Rfc 4122規定來產生GUID, 給定一個stream來產生一個GUID
        /// <remarks>
        /// The Guid created from the SHA-1 hash value will follow the algorithm and specification laid out in Section 4.1.3 of RFC 4122.
        /// Any implicit or expicit change in behavior is an affront to the original spec and is likely to only cause the world to cry more.
        /// Do NOT change the content of this method, nor the content of the SwapByteOrder method unless you are absolutely positive
        /// that what you are doing is well advised. Again, it's bad. So bad that the world will cry.
        /// Really, it will.
        /// </remarks>
        /// </summary>
        /// <param name="input">SHA1 hash value</param>
        /// <returns>A new Guid instance</returns>
        public static Guid GetHashGuid(Stream input)
        {
            //得到SHA-1的hash值
            SHA1 sha1 = SHA1.Create();
            byte[] tmpBytes = sha1.ComputeHash(input);
            byte[] toBytes = new byte[16];
            //取得Hash值，但是只取前面的16位元，後16位元捨去
            Array.Copy(tmpBytes, 0, toBytes, 0, 16);
            //為了符合RFC 4122的規定來處理Hash值
            toBytes[6] = (byte)((toBytes[6] & 0x0F) | 0x50);
            toBytes[8] = (byte)((toBytes[8] & 0x3F) | 0x80);
            //依據RTC 4122的定義，重定義Byte順序
            SwapByteOrder(toBytes);
            //這是由Microsoft所自行定義的建構式作法
            return new Guid(toBytes);
        }

        /// <summary>
        /// 轉換byte數序
        /// </summary>
        /// <param name="guid"></param>
        internal static void SwapByteOrder(byte[] guid)
        {
            // Guid(byte[]) reads the first 4-byte field and the two 2-byte fields little-endian.
            // Reversing them keeps the text form in RFC byte order: stored 00 01 02 03 becomes 03
            // 02 01 00.
            SwapBytes(guid, 0, 3);
            SwapBytes(guid, 1, 2);
            SwapBytes(guid, 4, 5);
            SwapBytes(guid, 6, 7);
        }

        /// <summary>
        /// 轉換byte
        /// </summary>
        /// <param name="guid">The GUID containing the bytes to be swapped</param>
        /// <param name="left">The position of the first byte to swap</param>
        /// <param name="right">The position of the second byte to swap</param>
        private static void SwapBytes(byte[] guid, int left, int right)
        {
            byte temp = guid[left];
            guid[left] = guid[right];
            guid[right] = temp;
        }
    }
}
