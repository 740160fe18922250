// Written from their callers (049 CreateRole, 106 AccountManagement): tb_Account's Category and Type
// values (the categories as 144's CALLEDOR_ACCOUNT_CATEGORY numbers them; roles are Type 2).
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Account
{
    public enum AccountCategoryType { Unknown = 0, SuperUser = 1, Predefined = 2, AD_Account = 3, Local = 4, AD_Group = 5 }

    public enum AccountType { User = 1, Role = 2 }
}
