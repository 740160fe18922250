/*
 * Holds three string fields describing a response's outcome; ReturnCodeUtility.CreateMeta fills
 * them.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPITwoFactorAuthUtility.DataModels
{
    public class GeneralMeta
    {
        public string Result { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMsg { get; set; }
    }
}
