/*
 * Declares the dual COM interface for working with a set of log aggregation rules, plus the
 * OrderField and OrderDirection enums that GetPage takes for sorting.
 */
using System;
using System.Runtime.InteropServices;

namespace AlmeZo.CALLEDOR.Utilities.LogAggregateModule
{
    /// <summary>
    /// Dual means clients can bind through IDispatch or the vtable; vtable slots follow declaration
    /// order, so reordering members breaks compiled clients.
    /// </summary>
    [GuidAttribute("DB093D72-F03A-4e10-86C8-B1391C1C0E39"), InterfaceType(ComInterfaceType.InterfaceIsDual), ComVisible(true)]
    public interface ILogAggregatePolicy
    {
        void InitData();
        /// <summary>
        /// COM has no overloading, so COM clients reach this one under a decorated name.
        /// </summary>
        void InitData(string connStr);
        int Count { get; }
        ILogAggregateRule New();
        void Add(ILogAggregateRule rule);
        void Copy(ILogAggregateRule rule);
        void Delete(Guid ruleID);
        void Modify(ILogAggregateRule rule);
        void Refresh();
        void Save();
        void Cancel();
        void Notify(string userID);
        ILogAggregateRule Get(Guid ruleID);
        ILogAggregateRule GetMatch(int productType, string entityID);
        ILogAggregateRuleCollection GetPage(OrderField field, OrderDirection direction, int start, int maxRec, ref int actuall);
    }

    #region Enum Define
    [GuidAttribute("EE682ECD-AA78-4680-8C57-96A840F907A4"), ComVisible(true)]
    public enum OrderField
    {
        RuleID = 0,
        Priority = 1,
        Name = 2,
        Comment = 3,
    }

    [GuidAttribute("27314820-4E3E-432a-92D3-53B485FC2A53"), ComVisible(true)]
    public enum OrderDirection
    {
        Asc = 0,
        Desc = 1,
    }
    #endregion
}
