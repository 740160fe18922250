/*
 * Wraps a single response in a success envelope, placing the incoming Response object under Data
 * beside a zero Code, CodeType 2 and a "Success" message.
 */
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.Aggregator.Interface;
using log4net;
using Newtonsoft.Json.Linq;

namespace Core.Utility.Aggregator
{
    public class TsCmSuccessRespAggregator : IResponseAggregator
    {
        private readonly ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");

        public ParmDictionary Aggregate(ParmDictionary parms)
        {
            JObject objResp = parms.GetJObject("Response");

            var jsonSucessFormat = new JObject();
            jsonSucessFormat.Add(new JProperty("Code", 0));
            jsonSucessFormat.Add(new JProperty("CodeType", 2));
            jsonSucessFormat.Add(new JProperty("Message", "Success"));
            jsonSucessFormat.Add(new JProperty("Data", objResp));

            // The result is a new ParmDictionary carrying only the wrapped Response key; other
            // entries of the input are not passed on.
            ParmDictionary parmAggriResp = new ParmDictionary();
            parmAggriResp.SetJObject("Response", jsonSucessFormat);

            return parmAggriResp;
        }
    }
}
