/*
 * Holds the user names returned as the payload of TwoFactorAuthResource.QueryNoMailUserList.
 */
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPITwoFactorAuthUtility.DataModels
{
    public class NoMailUserList
    {
        public List<string> Users { get; set; }
    }
}
