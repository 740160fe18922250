/*
 * Carries one user-defined suspicious object from the API model to the server in a fixed sequence.
 * It refuses when the configured SO distribution role is "edge", then validates the fields and
 * converts them to the older JSON format. It sends the JSON through UserDefinedSOResource and
 * reads the result from the reply's Meta object. Each refusal returns false with a GeneralError
 * code in the ref parameter, and success returns true with the code untouched. Validation must
 * precede conversion because the converter lowercases scan_action without a null check.
 */
using log4net;
using System.Reflection;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Bussiness;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.WebAPIUserDefinedSOUtility;

using AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility;
using Newtonsoft.Json.Linq;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Services
{
    public class UserDefinedSOService
    {
        private readonly ILog m_Logger = LogManager.GetLogger(typeof(UserDefinedSOService));

        public UserDefinedSOService()
        {
        }

        /// <summary>
        /// Add User defined SO to CALLEDOR server.
        /// </summary>
        /// <returns></returns>
        public bool AddUserDefinedSOtoServer(CALLEDOR_MembershipUser userInfo, UDSOEntity request, ref GeneralError udsoErrorCode)
        {
            bool isAdd = false;

            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);

            #region check For CALLEDOR-15678
            SystemConfigurationXmlWrapper xmlSystemConfiguration = new SystemConfigurationXmlWrapper();
            xmlSystemConfiguration.LoadFromFile(string.Empty);
            var role = xmlSystemConfiguration.GetValueByParameterName("m_strCalledorSoDist_Role");
            // The role check comes first, so an edge system refuses even a request with invalid
            // fields. It answers with MSG_RETURN_USER_DEFINE_IMA instead of a validation error.
            // Only the exact text "edge" matches.
            if (role == "edge")
            {
                #region user define SO update is not supported for IMA system.
                m_Logger.InfoFormat("__{0}__: {1}: m_strCalledorSoDist_Role is edge, not allow to add User Defined Suspicious Objects.", GetType().Name, MethodBase.GetCurrentMethod().Name);
                udsoErrorCode = GeneralError.MSG_RETURN_USER_DEFINE_IMA;
                m_Logger.DebugFormat("__{0}__: {1}: Leave Function. isAdd ={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, isAdd);
                return isAdd;
                #endregion
            }
            #endregion

            #region user define SO validation
            
            var pv = new UDSOParameterValidator();
            // Validation failure and the conversion failure below share MSG_RET_USERID_ERROR, so
            // the caller cannot tell them apart by code.
            if(!pv.UDSOFiledValidate(request))
            {
                // error , parameters not pass validation.
                udsoErrorCode = GeneralError.MSG_RET_USERID_ERROR;
                m_Logger.DebugFormat("__{0}__: {1}: Leave Function. isAdd ={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, isAdd);
                return isAdd;
            }

            #endregion

            #region convert new api request parameter to previous format

            var uc = new UDSOConvertor();
            bool isConvertSuccess = false;
            // Conversion can still fail after validation passes, for example when scan_action is
            // not log, block or quarantine, because the validator checks only its length.
            var previousFormat = uc.ConvertToPreviousUDSORequestFormat(request, ref isConvertSuccess);
            if (!isConvertSuccess)
            {
                udsoErrorCode = GeneralError.MSG_RET_USERID_ERROR;
                m_Logger.DebugFormat("__{0}__: {1}: Leave Function. isAdd ={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, isAdd);
                return isAdd;
            }

            // call User defined SO service
            string strResult = string.Empty;
            var userDefinedSOService = new UserDefinedSOResource(userInfo);

            m_Logger.DebugFormat("__{0}__: {1}: previousFormat : {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, previousFormat);
            strResult = userDefinedSOService.AddNewUserDefinedSO(previousFormat);

            // parsing returned value
            var jObj = JObject.Parse(strResult);
            // Logged only after parsing, so a reply that JObject.Parse cannot read throws before
            // it is logged.
            m_Logger.DebugFormat("__{0}__: {1}: strResult : {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, strResult);

            #endregion

            // success
            if ((string)jObj["Meta"]["Result"] == "1")
            {
                // Result is read as text, so both a numeric 1 and the string "1" count as success.
                // Any other value takes the error path.
                isAdd = true;
            }
            else
            {
                // ErrorCode is read as an int and cast straight to GeneralError, so any number the
                // server sends is passed back, including 0. A missing ErrorCode throws at the int
                // cast.
                udsoErrorCode = (GeneralError)(int)jObj["Meta"]["ErrorCode"];
                isAdd = false;
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function. isAdd ={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, isAdd);
            return isAdd;
        }

    }
}
