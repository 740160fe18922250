/*
 * Declares the COM contract of one log entry in a rule: an integer logID, a string setting and a
 * typed Equals.
 */
using System.Runtime.InteropServices;

namespace AlmeZo.CALLEDOR.Utilities.LogAggregateModule
{
    [GuidAttribute("EA3AB01B-54B6-4713-B0AE-28A7D54DD541"), InterfaceType(ComInterfaceType.InterfaceIsDual), ComVisible(true)]
    public interface ILogInfo
    {
        int logID { get; set; }
        string logSetting { get; set; }
        bool Equals(ILogInfo obj);
    }
}
