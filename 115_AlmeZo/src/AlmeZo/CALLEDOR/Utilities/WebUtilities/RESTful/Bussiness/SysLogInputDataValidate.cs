/*
 * Turns syslog input checks into ValidateResult objects, each holding a numeric code and a
 * message. The connect protocol is checked against the current proxy setting, and certificate text
 * is checked through ParameterValidator.
 */
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.WebAPISyslogForwarderUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Bussiness
{
    public class SysLogInputDataValidate
    {
 
        public ValidateResult ValidateConnectProtocol( SyslogServreConnectProtocol Protocol)
        {
            // The result starts as Valid and is overwritten only when a check fails. The
            // proxy-enabled check runs first, so while the proxy is off the protocol is never
            // compared with the proxy type.
            ValidateResult validResult = new ValidateResult();
            validResult.ErrorCode = (int)ValidateErrorCode.Valid;
            validResult.ErrorMsg = "Valid.";

            SysLogProtocol protocol = new SysLogProtocol();

            var isProxyUsable = protocol.getIsProxyUsable();
            var proxyProtocol = protocol.getProxyProtocol();
  

            if (!isProxyUsable)
            {
                validResult.ErrorCode = (int)ValidateErrorCode.ProxyIsNotEnable;
                validResult.ErrorMsg = "Proxy is not enable.";
            }
            else if (!protocol.checkProxySPEC(Protocol, proxyProtocol))
            {
                validResult.ErrorCode = (int)ValidateErrorCode.Socks4andSocks5ProxyAreNotSetMsg;
                validResult.ErrorMsg = "Socks4 and Socks5 Proxy are not set.";
            }

            return validResult;


        }

        public ValidateResult ValidateCertificateContent (string certStr) 
        {
            // The code and the message both come from the same enum value, so they cannot
            // disagree.
            var validateResult = ParameterValidator.ValidateCertificateContentStringWithCode(certStr);
            return new ValidateResult(){ErrorCode =(int) validateResult, ErrorMsg= ValidateErrorCodeMsg.GetMessageByErrorCode(validateResult) };
        }



    }
}
