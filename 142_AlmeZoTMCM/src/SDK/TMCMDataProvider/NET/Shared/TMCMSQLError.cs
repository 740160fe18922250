/*
 * Negative result codes: Success is 0, and each failure counts down to UnknownError at -7.
 */
namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared
{
    public enum TMCMSQLError
    {
		Success = 0,
		IncorrectParameter = -1,
		NoPrivilege = -2,
		IncorrectInput = -3,
		DuplicateNotAllowed = -4,
		ExceedTheMaximum = -5,
		DBQueryTimeout = -6,
		UnknownError = -7
    }
}
