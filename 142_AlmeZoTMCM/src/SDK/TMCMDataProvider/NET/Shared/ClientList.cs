using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared
{
    /// <summary>
    /// Namespace "" keeps the XML elements unqualified, and IsReference false writes each client
    /// inline instead of as an object reference.
    /// </summary>
    [DataContract(Namespace = "", IsReference = false)]
    internal class ClientList
    {
        /// <summary>
        /// Client GUID list.
        /// </summary>
        /// <value>List of client guid.</value>
        [DataMember]
        public List<EndpointEntity> Clients { get; set; }
    }
}
