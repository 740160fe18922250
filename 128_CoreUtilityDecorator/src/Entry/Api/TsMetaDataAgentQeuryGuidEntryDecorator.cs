/*
 * Stamps a metadata query request with its identifiers. The payload gets metadataAgentQueryGuid
 * and isFirstQuery, and the request Url is set from the URL parameter. The chosen GUID is also
 * returned under MetaDataAgentQueryGuid, the same key that non-first queries read it from.
 */
using log4net;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.Decorator.Interface;
using Newtonsoft.Json.Linq;

namespace Core.Utility.Decorator.Entry.Api
{
    public class TsMetaDataAgentQeuryGuidEntryDecorator : IConcretedDecorator
    {
        private BaseDecorator m_base;
        private string m_path;
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");

        private readonly DecoratorHelper m_helper = new DecoratorHelper();

        public TsMetaDataAgentQeuryGuidEntryDecorator(BaseDecorator baseDecorator)
        {
            m_base = baseDecorator;
            m_path = string.Join(m_base.DefaultJsonSep, m_helper.GetDecoratedPropertyString(m_base.DeractorPrefix, m_base.DeractorPostfix, GetType().Name)
                                                                    .Split(new[] { m_base.PropertySep }, System.StringSplitOptions.RemoveEmptyEntries));
        }

        public ParmDictionary Decorate(ParmDictionary parms)
        {
            m_log.Debug($">> [m_path]={m_path}");

            ParmDictionary result = new ParmDictionary();
            JObject request = parms.GetJObject("Request");
            string url = parms.GetString("URL");
            // When IsFirstQuery is absent it is treated as true, so a first query needs only the
            // request.
            var isFirstQuery = parms.TryGetBool("IsFirstQuery", true);
            // On a first query, the request's TaskId becomes the GUID. Later queries reuse the
            // value under MetaDataAgentQueryGuid, which must then be present.
            var metadataAgentQueryGuid = isFirstQuery ? request["TaskId"].ToString() : parms.GetString("MetaDataAgentQueryGuid");
            request["Payload"]["metadataAgentQueryGuid"] = metadataAgentQueryGuid;
            request["Payload"]["isFirstQuery"] = isFirstQuery;
            request["Url"] = url;
            result.SetJObject("Request", request);
            result.SetString("MetaDataAgentQueryGuid", metadataAgentQueryGuid);
            m_log.Debug($"<< AFTER Decoration={request.ToString(Newtonsoft.Json.Formatting.None)}");
            return result;
        }
    }
}
