// Stands in for the NuGet package GoogleAuthenticator (namespace Google.Authenticator), not served here:
// TOTP codes (RFC 6238: HMAC-SHA1 over the UTF-8 bytes of the secret, 30-second steps, 6 digits),
// checked within a clock-drift tolerance (5 minutes by default, as the package), and the setup code
// (Base32 manual-entry key, otpauth:// link inside the package's QR chart image URL).
using System;
using System.Security.Cryptography;
using System.Text;

namespace Google.Authenticator
{
    public class SetupCode
    {
        public string Account { get; internal set; }
        public string ManualEntryKey { get; internal set; }
        public string QrCodeSetupImageUrl { get; internal set; }
    }

    public class TwoFactorAuthenticator
    {
        public static readonly TimeSpan DefaultClockDriftTolerance = TimeSpan.FromMinutes(5);

        public SetupCode GenerateSetupCode(string issuer, string accountTitleNoSpaces, string accountSecretKey, int qrPixelsWidth, int qrPixelsHeight, bool useHttps)
        {
            string key = Base32(Encoding.UTF8.GetBytes(accountSecretKey));
            string link = $"otpauth://totp/{Uri.EscapeDataString(issuer)}:{accountTitleNoSpaces}?secret={key}&issuer={Uri.EscapeDataString(issuer)}";
            return new SetupCode
            {
                Account = accountTitleNoSpaces,
                ManualEntryKey = key,
                QrCodeSetupImageUrl = $"{(useHttps ? "https" : "http")}://chart.googleapis.com/chart?cht=qr&chs={qrPixelsWidth}x{qrPixelsHeight}&chl={Uri.EscapeDataString(link)}"
            };
        }

        public string GetCurrentPIN(string accountSecretKey)
        {
            return Pin(accountSecretKey, Step(DateTime.UtcNow));
        }

        public bool ValidateTwoFactorPIN(string accountSecretKey, string twoFactorCodeFromClient)
        {
            return ValidateTwoFactorPIN(accountSecretKey, twoFactorCodeFromClient, DefaultClockDriftTolerance);
        }

        public bool ValidateTwoFactorPIN(string accountSecretKey, string twoFactorCodeFromClient, TimeSpan timeTolerance)
        {
            DateTime now = DateTime.UtcNow;
            for (long i = Step(now - timeTolerance); i <= Step(now + timeTolerance); i++)
                if (Pin(accountSecretKey, i) == twoFactorCodeFromClient?.Trim())
                    return true;
            return false;
        }

        private static long Step(DateTime utc)
        {
            return (long)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds / 30;
        }

        private static string Pin(string secret, long counter)
        {
            byte[] c = BitConverter.GetBytes(counter);
            if (BitConverter.IsLittleEndian) Array.Reverse(c);
            byte[] h = new HMACSHA1(Encoding.UTF8.GetBytes(secret)).ComputeHash(c);
            int o = h[h.Length - 1] & 0x0F;
            int v = ((h[o] & 0x7F) << 24) | (h[o + 1] << 16) | (h[o + 2] << 8) | h[o + 3];
            return (v % 1000000).ToString("D6");
        }

        private static string Base32(byte[] data)
        {
            const string abc = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";
            var sb = new StringBuilder();
            int buffer = 0, bits = 0;
            foreach (byte b in data)
            {
                buffer = (buffer << 8) | b;
                bits += 8;
                while (bits >= 5) { sb.Append(abc[(buffer >> (bits - 5)) & 31]); bits -= 5; }
            }
            if (bits > 0) sb.Append(abc[(buffer << (5 - bits)) & 31]);
            return sb.ToString();
        }
    }
}
