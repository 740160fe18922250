/*
 * Answers a validation request by finding entries of the "ValidateObjects" array by their
 * "ValidateObject" name and checking the ones it recognizes. A "ConnectProtocol" entry is read as
 * a protocol number and checked against the proxy setting. A "Certificate" entry has its
 * "CertificateContent" text checked. Both checks go through SysLogInputDataValidate. Each check
 * that runs adds one ValidateObjectsResponse to the reply, so entries that are absent or
 * unreadable are simply left out. The request string is deserialized again for each lookup.
 */
using System;
using System.Linq;
using System.Reflection;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Bussiness;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.WebAPISyslogForwarderUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Services
{
    public class SyslogInputDataValidationService
    {
        private readonly ILog m_Logger = LogManager.GetLogger(typeof(SyslogInputDataValidationService));

        /// <summary>
        /// Names of the request array, the field that identifies an entry, and the field that holds
        /// its value.
        /// </summary>
        private readonly string m_Key4RequestData = "ValidateObjects"; // here must be the same as name of REST Request parameter.
        private readonly string Validate_Object = "ValidateObject";
        private readonly string JSONKey_ValidateValue = "ValidateValue";
        private readonly string ValidateObjId_ConnectProtocol = "ConnectProtocol";
        private readonly string ValidateObjId_Certificate = "Certificate";

        private readonly string ValidateValueId_CertificateContent = "CertificateContent";
        JObject JObj_Validate_Value = new JObject();

        public InputDataValidationResponse InputDataValidation(string  serverID, string httpRequestParam)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            var response = new InputDataValidationResponse();
            var syslogInputDataValidate = new SysLogInputDataValidate();

            // A missing or unreadable protocol yields null, and then no ConnectProtocol entry is
            // added to the response.
            JObject validObj = GetValidateObjectById(httpRequestParam, ValidateObjId_ConnectProtocol);
            ValidateValueConnectProtocol ConnectProtocol = GenerateConnectProtocolInfo(validObj);
            if (ConnectProtocol != null)
            {
                var connectProrocolValidation = new ValidateObjectsResponse();
                connectProrocolValidation.ValidateObject = ValidateObjId_ConnectProtocol;
                connectProrocolValidation.ValidateResult = syslogInputDataValidate.ValidateConnectProtocol(ConnectProtocol.Protocol);
                response.ValidateObjects.Add(connectProrocolValidation);
            };


            // The certificate entry is added whenever the object is found. If CertificateContent
            // is absent, the validator receives null rather than text.
            validObj = GetValidateObjectById(httpRequestParam, ValidateObjId_Certificate);
            if (validObj != null)
            {
                string certStr = GetCertContent(validObj);
                var certValidation = new ValidateObjectsResponse();
                certValidation.ValidateObject = ValidateObjId_Certificate;
                certValidation.ValidateResult = syslogInputDataValidate.ValidateCertificateContent(certStr);
                response.ValidateObjects.Add(certValidation);
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function. result ={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, response.ToString());

            return response;
        }

        /// <summary>
        /// Scans every entry of the "ValidateObjects" array and returns the ValidateValue object of
        /// the last entry whose ValidateObject equals the id, or null if none matches. For example,
        /// [{"ValidateObject":"Certificate","ValidateValue":{...}}] with id "Certificate" returns
        /// the inner object. A missing array, or an entry or ValidateValue that is not an object,
        /// ends the scan in the catch and keeps any match already found. Invalid JSON throws from
        /// the deserialize call, which sits outside the try.
        /// </summary>
        private JObject GetValidateObjectById(string strValidateObjects, string ValidateObjId)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            JObject validObj = null;
            JObject strResult = JsonConvert.DeserializeObject<JObject>(strValidateObjects);

            try
            {
                foreach (JToken sz in strResult[m_Key4RequestData])
                {

                    JObject jObject = (JObject)sz;
                    // The property value is compared in string form, so it must spell the id
                    // exactly, case included.
                    if (jObject.Properties().Where(p => p.Name == Validate_Object && p.Value.ToString() == ValidateObjId).ToList().Count > 0)
                    {
                        validObj = new JObject();
                        // A later matching entry replaces an earlier one.
                        validObj = (JObject)jObject[JSONKey_ValidateValue];
                    }
                }
            }
            catch (Exception e)
            {
                m_Logger.DebugFormat("__{0}__: {1}: Format not match. {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, strResult[m_Key4RequestData]);
                m_Logger.DebugFormat("__{0}__: {1}: {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, e.ToString());
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            return validObj;
        }
        /// <summary>
        /// Returns null when the object is null or when "Protocol" is missing or cannot be
        /// converted to int. The integer is cast directly to SyslogServreConnectProtocol.
        /// </summary>
        private ValidateValueConnectProtocol GenerateConnectProtocolInfo(JObject validateObj)
        {
            if (validateObj == null)
            {
                return null;
            };
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            try
            {
                var validObj = new ValidateValueConnectProtocol();
                validObj.Protocol = (SyslogServreConnectProtocol)(int)validateObj["Protocol"];
                m_Logger.DebugFormat("__{0}__: {1}: Leave Function, return:{2}", GetType().Name, MethodBase.GetCurrentMethod().Name, validObj.ToString());
                return validObj;
            }
            catch (Exception e)
            {
                m_Logger.DebugFormat("__{0}__: {1}: Format not match.{2}", GetType().Name, MethodBase.GetCurrentMethod().Name, JObj_Validate_Value);
                m_Logger.DebugFormat("__{0}__: {1}: {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, e.ToString());
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            return null;
        }


        /// <summary>
        /// Returns an empty string for a null object. A missing CertificateContent yields null, and
        /// an exception leaves the empty string.
        /// </summary>
        private string GetCertContent(JObject validateObj)
        {
            if (validateObj == null)
            {
                return string.Empty;
            };
            m_Logger.Debug(GetType().Name + ": " + MethodBase.GetCurrentMethod().Name + ": Enter Function");
            var certContent = string.Empty;
            try
            {

                certContent = (string)validateObj.GetValue(ValidateValueId_CertificateContent);

            }
            catch (Exception e)
            {
                m_Logger.Debug(GetType().Name + ": " + MethodBase.GetCurrentMethod().Name + ": Unable to get "
                           + ValidateValueId_CertificateContent + ". Exception: " + e.Message);
            }

            m_Logger.Debug(GetType().Name + ": " + MethodBase.GetCurrentMethod().Name + ": Leave Function");
            return certContent;
        }
    }
}
