/*
 * Numeric result codes from 0 to 14. QuertyInventoryAdvSearchSetting compares a stored procedure's
 * return value with Success, and Response starts its error code at Success.
 */
namespace AlmeZo.CALLEDOR.CmdProcessor.NET.CmdHandler.Inventory
{
    public enum InventoryGenericError
    {
        Success = 0,
        UnSupportAction = 1,
        UnknownError = 2,
        DBError = 3,
        DBException = 4,
        SystemInternalException = 5,
        IncorrectParameter = 6,
        DataNotFound = 7,
        SessionTimeout = 8,
        NoPrivilege = 9,
        IncorrectInput = 10,
        ExceedTheMaximum = 11,
        DuplicateNotAllowed = 12,
        InValidateSOFormat = 13,
        InValidateSOFormatHeaderMissed = 14
    };
}
