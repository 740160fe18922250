/*
 * Rebuilds a scan query request from scratch instead of editing the incoming one. Decorate takes
 * scanStatus from the request payload and converts it to int. It then adds one scanQuery element
 * per entry in the Pagination list, each carrying that entry's ScanSummaryGuid, Offset and Limit.
 * The result's Request is the new object holding only Payload.scanStatus and Payload.scanQuery, so
 * every other property of the original request is dropped.
 */
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.CommandUtil.Util;
using Core.Utility.Decorator.Interface;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Utility.Decorator.SingleServer.Api
{
    /// <summary>
    /// TsScanQuerySSDecorator
    /// </summary>
    public class TsScanQuerySSDecorator : IConcretedDecorator
    {
        private readonly ILog m_log = Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
        private DecoratorHelper m_helper = new DecoratorHelper();

        private BaseDecorator m_base;

        /// <summary>
        /// Working objects kept on the instance between the steps of Decorate. They are recreated
        /// at its start so that a second call does not append to the previous call's scanQuery.
        /// </summary>
        JObject m_newRequestJson;
        JObject m_payloadJson;
        JObject m_scanQueryElementJson;
        JArray m_scanQueryJson;


        /// <summary>
        /// TsScanQuerySSDecorator
        /// </summary>
        /// <param name="baseDecorator"></param>
        public TsScanQuerySSDecorator(BaseDecorator baseDecorator)
        {
            m_base = baseDecorator;
        }

        /// <summary>
        /// Decorate
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        public ParmDictionary Decorate(ParmDictionary parms)
        {
            m_log.Debug(">>");
            m_newRequestJson = new JObject();
            m_payloadJson = new JObject();
            m_scanQueryElementJson = new JObject();
            m_scanQueryJson = new JArray();

            var result = new ParmDictionary();

            var request = parms.GetJObject("Request");

            m_log.Debug($">> BEFORE Decoration={request.ToString(Formatting.None)}");

            var queryListParam = parms.GetParmDictionaryList("Pagination");

            JToken scanStatusJtoken;
            // scanStatus is checked before the loop, so a missing value throws ArgumentNotFound
            // without building anything. ToObject<int> requires the value to convert to an
            // integer.
            if (m_helper.GetJsonToken("Payload.scanStatus", request, out scanStatusJtoken))
            {
                m_payloadJson.Add(new JProperty("scanStatus", scanStatusJtoken.ToObject<int>()));
            }
            else
            {
                throw new BaseApiError(Common.CommonDefinition.Error.CMEFErrorCode.ArgumentNotFound, "Cannot get property scanStatus from request payload.");
            }

            // Two Pagination entries give scanQuery [{scanSummaryGuid,offset,limit},{...}] in list
            // order. An empty list gives an empty array, not a missing property.
            foreach (var queryParam in queryListParam)
            {
                m_scanQueryElementJson = new JObject();

                m_scanQueryElementJson.Add(new JProperty("scanSummaryGuid", queryParam.GetString("ScanSummaryGuid")));
                m_scanQueryElementJson.Add(new JProperty("offset", queryParam.GetInt("Offset")));
                m_scanQueryElementJson.Add(new JProperty("limit", queryParam.GetInt("Limit")));

                m_scanQueryJson.Add(m_scanQueryElementJson);
            }

            m_payloadJson.Add(new JProperty("scanQuery", m_scanQueryJson));
            m_newRequestJson.Add(new JProperty("Payload", m_payloadJson));

            result.SetJObject("Request", m_newRequestJson);

            m_log.Debug($">> AFTER Decoration={m_newRequestJson.ToString(Formatting.None)}");
            return result;
        }
    }
}
