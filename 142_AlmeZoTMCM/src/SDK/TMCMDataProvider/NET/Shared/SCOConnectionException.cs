/*
 * Exception subtype whose one constructor passes its message to TmcmException.
 */
namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared
{
    public class SCOConnectionException : TmcmException
    {
        public SCOConnectionException(string message)
            : base(message)
        { }
    }
}
