using System;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;

namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services
{
    /// <summary>
    /// Provides a mechanism to do common conversion.
    /// </summary>
    public class CommonUtilityService
    {
        /// <summary>
        /// Converts a TUID(Username_CALLEDOR format) to GUID
        /// </summary>
        /// <param name="strTUID">TUID(Username_CALLEDOR format)</param>
        /// <returns>Guid(nn-nnnn-nnn-nnn-nnn)</returns>
        public static string TUIDConvertToGUID(string strTUID)
        {
            // This only passes the call on; the format rules and the handling of bad input belong
            // to GuidTuidUtil.
            return GuidTuidUtil.TUIDConvertToGUID(strTUID);
        }

        /// <summary>
        /// Converts a GUID to TUID(Username_CALLEDOR format)
        /// </summary>
        /// <param name="strGUID">Guid(nn-nnnn-nnn-nnn-nnn)</param>
        /// <returns>TUID(Username_CALLEDOR format)</returns>
        public static string GUIDConvertToTUID(string strGUID)
        {
            // Converts in the opposite direction to TUIDConvertToGUID, again by a direct
            // pass-through.
            return GuidTuidUtil.GUIDConvertToTUID(strGUID);
        }
    }
}
