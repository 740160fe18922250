/*
 * Data contracts exchanged with the server as JSON through the client's fastJSON calls.
 * ClientRequest is the envelope of every POST, ServerResponce is what every reply is parsed into,
 * and CommKeyRequest carries a new session key during key setup. ServerResponceResult values
 * decide how the client treats a reply.
 */
namespace CydaNia.VELNENORServer
{
    using System;
    using System.Runtime.Serialization;

    namespace Types // a namespace, as the Types/ folder declares it (a class of this name clashed with it)
    {
        /// <summary>
        /// Only POST's name is used, through ToString, as the HTTP method text.
        /// </summary>
        public enum ConnectionMethod { GET, POST };

        /// <summary>
        /// Selects the transport branch in RequestUri and PostUri; None connects directly.
        /// </summary>
        public enum ProxyType { None, Http, Socks5 };

        /// ---------------------------------------
        /// ClientRequest
        /// ---------------------------------------
        [DataContract]
        public class ClientRequest
        {
            /// <summary>
            /// Either the caller's JSON verbatim or base64 AES-GCM ciphertext of its UTF-16 bytes.
            /// </summary>
            [DataMember]
            public string jsonRequest { set; get; }

            /// <summary>
            /// Base64 of the GCM tag XORed with the key IV; left unset on unencrypted posts.
            /// </summary>
            [DataMember]
            public string tag { set; get; }

            /// <summary>
            /// UTF-16 byte length before deflating, or 0 when the payload was not compressed.
            /// </summary>
            [DataMember]
            public int decompLen { set; get; }
        }

        /// ---------------------------------------
        /// ServerResponce
        /// ---------------------------------------
        [DataContract]
        public class ServerResponce
        {
            [DataMember]
            public ServerResponceResult Result { set; get; }

            /// <summary>
            /// The payload: base64 ciphertext when Encrypted is true, base64 certificate bytes for
            /// the cert call, ciphertext plus tag for key setup.
            /// </summary>
            [DataMember]
            public string Value { set; get; }

            /// <summary>
            /// Base64 GCM tag that authenticates Value.
            /// </summary>
            [DataMember]
            public string Tag { set; get; }

            /// <summary>
            /// When true, Value is decrypted, and inflated if DecompLen is positive.
            /// </summary>
            [DataMember]
            public Boolean Encrypted { set; get; }

            [DataMember]
            public Byte DupTimes { set; get; }

            [DataMember]
            public UInt16 DupFactor { set; get; }

            /// <summary>
            /// Base64 encrypted replacement token, used only together with TokenTag on a Success
            /// reply.
            /// </summary>
            [DataMember]
            public string Token { set; get; }

            [DataMember]
            public string TokenTag { set; get; }

            /// <summary>
            /// Length of the plaintext before deflating; 0 means Value was not compressed.
            /// </summary>
            [DataMember]
            public int DecompLen { set; get; }

            /// <summary>The name PhpInterface.GenericRequests.cs uses for the results.</summary>
            public static class Results { public const ServerResponceResult ok = ServerResponceResult.Success; }
        }

        /// ---------------------------------------
        /// CommKey
        /// ---------------------------------------
        [DataContract]
        public class CommKey
        {
            [DataMember]
            public string Key { get; set; }

            [DataMember]
            public string IV { get; set; }

            [DataMember]
            public string Version { set; get; }
        }

        /// ---------------------------------------
        /// CommKeyRequest
        /// --------------------------------------- 
        [DataContract]
        public class CommKeyRequest
        {
            /// <summary>
            /// Set to AES_GCM by the client.
            /// </summary>
            [DataMember]
            public string CommKeyType { get; set; }

            /// <summary>
            /// Filled from the client's COMM_VERSION.
            /// </summary>
            [DataMember]
            public string CommKeyVersion { get; set; }

            /// <summary>
            /// Base64 random nonce that the server must return encrypted under the new key.
            /// </summary>
            [DataMember]
            public string KnownValue { get; set; }

            /// <summary>
            /// Base64 of the new AES-256 key.
            /// </summary>
            [DataMember]
            public string KeyingBytes { get; set; }

            /// <summary>
            /// Base64 of the new key's IV.
            /// </summary>
            [DataMember]
            public string IVBytes { get; set; }
        }

        /// ---------------------------------------
        /// CommNewCommKey
        /// --------------------------------------- 
        [DataContract]
        public class CommNewKey
        {
            [DataMember]
            public string Version { get; set; }
        }

        /// ---------------------------------------
        /// IsNewCommKey
        /// --------------------------------------- 
        [DataContract]
        public class IsNewCommKey
        {
            [DataMember]
            public Boolean isNew { get; set; }
        }

        /// ---------------------------------------
        /// Enumerations
        /// --------------------------------------- 
        public enum ServerResponceResult
        {
            /// <summary>
            /// Any reply not equal to Success fails GetCert and SetupKey.
            /// </summary>
            Success = 0,
            Failure = 1,
            /// <summary>
            /// Makes RequestUri negotiate a new key and repeat the call.
            /// </summary>
            InvalidCommKey = 2,
            // further names the callers use
            OperationSuccessed = Success,
            InvalidToken = 3,
            ExpiredToken = 4
        }
    }
}
