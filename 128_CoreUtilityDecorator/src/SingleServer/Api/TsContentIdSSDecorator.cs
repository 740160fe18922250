/*
 * Overwrites the ContentId property of the request JSON with the integer ContentId passed in parms
 * and returns the updated request. The property must already exist: the helper is given the path
 * ContentId, resolved from the request root rather than under Payload. A failed lookup throws
 * BaseApiError with ArgumentNotFound instead of adding the property.
 */
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.Decorator.Interface;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Error = Core.Common.CommonDefinition.Error;

namespace Core.Utility.Decorator.SingleServer.Api
{
    /// <summary>
    /// TsContentIdSSDecorator
    /// </summary>
    public class TsContentIdSSDecorator : IConcretedDecorator
    {
        private readonly ILog m_log = Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
        private readonly DecoratorHelper m_helper = new DecoratorHelper();

        private BaseDecorator m_base;

        /// <summary>
        /// TsContentIdSSDecorator
        /// </summary>
        /// <param name="baseDecorator"></param>
        public TsContentIdSSDecorator(BaseDecorator baseDecorator)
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

            var json = parms.GetJObject("Request");
            var contentId = parms.GetInt("ContentId");

            JToken propContentId;
            if (m_helper.GetJsonToken("ContentId", json, out propContentId))
            {
                // Replace swaps the token in place inside its parent, so the request object now
                // holds the new number whatever type the old value had.
                propContentId.Replace(contentId);
            }
            else
            {
                throw new BaseApiError(Error.CMEFErrorCode.ArgumentNotFound, "Cannot get Content Id property from the request payload.");
            }

            result.SetJObject("Request", json);
            return result;
        }
    }
}
