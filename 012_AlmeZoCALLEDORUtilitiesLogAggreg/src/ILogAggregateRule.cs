/*
 * Declares the COM contract of one rule: a read-only GUID, an editable name, comment, priority and
 * enabled flag, and three read-only child collections.
 */
using System;
using System.Runtime.InteropServices;

namespace AlmeZo.CALLEDOR.Utilities.LogAggregateModule
{
    [GuidAttribute("1739090D-CE41-4b0b-8629-48D3A8361E3E"), InterfaceType(ComInterfaceType.InterfaceIsDual), ComVisible(true)]
    public interface ILogAggregateRule
    {
        Guid ruleID { get; }
        string name { get; set; }
        string comment { get; set; }
        int priority { get; set; }
        bool enabled { get; set; }
        IProductInfoCollection productInfoCollection { get; }
        IScopeInfoCollection scopeInfoCollection { get; }
        ILogInfoCollection logInfoCollection { get; }
        /// <summary>
        /// Overloads rather than overrides Object.Equals, taking a typed parameter.
        /// </summary>
        bool Equals(ILogAggregateRule obj);
    }
}
