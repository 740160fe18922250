/*
 * Post-processes an aggregated API response by chaining decorators over one JSON object. The
 * constructor loads its embedded config and registers the decorators found in this assembly under
 * this namespace. Process first calls GetPropertyDecorators with the response, then runs each name
 * in m_propertyDecorators, feeding each decorator's output Response into the next. Next it runs
 * the API decorators listed for the uppercased URL, in the same chained way. It returns a
 * dictionary that holds only the final Response.
 */
using System;
using System.Reflection;
using System.Text;

using Core.Common.CommonDefinition.Paramter;
using Core.Utility.Decorator.Interface;

using Newtonsoft.Json.Linq;

namespace Core.Utility.Decorator.AggregatedResponse
{
    public class AggregatedResponseDecorator : BaseDecorator
    {
        private readonly log4net.ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
        private string m_namespace;

        public AggregatedResponseDecorator ()
        {
            // The trailing dot lets keys be built by plain concatenation, e.g. m_namespace +
            // "Property." gives "Core.Utility.Decorator.AggregatedResponse.Property." before a
            // decorator name is appended.
            m_namespace = GetType().Namespace + ".";
            m_deractorPostfix = "ARDecorator";
            m_config_file_name = "AggregatedResponseDecorator.config";
            m_config_file = Encoding.UTF8.GetString(Properties.Resources.AggregatedResponseDecorator);

            GetDecorators(Assembly.GetExecutingAssembly(), GetType().Namespace, DEFAULT_SUBNAMESPACE_PROPERTY);
            ReadDecoratorConfig("", m_namespace + "Api.");
        }

        public override ParmDictionary Process (ParmDictionary parms)
        {
            m_log.Debug ($">>");

            ParmDictionary retParms = new ParmDictionary ();

            JObject jsonResponse = new JObject ();
            string key = "";
            string url = "";

            jsonResponse = parms.GetJObject ("Response");
            // Only this local value is uppercased, for the m_apiDecoratorDictionary lookup; the
            // URL entry inside parms, which API decorators read, keeps its original case.
            url = parms.GetString ("URL").ToUpper ();

            // Call property decorators first, and pass jsonResponse to the next decorator
            
            GetPropertyDecorators (jsonResponse, m_deractorPostfix);
            key = m_namespace + "Property.";
            foreach (string decorator in m_propertyDecorators)
            {
                m_log.Debug ($"Process decoration by decorator ({key + decorator})");
                // Each property decorator gets a dictionary built from the incoming parms but with
                // Response set to the latest result, so it sees the changes made by the decorators
                // before it.
                var args = new object[] { new ParmDictionary (parms).SetJObject ("Response", jsonResponse) };
                retParms = (ParmDictionary) DecorateProperty (this, key + decorator, args);

                jsonResponse = retParms.GetJObject ("Response");
            }

            // Then call API decorators with multiple propety pass to API decorator
            key = m_namespace + "Api.";
            if (m_apiDecoratorDictionary.ContainsKey (url))
            {
                foreach (string decorator in m_apiDecoratorDictionary[url])
                {
                    m_log.Debug ($"Process decoration by api decorator ({decorator})");
                    // If no property decorator ran, retParms is still the empty dictionary created
                    // at the start; inside this loop each API decorator receives parms extended
                    // with the previous decorator's output.
                    var args = new object[] { new ParmDictionary (parms).ExtendParmDictionary (retParms) };
                    retParms = (ParmDictionary) DecorateProperty (this, decorator, args);

                    jsonResponse = retParms.GetJObject ("Response");
                }
            }
            // Only Response is kept; any other keys returned by the decorators are dropped here.
            retParms = new ParmDictionary ().SetJObject ("Response", jsonResponse);
            return retParms;
        }
    }
}
