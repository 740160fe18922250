/*
 * Stamps the request with a new task identifier. Decorate asks the task utility for a GUID and
 * stores its string form as the top-level TaskId property of the request, beside Payload rather
 * than inside it. It then returns the request as the only entry of a new dictionary.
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
    public class TsTaskIdEntryDecorator : IConcretedDecorator
    {
        private BaseDecorator m_base;
        private string m_path;
        private readonly ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
        private DecoratorHelper m_helper = new DecoratorHelper();
        private ATaskUtil m_taskUtil = CommandUtilFactory.CreateTaskUtil();

        public TsTaskIdEntryDecorator(BaseDecorator baseDecorator) {
            m_base = baseDecorator;
            // m_path joins the non-empty PropertySep segments of the decorated name with
            // DefaultJsonSep, and Decorate only uses it in its debug log.
            m_path = string.Join(m_base.DefaultJsonSep,
                   m_helper.GetDecoratedPropertyString(m_base.DeractorPrefix, m_base.DeractorPostfix,
                   GetType().Name).Split(new string[] { m_base.PropertySep }, StringSplitOptions.RemoveEmptyEntries));
        }

        public ParmDictionary Decorate(ParmDictionary parms) {
            m_log.Debug(string.Format(">> [m_path]={0}", m_path));
            var result = new ParmDictionary();
            var jObjReq = parms.GetJObject("Request");           

            m_log.Debug(string.Format(">> BEFORE Decoration={0}", jObjReq.ToString(Newtonsoft.Json.Formatting.None)));
            
            // Any TaskId already present is overwritten with the newly generated id.
            jObjReq["TaskId"] = m_taskUtil.GenerateTaskGuid().ToString();            
            result.SetJObject("Request", jObjReq);

            m_log.Debug(string.Format(">> AFTER Decoration={0}", jObjReq.ToString(Newtonsoft.Json.Formatting.None)));
            return result;
        }
    }
}
