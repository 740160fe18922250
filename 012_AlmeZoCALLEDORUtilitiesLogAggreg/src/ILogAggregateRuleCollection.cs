/*
 * Declares the enumerable COM collection of rules that ILogAggregatePolicy.GetPage returns.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace AlmeZo.CALLEDOR.Utilities.LogAggregateModule
{
    [GuidAttribute("9D570C6D-7693-4a49-8AC5-53AE3FE31F0D"), InterfaceType(ComInterfaceType.InterfaceIsDual), ComVisible(true)]
    public interface ILogAggregateRuleCollection : IEnumerable
    {
        int Count { get; }
        /// <summary>
        /// The indexer has only a getter, so entries come in through Add.
        /// </summary>
        ILogAggregateRule this[int index] { get; }
        bool Equals(ILogAggregateRuleCollection obj);
        void Add(ILogAggregateRule rule);
    }
}
