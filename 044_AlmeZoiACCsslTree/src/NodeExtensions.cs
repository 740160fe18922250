using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

using AlmeZo.iAC.CsslTree.Nodes;

namespace AlmeZo.iAC.CsslTree
{
    public static class NodeExtensions
    {
        /// <summary>
        /// Indicate whether run on Mono runtime(http://www.mono-project.com/).
        /// </summary>
        public static readonly bool IsRunningOnMono = false;
        /// <summary>
        /// Serializers are cached per type because constructing a DataContractJsonSerializer is
        /// costly; GetOrAdd may still build one twice under contention.
        /// </summary>
        static readonly ConcurrentDictionary<Type, DataContractJsonSerializer> JsonSerializers = new ConcurrentDictionary<Type, DataContractJsonSerializer>();
        public static DataContractJsonSerializer Serializer(Type type)
        {
            return JsonSerializers.GetOrAdd(type, t => new DataContractJsonSerializer(t, new DataContractJsonSerializerSettings
            {
                EmitTypeInformation = System.Runtime.Serialization.EmitTypeInformation.Never,
                SerializeReadOnlyTypes = true,
                UseSimpleDictionaryFormat = !IsRunningOnMono
            }));
        }
        internal static DataContractJsonSerializer Serializer(this INode node, Type type)
        {
            return Serializer(type);
        }

        internal static void ToJsonStream(this INode node, Stream stream)
        {
            // ownsStream is false so the caller's stream stays open after the writer is disposed.
            using (XmlDictionaryWriter writer = JsonReaderWriterFactory.CreateJsonWriter(stream, Encoding.UTF8, ownsStream: false, indent: true))
                node.Serializer(node.GetType()).WriteObject(writer, node);
        }

        /// <summary>
        /// Calculate an SHA256 hash over the JSON string serialization.
        /// 
        /// This can be used as an ETag for the HTTP protocol.
        /// 
        /// Note: A negligible number of collisions is technically possible
        /// due to the data loss inherent to writing a hash to a string.
        /// Other than that, being a SHA256 hash, no two inputs should ever
        /// be able to produce the same hash as long as the inputs are entirely different.
        /// </summary>
        public static string CalculateETag(this INode node)
        {
            using (var shaM = SHA256.Create())
            {
                // The CryptoStream must be disposed before Hash is read, since disposal flushes
                // the final block into the hash.
                using (var crypto = new CryptoStream(Stream.Null, shaM, CryptoStreamMode.Write))
                {
                    node.ToJson(crypto);
                }
                // Bytes are written without zero padding, so 0x0A and 0xA0 give "a" and "a0";
                // different hashes can therefore yield the same string.
                return string.Join("", shaM.Hash.Select(it => Convert.ToString(it, 16)));
            }
        }

        /// <summary>
        /// Collect the start node and all parent nodes in the iteration chain
        /// (the <see cref="INode.ParentNode"/> chain).
        /// </summary>
        /// <param name="startNode">the node to start from</param>
        /// <returns>an <see cref="IEnumerable{INode}"/> containing the start node and all parents</returns>
        public static IEnumerable<INode> SelfAndParentNodes(this INode startNode)
        {
            for (var node = startNode; node != null; node = node.ParentNode)
            {
                yield return node;
                // Stops on a node that is its own parent, which would otherwise loop forever.
                if (node.ParentNode == node) break;
            }
        }
    }
}
