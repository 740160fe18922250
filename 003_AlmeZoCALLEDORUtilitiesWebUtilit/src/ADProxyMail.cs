/*
 * One mail address of a given proxy address type, for an object GUID and root domain.
 */
using System;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices
{
    public class ADProxyMail
    {
        public string GUID { get; set; }
        public CALLEDOR_AD_PROXY_ADDRESS_TYPE Type { get; set; }
        public string Mail { get; set; }

        public string RootDomain { get; set; }
    }
}
