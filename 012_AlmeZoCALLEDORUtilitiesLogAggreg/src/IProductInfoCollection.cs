/*
 * Declares the enumerable COM collection returned by ILogAggregateRule.productInfoCollection,
 * edited through New, Add, Delete and Clear.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace AlmeZo.CALLEDOR.Utilities.LogAggregateModule
{
    [GuidAttribute("5E142B8E-903B-499b-A35A-7B92BBE46919"), InterfaceType(ComInterfaceType.InterfaceIsDual), ComVisible(true)]
    public interface IProductInfoCollection : IEnumerable
    {
        int Count { get; }
        IProductInfo New();
        IProductInfo this[int index] { get; set; }
        bool Equals(IProductInfoCollection obj);
        bool Contains(IProductInfo productInfo);
        /// <summary>
        /// Takes a bare int productType rather than an IProductInfo, so a caller can test without
        /// building an entry.
        /// </summary>
        bool Contains(int productType);
        void Add(IProductInfo productInfo);
        void Delete(int index);
        void Clear();
    }
}
