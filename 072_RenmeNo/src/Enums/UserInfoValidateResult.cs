/*
 * OK is 0 and every failure is negative, so any value below zero means the user details were
 * rejected.
 */
namespace RenmeNo.Enums
{
    /// <summary>
    /// 用户信息验证结果
    /// </summary>
    public enum UserInfoValidateResult
    {
        OK =0,
        InvalidUserID = -1,
        InvalidUserFullName = -2,
        IncosistentPassword = -3,
        InvalidPassword = -4,
        InvalidMailAddress = -5,
        MissingField =-6,
        /// <summary>The names the user dialog (081) gives the results above.</summary>
        SUCCESS = OK,
        /// <summary>
        /// Each alias equals the result it renames. For example, InvalidRootPwd is -4, the same as
        /// InvalidPassword.
        /// </summary>
        MissingFields = MissingField,
        InvalidRootID = InvalidUserID,
        InvalidRootName = InvalidUserFullName,
        InvalidRootPwdCombination = IncosistentPassword,
        InvalidRootPwd = InvalidPassword,
        InvalidRootEmail = InvalidMailAddress
    }
}
