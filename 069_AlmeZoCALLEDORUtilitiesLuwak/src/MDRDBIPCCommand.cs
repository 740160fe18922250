// Declared nowhere in the product's code: written from its caller (061 UninstUtil sends it to MDRProcessor.NET).
// GeneralError of this namespace stands in 138's RestfulServiceShared.cs.
namespace AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared
{
    /// <summary>IPC command codes of MDRProcessor.NET: a named command (name, parameter) is 1001 there.</summary>
    public enum MDRDBIPCCommand : ushort
    {
        MDR_DB_UNREGISTER = 1001,
    }
}
