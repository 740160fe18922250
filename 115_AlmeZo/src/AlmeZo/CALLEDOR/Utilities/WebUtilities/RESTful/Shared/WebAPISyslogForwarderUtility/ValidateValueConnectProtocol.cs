/*
 * Holds a single syslog connect protocol value, which is UDP unless deserialization or a caller
 * sets another.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.WebAPISyslogForwarderUtility
{
    public class ValidateValueConnectProtocol
    {
        public SyslogServreConnectProtocol Protocol { get; set; }

        #region "Constructor"
        /// <summary>
        /// This is constructor of ValidateValueConnectProtocol.
        /// </summary>
        public ValidateValueConnectProtocol()
        {
           Protocol = SyslogServreConnectProtocol.UDP;
        }
        #endregion
    }
}
