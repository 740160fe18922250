/*
 * Wraps a single untyped request payload in one property named param.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPITwoFactorAuthUtility.DataModels
{
    public class GeneralRequest
    {
        public object param { get; set; }
    }
}
