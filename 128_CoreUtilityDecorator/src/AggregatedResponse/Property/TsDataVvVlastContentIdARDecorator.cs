/*
 * Property decorator that writes the ContentId from parms into the response at the path derived
 * from its class name, then strips Data.totalProgress and Data.currentProgress. The path is built
 * as in the other property decorators: the helper's string is split on PropertySep and rejoined
 * with DefaultJsonSep. A missing ContentId leaves everything as it is; a missing target path
 * raises an InternalError.
 */
using Core.Common.CommonDefinition.Entity;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.Decorator.Interface;

using Newtonsoft.Json.Linq;

namespace Core.Utility.Decorator.AggregatedResponse.Property
{
    public class TsDataVvVlastContentIdARDecorator : IConcretedDecorator
    {
        private readonly log4net.ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
        private readonly DecoratorHelper m_helper = new DecoratorHelper ();
        private BaseDecorator m_base;
        private string m_path;

        public TsDataVvVlastContentIdARDecorator (BaseDecorator baseDecorator)
        {
            m_base = baseDecorator;
            m_path = string.Join (m_base.DefaultJsonSep, m_helper.GetDecoratedPropertyString (m_base.DeractorPrefix, m_base.DeractorPostfix, GetType ().Name).Split (new string[] { m_base.PropertySep }, System.StringSplitOptions.RemoveEmptyEntries));
        }

        public ParmDictionary Decorate (ParmDictionary parms)
        {
            m_log.Debug ($">> [m_path]={m_path}");

            // Prepare parameters & Valid

            if (!parms.ContainsKey ("ContentId"))
            {
                m_log.Info ("<< Empty parms.ContentId - [Msg]=Skip decorate since don't have ContentId value in parms.");
                // parms is returned as it came, including its Response, so the progress fields are
                // not removed in this case either.
                return parms;
            }

            ParmDictionary retParms = new ParmDictionary ();

            JObject jsonResponse = new JObject ();
            JToken jtoken;
            string lastContentId = "";

            // Parse Parameter

            jsonResponse = parms.GetJObject ("Response");
            // Data is taken once so both progress fields can later be removed from it by name.
            var data = jsonResponse["Data"] as JObject;
            lastContentId = parms.GetString ("ContentId");

            // Set LastContentId

            if (!m_helper.GetJsonToken (m_path, jsonResponse, out jtoken))
            {
                throw new BaseApiError (CMEFErrorCode.InternalError, $"Cannot get json property ({m_path})");
            }
            // The target becomes a JSON string value whatever its previous type was.
            jtoken.Replace (lastContentId);

            // Remove property totalProgress and currentProgress

            if (m_helper.GetJsonToken ("Data.totalProgress", jsonResponse, out jtoken))
            {
                // Each progress field is removed only when present; jtoken is reused here just as
                // the out value of the presence check.
                data.Remove ("totalProgress");
            }

            if (m_helper.GetJsonToken ("Data.currentProgress", jsonResponse, out jtoken))
            {
                data.Remove ("currentProgress");
            }

            // Return

            retParms.SetJObject ("Response", jsonResponse);
            // Only Response is handed back, so no other key of parms is passed on by this
            // decorator.
            return retParms;
        }
    }
}
