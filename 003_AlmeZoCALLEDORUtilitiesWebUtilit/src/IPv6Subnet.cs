/*
 * Groups a subnet mask with its start and end addresses as IPAddress values.
 */
using System.Net;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices
{
    public class IPv6Subnet {
        public IPAddress SubnetMask { get; set; }
        public IPAddress SubnetStartIP { get; set; }
        public IPAddress SubnetEndIP { get; set; }
    }
}
