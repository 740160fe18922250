/*
 * Property decorator that writes the HasMore flag from parms into the response at m_path. m_path
 * comes from the class name: the helper's decorated property string is split on the base's
 * PropertySep, empty pieces are dropped, and the rest is joined with DefaultJsonSep. Without
 * HasMore in parms it does nothing; with HasMore, the target path must already exist.
 */
using Core.Common.CommonDefinition.Entity;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.Decorator.Interface;

using Newtonsoft.Json.Linq;

namespace Core.Utility.Decorator.AggregatedResponse.Property
{
    public class TsDataVvVhasMoreARDecorator : IConcretedDecorator
    {
        private readonly log4net.ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
        private readonly DecoratorHelper m_helper = new DecoratorHelper ();
        private BaseDecorator m_base;
        private string m_path;

        public TsDataVvVhasMoreARDecorator (BaseDecorator baseDecorator)
        {
            m_base = baseDecorator;
            m_path = string.Join (m_base.DefaultJsonSep, m_helper.GetDecoratedPropertyString (m_base.DeractorPrefix, m_base.DeractorPostfix, GetType ().Name).Split (new string[] { m_base.PropertySep }, System.StringSplitOptions.RemoveEmptyEntries));
        }

        public ParmDictionary Decorate (ParmDictionary parms)
        {
            m_log.Debug ($">> [m_path]={m_path}");

            // Prepare parameters & Valid

            if (!parms.ContainsKey ("HasMore"))
            {
                m_log.Info ("<< Empty parms.hasMore - Skip decorate since don't have HasMore value in parms.");
                // Returning parms itself still gives the caller a Response entry, so the chain in
                // AggregatedResponseDecorator continues with the unchanged response.
                return parms;
            }

            ParmDictionary retParms = new ParmDictionary ();

            JObject jsonResponse = new JObject ();
            JToken jtoken;
            bool bHasMore = false;

            // Parse Parameter

            jsonResponse = parms.GetJObject ("Response");
            bHasMore = parms.GetBool ("HasMore");

            // Decorate

            if (!m_helper.GetJsonToken (m_path, jsonResponse, out jtoken))
            {
                // A missing target is an InternalError rather than a skip, unlike a missing
                // HasMore.
                throw new BaseApiError (CMEFErrorCode.InternalError, $"Cannot get json property ({m_path})");
            }

            // Replace swaps the token in its parent, so whatever value was there becomes a JSON
            // boolean.
            jtoken.Replace (bHasMore);
            retParms.SetJObject ("Response", jsonResponse);

            return retParms;
        }
    }
}
