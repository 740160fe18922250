/*
 * Declares the enumerable COM collection returned by ILogAggregateRule.scopeInfoCollection, shaped
 * like the log collection.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace AlmeZo.CALLEDOR.Utilities.LogAggregateModule
{
    [GuidAttribute("FBC13399-132F-466f-85CC-AAC0096E6552"), InterfaceType(ComInterfaceType.InterfaceIsDual), ComVisible(true)]
    public interface IScopeInfoCollection : IEnumerable
    {
        int Count { get; }
        IScopeInfo New();
        IScopeInfo this[string nodeID]{ get; set;}
        IScopeInfo this[int index]{ get; set;}
        bool Equals(IScopeInfoCollection obj);
        void Add(IScopeInfo scopeInfo);
        /// <summary>
        /// Delete takes the string nodeID, the same key type as the string indexer, not a position.
        /// </summary>
        void Delete(string nodeID);
        void Clear();
    }
}
