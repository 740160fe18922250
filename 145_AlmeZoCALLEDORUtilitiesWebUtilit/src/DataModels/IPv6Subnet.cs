/*
 * Holds an IPv6 subnet in three public fields: its mask and its first and last addresses.
 */
using System.Net;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIADWidgetSettingUtility.DataModels
{
    public class IPv6Subnet
    {
        public IPAddress SubnetMask;
        public IPAddress SubnetStartIP;
        public IPAddress SubnetEndIP;
    }
}
