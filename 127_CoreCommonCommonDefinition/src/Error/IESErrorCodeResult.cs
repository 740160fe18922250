namespace Core.Common.CommonDefinition.Error
{
    /// <summary>
    /// iES Error Code Result
    /// </summary>
    public class IESErrorCodeResult
    {
        /// <summary>
        /// To test whether error code is succeed or not
        /// </summary>
        /// <param name="error"></param>
        /// <returns>true: success, false: error</returns>
        public static bool IsSucceed(IESErrorCode error)
        {
            if ((int)error >= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// To test whether error code is succeed or not
        /// </summary>
        /// <param name="error"></param>
        /// <returns>true: error, false: success</returns>
        public static bool IsFailed(IESErrorCode error)
        {
            return !IsSucceed(error);
        }
    }

}
