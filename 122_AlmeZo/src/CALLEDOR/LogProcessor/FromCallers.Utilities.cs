using System;
using System.Linq;
using System.Net;
using System.Text;

// Helpers that Processor.cs and InsertAction/IPv6Normalizer.cs call and no part declares, written
// from those calls, in the namespaces their using lines name.
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities
{
    public static class TMCMIPv6Util
    {
        /// <summary>
        /// Writes each address of a ';'/','-separated list in standard notation (IPv6 compressed,
        /// lower case); IPv4 addresses are rewritten too when convertIPv4 is set, else kept as they are.
        /// </summary>
        public static string GetIPAddressListStandardNotation(string list, bool convertIPv4)
        {
            char sep = list.Contains(';') ? ';' : ',';
            return string.Join(sep.ToString(), list.Split(sep).Select(a =>
            {
                IPAddress ip;
                string t = a.Trim();
                if (!IPAddress.TryParse(t, out ip)) return a;
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && !convertIPv4) return a;
                return ip.ToString();
            }));
        }
    }
}

namespace AlmeZo.CALLEDOR.Database
{
    public static class FieldLogDefineManager
    {
        /// <summary>The SLF field IDs Processor's C&amp;C lookup reads.</summary>
        public enum FieldLogID
        {
            SLF_RiskType = 200,
            SLF_ObjectNameFilename = 210,
            SLF_ObjectNameURL = 211,
            SLF_CCCA_Destination = 1300,
            SLF_TMIAVirusType = 1400,
            SLF_TMIAVirusName = 1401,
            SLF_TMIAResultType = 1402
        }
    }
}
