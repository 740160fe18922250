/*
 * Pairs an untyped data payload with its GeneralMeta outcome for JSON serialization.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPITwoFactorAuthUtility.DataModels
{
    public class GeneralResponse
    {
        public object data { get; set; }
        public GeneralMeta Meta { get; set; }
    }
}
