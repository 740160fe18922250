/*
 * Adds the list of servers belonging to a scan summary to the request payload. Decorate takes the
 * scan summary GUID from Payload.scanSummaryGuid, falling back to Payload.scanGuid, and reads an
 * optional Payload.agentGuid. It passes both to the scan summary utility and stores the returned
 * list as the Payload.serverGuid array, overwriting any earlier value. The request JObject is
 * changed in place and returned as the only entry of a new dictionary.
 */
using System;
using System.Linq;
using Core.Common.CommonDefinition.Paramter;
using log4net;
using log4net.Core;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Json;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Entity;
using Core.Common.CommonDefinition;
using Core.Utility.Decorator.Interface;

namespace Core.Utility.Decorator.Entry.Api
{
    public class TsADServerGuidDecorator : IConcretedDecorator
    {
        private BaseDecorator m_base;
        private string m_path;
        private readonly ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
        private DecoratorHelper m_helper = new DecoratorHelper();
        private readonly IRequestUtil m_requestUtil = CommandUtilFactory.CreateRequestUtil();
        private readonly IScanSummaryUtil m_scanSummaryUtil = CommandUtilFactory.CreateScanSummaryUtil();

        public TsADServerGuidDecorator(BaseDecorator baseDecorator)
        {
            m_base = baseDecorator;
            m_path = string.Join(m_base.DefaultJsonSep,
                   m_helper.GetDecoratedPropertyString(m_base.DeractorPrefix, m_base.DeractorPostfix,
                   GetType().Name).Split(new string[] { m_base.PropertySep }, StringSplitOptions.RemoveEmptyEntries));
        }

        public ParmDictionary Decorate(ParmDictionary parms)
        {
            m_log.Debug(string.Format(">> [m_path]={0}", m_path));          
            var result = new ParmDictionary();
            JObject jReq = parms.GetJObject("Request");

            m_log.Debug(string.Format(">> BEFORE Decoration={0}", jReq.ToString(Newtonsoft.Json.Formatting.None)));

            string scanSummaryGuid;
            string agentGuid = null;

            // scanSummaryGuid takes precedence; scanGuid is read only when the payload has no
            // scanSummaryGuid key at all.
            if (m_requestUtil.HasKey((JObject)jReq["Payload"], "scanSummaryGuid"))
            {
                scanSummaryGuid = (string)jReq["Payload"]["scanSummaryGuid"];
            }
            else
            {
                scanSummaryGuid = (string)jReq["Payload"]["scanGuid"];
            }
            
            // agentGuid stays null when the key is absent, and that null is passed to the server
            // lookup as is.
            if(m_requestUtil.HasKey((JObject)jReq["Payload"], "agentGuid"))
            {
                agentGuid = (string)jReq["Payload"]["agentGuid"];
            }
                       
            var serverGuidList = m_scanSummaryUtil.GetServerListByScanSummaryGuid(scanSummaryGuid, agentGuid);
            jReq["Payload"]["serverGuid"] = JArray.FromObject(serverGuidList);
            // Other entries of the incoming parms are not carried over; the caller receives only
            // Request.
            result.SetJObject("Request", jReq);

            m_log.Debug(string.Format(">> AFTER Decoration={0}", jReq.ToString(Newtonsoft.Json.Formatting.None)));

            return result;
        }
    }
}
