// The DLP workflow role lookup (WFCommader/WFUtility): no part holds it; written from
// TSQLQueryCommandCreator.IsUserRoleAsRoot, its only caller.
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;

namespace AlmeZo.CALLEDOR.Utilities.WFCommader.WFInformation
{
    public enum DLP_RoleType { None = 0, Auth = 1 }

    public class WFInformation
    {
        /// <summary>The user's DLP role as its number ("1" = Auth).</summary>
        public string Authorization = ((int)DLP_RoleType.None).ToString();
    }
}

namespace AlmeZo.CALLEDOR.Utilities.WFUtility
{
    using AlmeZo.CALLEDOR.Utilities.WFCommader.WFInformation;

    public class WFXMLUtilty
    {
        /// <summary>No part holds the DLP workflow's role store, so no user has a DLP role here (None).</summary>
        public WFInformation Validate_User_RoleByUserGuid(CALLEDOR_MembershipUser user)
        {
            return new WFInformation();
        }
    }
}
