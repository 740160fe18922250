// Written from its callers (129 FilterPayloadRequestJSON: IP ranges): IPv4 text <-> number.
using System.Linq;
using Core.Utility.CommandUtil.Util.Interface;

namespace Core.Utility.CommandUtil.Util
{
    public class NetworkUtil : INetworkUtil
    {
        public long IPv4StrToInt(string addr)
        {
            return addr.Split('.').Aggregate(0L, (n, part) => n * 256 + long.Parse(part));
        }

        public string IPv4IntToStr(long address)
        {
            return string.Join(".", new[] { 24, 16, 8, 0 }.Select(shift => (address >> shift) & 255));
        }
    }
}
