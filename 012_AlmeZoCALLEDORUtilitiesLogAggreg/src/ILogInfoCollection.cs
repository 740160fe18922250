/*
 * Declares the enumerable COM collection returned by ILogAggregateRule.logInfoCollection, edited
 * through New, Add, Delete and Clear.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace AlmeZo.CALLEDOR.Utilities.LogAggregateModule
{
    [GuidAttribute("A0F23F05-726B-4fd7-95DA-15BE33EAC31C"), InterfaceType(ComInterfaceType.InterfaceIsDual ), ComVisible( true )]
    public interface ILogInfoCollection: IEnumerable
    {
        int Count { get; }
        ILogInfo New();
        /// <summary>
        /// The string and int indexers differ only by parameter type, so the argument's type picks
        /// which one is called.
        /// </summary>
        ILogInfo this[string logID]{ get; set;}
        ILogInfo this[int index]{ get; set;}
        bool Equals(ILogInfoCollection obj);
        void Add(ILogInfo scopeInfo);
        void Delete(string logID);
        void Clear();
    }
}
