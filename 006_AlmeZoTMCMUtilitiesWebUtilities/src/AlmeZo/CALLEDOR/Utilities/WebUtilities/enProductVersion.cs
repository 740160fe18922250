/*
 * Product editions as numbers; Enterprise is 0, so an unset field of this type reads as
 * Enterprise.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities
{
    public enum enProductVersion
    {
        EnterpriseVersion = 0,
        StandardVersion = 1,
        // The names 014 (LicenseManagementModule) gives.
        ENTERPRISE = EnterpriseVersion, STANDARD = StandardVersion
    }
}
