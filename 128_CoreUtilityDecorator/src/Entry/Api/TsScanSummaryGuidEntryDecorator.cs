/*
 * Assigns a freshly generated scan summary GUID to the request. Decorate draws task GUIDs from the
 * task utility until one is outside a small reserved list. It writes that GUID to
 * Payload.scanSummaryGuid and returns the modified request as the only entry of a new dictionary.
 */
using System;
using System.Collections.Generic;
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
    public class TsScanSummaryGuidEntryDecorator
    {
        private BaseDecorator m_base;
        private string m_path;
        private readonly ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
        private readonly DecoratorHelper m_helper = new DecoratorHelper();
        private readonly ATaskUtil m_taskUtil = CommandUtilFactory.CreateTaskUtil();

        public TsScanSummaryGuidEntryDecorator(BaseDecorator baseDecorator)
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
            var jObjReq = parms.GetJObject("Request");

            m_log.Debug(string.Format(">> BEFORE Decoration={0}", jObjReq.ToString(Newtonsoft.Json.Formatting.None)));

            // Reserved values are stored in lowercase and the candidate is lowercased before the
            // check, so the comparison ignores letter case.
            var reservedScanSummaryGuid = new List<string>() { "99999999-0000-0000-0000-000000000001".ToLower() };
            string scanSummaryGuid;

            // The do-while always generates at least once and repeats only while the generated
            // GUID matches a reserved value.
            do
            {
                scanSummaryGuid = m_taskUtil.GenerateTaskGuid().ToString();
            } while (reservedScanSummaryGuid.Contains(scanSummaryGuid.ToLower()));

            // Overwrites any scanSummaryGuid already present in the payload; the request object is
            // modified in place.
            jObjReq["Payload"]["scanSummaryGuid"] = scanSummaryGuid;

            result.SetJObject("Request", jObjReq);

            m_log.Debug(string.Format(">> AFTER Decoration={0}", jObjReq.ToString(Newtonsoft.Json.Formatting.None)));
            return result;
        }
    }
}
