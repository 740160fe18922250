/*
 * A site's name, location and subnet, with IPv4 bounds as unsigned integers and IPv6 bounds as
 * strings; sites are compared by siteID alone.
 */
using System;
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices
{
    public class ADSiteRecord : IEqualityComparer<ADSiteRecord>
    {
        public string siteID { get; set; }
        public string siteName { get; set; }
        public string location { get; set; }
        public string subnet { get; set; }
        public UInt32 uIPv4Start { get; set; }
        public UInt32 uIPv4End { get; set; }
        public string subnetIPv6Start { get; set; }
        public string subnetIPv6End { get; set; }

        /// <summary>
        /// Uses an ordinal, case-sensitive comparison of siteID, so x, y and their siteID must be
        /// non-null. GetHashCode hashes the same field, so the two stay consistent.
        /// </summary>
        public bool Equals(ADSiteRecord x, ADSiteRecord y)
        {
            return x.siteID.Equals(y.siteID);
        }
		
        public int GetHashCode(ADSiteRecord obj)
        {
            return obj.siteID.GetHashCode();
        }
    }
}
