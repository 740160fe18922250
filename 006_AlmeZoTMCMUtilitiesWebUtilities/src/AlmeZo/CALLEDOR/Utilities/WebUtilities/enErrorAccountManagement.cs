/*
 * Numbered result codes for account and account-type operations: 1000 means success and each
 * failure has its own code from 1001 to 1010.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities
{
    public enum enErrorAccountManagement
    {
        AccountOperationSuccessfully = 1000,
        AccountIsNotExist = 1001,
        DeleteSystemAccount = 1002,
        DeleteAccountUnknownError = 1003,
        AddAccountIdIsDuplicate = 1004,
        AddAccountUnsuccessfully = 1005,
        EditAccountUnsuccessfully = 1006,
        DeleteAccountTypeUnsuccessfully = 1007,
        DeleteSystemAccountType = 1008,
        CanNotFindADAccountByUserNameAndDomainName = 1009,
        AccountTypeIsNotExist = 1010,
        // The names 064 (WidgetSettingReplicator) returns.
        NO_ERROR = AccountOperationSuccessfully,
        FILL_IN_USERACCOUNT_FAIL = AddAccountUnsuccessfully,
    }
}
