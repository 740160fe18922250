/*
 * Copies paging values from the Pagination parameter dictionary into an existing request before it
 * is sent to one server. Decorate sets Payload.pagination.offset and Payload.pagination.limit from
 * Offset and Limit, overwriting whatever the caller put there, and returns the request under the
 * Request key.
 */
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.Decorator.Interface;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Core.Utility.Decorator.SingleServer.Api
{
    /// <summary>
    /// TsProcessTerminationAgentQuerySSDecorator
    /// </summary>
    public class TsProcessTerminationAgentQuerySSDecorator : IConcretedDecorator
    {
        private readonly ILog m_log = Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");

        private BaseDecorator m_base;

        /// <summary>
        /// TsProcessTerminationAgentQuerySSDecorator
        /// </summary>
        /// <param name="baseDecorator"></param>
        public TsProcessTerminationAgentQuerySSDecorator(BaseDecorator baseDecorator)
        {
            m_base = baseDecorator;
        }

        /// <summary>
        /// Decorate
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        public ParmDictionary Decorate(ParmDictionary parms)
        {
            m_log.Debug(">>");
            var result = new ParmDictionary();

            var request = parms.GetJObject("Request");

            m_log.Debug($">> BEFORE Decoration={request.ToString(Formatting.None)}");

            var pagInfo = parms.GetParmDictionary("Pagination");

            // Payload.pagination must already be an object, and the indexer adds offset and limit
            // when they are absent. For example, Offset 20 and Limit 10 give pagination
            // {offset:20, limit:10} plus any other properties it already held.
            request["Payload"]["pagination"]["offset"] = pagInfo.GetInt("Offset");
            request["Payload"]["pagination"]["limit"] = pagInfo.GetInt("Limit");

            result.SetJObject("Request", request);

            m_log.Debug($">> AFTER Decoration={request.ToString(Formatting.None)}");
            return result;
        }
    }
}
