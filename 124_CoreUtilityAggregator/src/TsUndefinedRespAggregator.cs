/*
 * Attaches the names of undefined properties to the response: when the UndefinedProperties string
 * list is non-empty, it is added to the Response object as a JSON array of the same name, and that
 * object is returned under Response in a new ParmDictionary.
 */
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.Aggregator.Interface;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Core.Utility.Aggregator
{
    public class TsUndefinedRespAggregator : IResponseAggregator
    {
        private readonly ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");

        public ParmDictionary Aggregate(ParmDictionary parms)
        {
            JObject respObj = new JObject();
            var undefinedList = parms.GetStringList("UndefinedProperties");

            respObj = parms.GetJObject("Response");
            // An empty list leaves the response unchanged, so no empty UndefinedProperties array
            // appears.
            if (undefinedList.Count > 0)
            {
                var objUndefinedArr = new JArray(undefinedList.ToArray());
                respObj.Add(new JProperty("UndefinedProperties", objUndefinedArr));
            }

            ParmDictionary parmAggriResp = new ParmDictionary();
            parmAggriResp.SetJObject("Response", respObj);
            return parmAggriResp;
        }
    }
}
