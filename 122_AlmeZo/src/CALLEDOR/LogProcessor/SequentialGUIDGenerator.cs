using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace AlmeZo.CALLEDOR.LogProcessor
{
    /// <summary>
    /// Generating sequential GUID which can help replace the preferred GUID at most time.
    /// </summary>
    public class SequentialGUIDGenerator
    {
        /// <summary>
        /// Generates GUID by the OS.
        /// </summary>
        [DllImport("rpcrt4.dll", SetLastError = true)]
        public static extern int UuidCreateSequential(out Guid guid);

        /// <summary>
        /// Generating a sequential GUID from the OS directly.
        /// </summary>
        /// <returns></returns>
        private static Guid NewOSSequentialGUID()
        {
            Guid osGUID;
            // Any nonzero status, including a warning status, falls back to Guid.NewGuid. That
            // value is random and not sequential.
            int result = UuidCreateSequential(out osGUID);
            if (result != 0)
            {
                Console.WriteLine("result != RPC_S_OK. result = [{0}].", result.ToString());
                return Guid.NewGuid();
            }
            else
            {
                return osGUID;
            }
        }

        /// <summary>
        /// For security reason, we could not use the GUID generated from OS directly, so there was a jumping mechanism
        /// in hand to avoid using the first GUID.
        /// </summary>
        /// <returns></returns>
        private static Guid NewJumpingSequentialGUID()
        {
            //jump 5-50 times
            int maxJump = nextRandom(5, 50);

            // nextRandom(5, 50) yields 5 to 49, so 5 to 49 GUIDs are discarded. The one returned
            // is the next one after them.
            for (int i = 0; i < maxJump; i++)
            {
                NewOSSequentialGUID();
            }

            return NewOSSequentialGUID();
        }

        /// <summary>
        /// Returns a random number in [minValue, maxValue).
        /// </summary>
        private static int nextRandom(int minValue, int maxValue)
        {
            byte[] buffer = new byte[4];
            useRandom.GetBytes(buffer);
            // The random 32-bit value is reduced modulo the range size. For (5, 50) and a value of
            // 100, this gives 5 + 100 % 45 = 15. maxValue equal to minValue divides by zero.
            return minValue + (int)(BitConverter.ToUInt32(buffer, 0) % (uint)(maxValue - minValue));
        }

        /// <summary>
        /// Swap two elements in a array.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="forArray"></param>
        /// <param name="indexA"></param>
        /// <param name="indexB"></param>
        private static void SwapElements<T>(T[] forArray, int indexA, int indexB)
        {
            T tmp = forArray[indexA];
            forArray[indexA] = forArray[indexB];
            forArray[indexB] = tmp;
        }

        /// <summary>
        /// Generate sequential Guid for string format. This method is compatibe with C# (.NET 3.5) Guid.ToString:
        /// digits = HHHHHHHH-HHHHHHHH-HHHHHHHH-HHHHHHHH
        /// </summary>
        /// <returns></returns>
        public static Guid NewSequentialGUIDForString()
        {
            byte[] originalBytes = NewJumpingSequentialGUID().ToByteArray();
            // After the reverse and the three swaps, the output bytes are original 11, 12, 10, 14,
            // 15, 13, followed by original 9 down to 0.
            byte[] reverseBytes = Enumerable.Reverse(originalBytes).ToArray();
            SwapElements(reverseBytes, 0, 4);
            SwapElements(reverseBytes, 2, 5);
            SwapElements(reverseBytes, 1, 3);
            return new Guid(reverseBytes);
        }

        /// <summary>
        /// Generate sequential Guid for UNIQUEIDENTIFIER. This method is compatible with Guid data structure in windows system,
        /// the Windows Guid Format:
        /// 0: {(, 
        /// 9: -, 
        /// 14: -, 
        /// 19: -, 
        /// 24: -, 
        /// 37: }}
        /// </summary>
        /// <returns></returns>
        public static Guid NewSequentialGUIDForUniqueIdentifier()
        {
            Guid generated = NewJumpingSequentialGUID();
            byte[] generatedBytes = generated.ToByteArray();
            byte[] returnBytes = new byte[16];

            // Reverses bytes 0-3 and swaps within 4-5 and within 6-7, which turns the
            // little-endian first three fields of ToByteArray into big-endian order. Bytes 8-15
            // are copied unchanged.
            returnBytes[3] = generatedBytes[0];
            returnBytes[2] = generatedBytes[1];
            returnBytes[1] = generatedBytes[2];
            returnBytes[0] = generatedBytes[3];
            returnBytes[5] = generatedBytes[4];
            returnBytes[4] = generatedBytes[5];
            returnBytes[7] = generatedBytes[6];
            returnBytes[6] = generatedBytes[7];
            returnBytes[8] = generatedBytes[8];
            returnBytes[9] = generatedBytes[9];
            returnBytes[10] = generatedBytes[10];
            returnBytes[11] = generatedBytes[11];
            returnBytes[12] = generatedBytes[12];
            returnBytes[13] = generatedBytes[13];
            returnBytes[14] = generatedBytes[14];
            returnBytes[15] = generatedBytes[15];

            return new Guid(returnBytes);
        }

        /// <summary>
        /// Used to generate random number.
        /// </summary>
        private static RandomNumberGenerator useRandom = RandomNumberGenerator.Create();

    }
}
