/*
 * Carries one client GUID as a data-contract member; Guid starts as an empty string, not null,
 * until a caller sets it.
 */
using System.Runtime.Serialization;

namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared
{
    [DataContract(Namespace = "", IsReference = false)]
    public class EndpointEntity
    {
        private string m_Guid = string.Empty;

        /// <summary>
        /// Client GUID.
        /// </summary>
        [DataMember]
        public string Guid
        {
            get { return this.m_Guid; }
            set { this.m_Guid = value; }
        }
    }
}
