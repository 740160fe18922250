/*
 * Holds the activation state of a key as a set of independent auto-properties: whether it is
 * activated, the key text, its type and version, whether it is expired or in a grace period, days
 * left, and the expiration date. Nothing derives one field from another, so IsExpired,
 * DaysBeforeExpiration and ExpirationDate are only consistent if the caller sets them that way.
 * TMCMACInfo carries one of these in its DDCloud property.
 */
using System;

using AlmeZo.TMCM.Utilities.WebUtilities;
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.LicenseManagemetModule
{
    public class CALLEDORServiceACInfo
    {
        public bool IsActivated
        {
            set;
            get;
        }

        public string ACKey
        {
            set;
            get;
        }

        public enACKeyType ACType
        {
            set;
            get;
        }

        public enProductVersion ACVersion
        {
            set;
            get;
        }

        public bool IsExpired
        {
            set;
            get;
        }

        public bool IsInGracePeriod
        {
            set;
            get;
        }

        public int DaysBeforeExpiration
        {
            set;
            get;
        }

        public DateTime ExpirationDate
        {
            set;
            get;
        }
    }
}
