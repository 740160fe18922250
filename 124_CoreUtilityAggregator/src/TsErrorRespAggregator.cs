/*
 * Builds the error response from the merged Response object and the list of failed server
 * responses. If the merged object is still empty, its Code, Message and CodeType are filled in
 * first, from the first error response when one exists or from fixed defaults chosen by the
 * IsCmResp flag. Every error response's Response object is then attached under ErrorServers.
 */
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.Aggregator.Interface;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Core.Utility.Aggregator
{
    public class TsErrorRespAggregator : IResponseAggregator
    {
        private readonly ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");

        public ParmDictionary Aggregate(ParmDictionary parms)
        {
            List<ParmDictionary> otherResponses = parms.GetParmDictionaryList("ErrorResponse");

            JObject responseJObj = parms.GetJObject("Response");
            // A missing IsCmResp key counts as false.
            bool bIsCmResp = parms.ContainsKey("IsCmResp") ? parms.GetBool("IsCmResp") : false;
            SetResponseErrorCode(ref responseJObj, bIsCmResp, otherResponses.Count > 0 ? otherResponses[0] : null);

            //Add info of response which is error.
            JArray objErrorServers = new JArray();
            foreach (var otherResp in otherResponses)
            {
                var objOneResp = otherResp.GetJObject("Response");
                objErrorServers.Add(objOneResp);
            }
            // JObject.Add throws if the response already has an ErrorServers property.
            responseJObj.Add(new JProperty("ErrorServers", objErrorServers));

            ParmDictionary parmAggriResp = new ParmDictionary();
            parmAggriResp.SetJObject("Response", responseJObj);
            return parmAggriResp;
        }

        protected void SetResponseErrorCode(ref JObject respJObj, bool isCmResp, ParmDictionary errorRespParm = null)
        {
            // Only an empty object is filled in; a response that already has any property keeps
            // its own code and message.
            if (JToken.DeepEquals(respJObj, new JObject()))
            {
                if (errorRespParm != null)
                {
                    var objErrParm = errorRespParm.GetJObject("Response");
                    respJObj["Code"] = (int)objErrParm["statusCode"];
                    respJObj["Message"] = (string)objErrParm["message"];
                    respJObj["ErrorServerName"] = (string)objErrParm["serverName"];
                    respJObj["CodeType"] = (int)objErrParm["codeType"];
                }
                else
                {
                    // These defaults apply only when ErrorResponse was empty, and no
                    // ErrorServerName is set in this case.
                    respJObj["Code"] = isCmResp ? 2 : -100201;
                    respJObj["Message"] = isCmResp ? "Unknown Error" : "No server responses";
                    respJObj["CodeType"] = isCmResp ? 2 : 1;
                }
            }
        }
    }
}
