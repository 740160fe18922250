/*
 * Carries the 2FA switch and SMTP readiness; saving reads only Enable.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPITwoFactorAuthUtility.DataModels
{
    public class TwoFactorAuthConfig
    {
        public bool Enable { get; set; }
        public bool SMTPEnable { get; set; }
    }
}
