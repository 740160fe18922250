/*
 * Carries a message plus an integer error code, which the change-list calls fill with a stored
 * procedure's nonzero return status; the message-only constructor leaves ErrorCode at 0.
 */
using AlmeZo.CALLEDOR.Utilities.PolicyDatabaseCommonUtility;

namespace AlmeZo.CALLEDOR.Utilities.PolicyDatabaseWrapper
{
    public class PolicyDatabaseWrapperException : UtilityException
    {
        private int errorCode_;
        public int ErrorCode { get { return errorCode_; } }

        public PolicyDatabaseWrapperException(string message)
            : base(message)
        {
        }

        public PolicyDatabaseWrapperException(string message, int errorCode)
            : base(message)
        {
            this.errorCode_ = errorCode;
        }

    }
}
