/*
 * Normalizes a single targetValue in the payload into array form. When Payload.targetValue is not
 * already an array, Decorate wraps it with Payload.metaHashId into a one-element array of
 * typeValue/metaHashId objects. It also removes metaHashId, filter and pagination from the
 * payload. An array value leaves the request as it is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.Decorator.Interface;
using log4net;
using log4net.Core;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Core.Common.CommonDefinition.Error;

namespace Core.Utility.Decorator.Entry.Api
{
    public class TsShowMetaDataAgentCountListEntryDecorator : IConcretedDecorator
    {
        private BaseDecorator m_base;
        private string m_path;
        private readonly ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
        private readonly DecoratorHelper m_helper = new DecoratorHelper();

        public TsShowMetaDataAgentCountListEntryDecorator(BaseDecorator baseDecorator)
        {
            m_base = baseDecorator;
            m_path = string.Join(m_base.DefaultJsonSep,
                   m_helper.GetDecoratedPropertyString(m_base.DeractorPrefix, m_base.DeractorPostfix,
                   GetType().Name).Split(new string[] { m_base.PropertySep }, StringSplitOptions.RemoveEmptyEntries));
        }

        public ParmDictionary Decorate(ParmDictionary parms)
        {
            m_log.Debug(string.Format(">> [m_path]={0}", m_path));
            var rstParms = new ParmDictionary();
            JObject jObjReq = parms.GetJObject("Request");         

            JObject jObjReqPayload = jObjReq["Payload"] as JObject;
            JToken targetValue = jObjReqPayload["targetValue"];
            // Example: {targetValue:2, metaHashId:"h", filter:{...}, pagination:{...}} becomes
            // {targetValue:[{typeValue:2, metaHashId:"h"}]}. For this to work, targetValue must
            // convert to an int.
            if (!(targetValue is JArray))
            {
                JArray targetValueList = new JArray();          
                JObject jobjTypeValueItem = new JObject();
                jobjTypeValueItem["typeValue"] = targetValue.ToObject<int>();
                jobjTypeValueItem["metaHashId"] = jObjReqPayload["metaHashId"].ToObject<string>();
                targetValueList.Add(jobjTypeValueItem);
                jObjReqPayload["targetValue"] = targetValueList;
                jObjReqPayload.Remove("metaHashId");
                jObjReqPayload.Remove("filter");
                jObjReqPayload.Remove("pagination");
            }

            // The payload was edited in place, so the same request object is returned under
            // Request in a new dictionary.
            rstParms.SetJObject("Request", jObjReq);
            m_log.Debug(string.Format("<< AFTER Decoration={0}", jObjReq.ToString(Newtonsoft.Json.Formatting.None)));
            return rstParms;
        }
    }
}
