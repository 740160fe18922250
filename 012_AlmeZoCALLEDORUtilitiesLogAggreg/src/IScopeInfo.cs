/*
 * Declares the COM contract of one scope entry in a rule: a string nodeID, an integer nodeType and
 * a typed Equals.
 */
using System.Runtime.InteropServices;

namespace AlmeZo.CALLEDOR.Utilities.LogAggregateModule
{
    [GuidAttribute("57CA8245-A737-4afe-BF4B-99D414A0C32C"), InterfaceType(ComInterfaceType.InterfaceIsDual), ComVisible(true)]
    public interface IScopeInfo
    {
        string nodeID { get; set; }
        int nodeType { get; set; }
        bool Equals(IScopeInfo obj);
    }
}
