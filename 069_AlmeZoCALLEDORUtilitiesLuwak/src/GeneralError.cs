// Declared nowhere in the product's code: written from its callers (093 MDRCmdHandler, 061 UninstUtil) with
// only the members they use. ERROR_OK is the code a caller reads back for Success.
namespace AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared
{
    public enum GeneralError
    {
        UNDEFINE_ERROR = -1,
        Success = 0,
        ERROR_OK = 0,
        General_Error = 1,
        Unexpected_Error = 2,
        Database_Operate_Error = 3,
    }

    /// <summary>IPC command codes of MDRProcessor.NET: a named command (name, parameter) is 1001 there.</summary>
    public enum MDRDBIPCCommand : ushort
    {
        MDR_DB_UNREGISTER = 1001,
    }
}
