/*
 * Adds sync state, a failure type, an error message, a sync interval and GC/SSL switches to the
 * connection details.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices
{
    using Enum;

    public class ADSetting : ADConnectInfo
    {
        /// <summary>
        /// The interval is 24 hours until IntervalInHours is set.
        /// </summary>
        private int m_IntervalInHours = 24;
        private string rootDomain { get; set; }
        public string seqNo { get; set; }
        public SyncStatus Status { get; set; }
        public SyncFailType FailType { get; set; }
        /// <summary>
        /// Falls back to Server while no root domain has been assigned; assigning null brings the
        /// fallback back.
        /// </summary>
        public string RootDomain
        {
            get
            {
                return rootDomain ?? Server;
            }

            set
            {
                rootDomain = value;
            }
        }
        public int IntervalInHours
        {
            get
            {
                return m_IntervalInHours;
            }

            set
            {
                m_IntervalInHours = value;
            }
        }
        public string errorMsg { get; set; }
        public bool IsEnableGC { get; set; }
        public bool IsEnableSSL { get; set; }
        /// <summary>
        /// Takes 2 when GC is enabled and 1 otherwise, ORs it bitwise with the integer value of SSL
        /// or Plain, and casts the result back to ADServiceConnectType.
        /// </summary>
        public ADServiceConnectType CoonectType {
            get {
                int flagGC = this.IsEnableGC ? 2 : 1;
                ADServiceConnectType flagSSL = this.IsEnableSSL ? ADServiceConnectType.SSL : ADServiceConnectType.Plain;
                return (ADServiceConnectType)(flagGC | (int)flagSSL);
            }
        }
    }
}
