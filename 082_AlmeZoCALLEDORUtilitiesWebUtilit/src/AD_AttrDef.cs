/*
 * LDAP attribute names used when reading user and group entries, gathered as constants so that
 * searches and property lookups use the same text.
 */
using System.DirectoryServices;
using System.Security.Principal;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership
{
  /// <summary>
  /// LDAP 相關屬性名稱
  /// </summary>
  public static class AD_AttrDef
  {
    public const string ATTR_NAME_DISTINGUISHED_NAME = "distinguishedName";
    public const string ATTR_NAME_OBJECT_GUID = "objectGUID";
    public const string ATTR_NAME_SAM_ACCOUNT_NAME = "sAMAccountName";

    public const string ATTR_NAME_USER_MAIL = "mail";
    public const string ATTR_NAME_USER_TELEPHONE_NUMBER = "telephoneNumber";
    public const string ATTR_NAME_USER_MOBILE_NUMBER = "mobile";
    public const string ATTR_NAME_USER_PAGER = "pager";
    public const string ATTR_NAME_USER_MSN = "msRTCSIP-PrimaryUserAddress";

    /// <summary>
    /// In this attribute, bit 0x0002 marks a disabled account, which is the test GetUserInfo uses.
    /// </summary>
    public const string ATTR_NAME_USER_ACCOUNT_CONTROL = "userAccountControl";

    public const string ATTR_NAME_MEMBEROF = "memberOf";
    public const string ATTR_NAME_OBJECTCATEGORY = "objectCategory";
  }
}
