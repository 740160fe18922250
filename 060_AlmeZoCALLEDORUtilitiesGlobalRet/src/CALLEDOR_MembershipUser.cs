// Written from its callers (060 GlobalRetroScanCommon/Utility): the console user (UserName) and the
// string-table language (CodePage). Issue 10's membership classes (028/082) replace this file when they land.
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership
{
    public class CALLEDOR_MembershipUser : TMCM_MembershipUser
    {
        public static string CodePage { get; set; } = "en_US";
    }
}
