/*
 * General result codes. Success and SUCCESS share 0, and XMLError is 3. DBException then jumps to
 * 5, so no name has 4.
 */
namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared
{
	public enum TMCMGenericError
	{
		Success,
		SUCCESS = Success,
		UnSupportAction,
		UnknownError,
		XMLError,
		DBException = 5,
		SystemInternalException,
		IncorrectParameter,
		DataNotFound,
		SessionTimeout,
		NoPrivilege,
		IncorrectInput,
		ExceedTheMaximum,
		DuplicateNotAllowed
	}
}
