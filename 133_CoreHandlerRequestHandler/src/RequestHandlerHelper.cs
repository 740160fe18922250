/*
 * Decides whether a command response JObject counts as a success by reading its top-level Code.
 * The response succeeds if either of two error-code enums reports success for that Code.
 * IsSuccessResponse tries the CMEFErrorCode check first and the TMCMGenericError check second, and
 * both look up Code through GetJsonToken.
 */
using log4net;
using Newtonsoft.Json.Linq;
using Core.Common.CommonDefinition.Error;
using Newtonsoft.Json;
using System.Web;
using Core.Common.CommonDefinition.Response;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HttpCmdHandler;
using Core.Utility.CommandUtil;
using Core.Handler.HttpPostCmdHandler.PostAggregation;

using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Handler.RequestHandler
{
    public class RequestHandlerHelper
    {
        readonly ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");

        /// <summary>
        /// SelectToken with a path such as "Code" returns the matching token, or null when it is
        /// absent, which is reported as false.
        /// </summary>
        public bool GetJsonToken(string path, JObject jsonObj, out JToken jsonToken)
        {

            jsonToken = jsonObj.SelectToken(path);
            return (jsonToken != null);
        }

        protected bool IsSuccessIesResponse(JObject jsonObj)
        {
            var isSucceed = false;
            // A null response or a missing Code counts as failure rather than raising an error.
            if (jsonObj != null)
            {
                JToken jsonToken;
                if (GetJsonToken("Code", jsonObj, out jsonToken))
                {
                    if (CMEFErrorResult.IsSucceed(jsonToken.ToObject<CMEFErrorCode>()))
                    {
                        isSucceed = true;
                    }
                }
            }

            return isSucceed;
        }

        protected bool IsSuccessCmResponse(JObject jsonObj)
        {
            var isSucceed = false;
            if (jsonObj != null)
            {
                JToken jsonToken;
                if (GetJsonToken("Code", jsonObj, out jsonToken))
                {
                    if (jsonToken.ToObject<TMCMGenericError>() == TMCMGenericError.SUCCESS)
                    {
                        isSucceed = true;
                    }
                }
            }

            return isSucceed;
        }

        public bool IsSuccessResponse(JObject jsonObj)
        {
            // The same Code value is read under both enums, and a match in either one is enough.
            if (IsSuccessIesResponse(jsonObj) || IsSuccessCmResponse(jsonObj))
            {
                m_log.Debug("<< [ret]=true");
                return true;
            }
            m_log.Debug("<< [ret]=false");
            return false;
        }
    }
}
