/*
 * Replaces one node of a JSON response with a value aggregated from several collected responses.
 * Aggregate reads the node path and the collected responses from the parameters, loads them into
 * the aggregation value list, asks the derived class for the combined value, and writes it into
 * the "Response" object at that path. Derived classes supply only GetAggregatedVal.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Error;
using log4net;
using Core.Utility.Aggregator.Interface;
using Core.Utility.Aggregator.AggregationValList;

namespace Core.Utility.Aggregator
{
    public abstract class AResponseAggregator : IResponseAggregator
    {
        /// <summary>
        /// A common logger which each class can use.
        /// </summary>
        protected readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        protected readonly IResponseAggregatorHelper m_helper = AggregatorFactory.CreateResponseAggregatorHelper();
        public IAggregationValList AggregationValList { get { return m_AggregationValList; } set { m_AggregationValList = value; } }
        /// <summary>
        /// Created through AggregatorFactory, so if a list was registered with
        /// SetAggregationValList, every aggregator created afterwards shares that same instance and
        /// its loaded values.
        /// </summary>
        protected IAggregationValList m_AggregationValList = AggregatorFactory.CreateAggregationValList();

        protected AResponseAggregator() { }

        public ParmDictionary Aggregate(ParmDictionary parms)
        {
            var derivedName = this.GetType().Name;
            m_log.Debug(string.Format(">> {0}::Aggregate", derivedName));

            ParmDictionary result;
            JObject wholeResponse = new JObject();

            try
            {
                // get info from the parameters
                string aggregationPath = parms.GetString("JTokenPath");
                List<ParmDictionary> collectedResponses = parms.GetParmDictionaryList("CollectedResponses");

                // initialize aggregation value list
                m_AggregationValList.InitAggregationValList(collectedResponses, aggregationPath);
                m_AggregationValList.GetAggregationValList();

                // get the whole response
                wholeResponse = parms.GetJObject("Response");

                // check whether JSON path is valid or not
                JToken desiredNode;
                // Must come after InitAggregationValList, since derived classes compute the value
                // from the list loaded above for this call's responses.
                object aggregatedVal = GetAggregatedVal(aggregationPath);

                // If the path is not found in the response, the BaseApiError thrown here passes
                // through the first catch unchanged. Otherwise the cast to dynamic below picks the
                // Replace overload at run time, so a plain string or number is turned into a JSON
                // value.
                if (false == m_helper.GetJsonToken(aggregationPath, wholeResponse, out desiredNode))
                {
                    var errMsg = String.Format("{0}::Aggregate - Cannot get json property ({1})", derivedName, aggregationPath);
                    throw new BaseApiError(CMEFErrorCode.RESP_AGGREGATION, errMsg);
                }

                // Replace the val to desired node
                desiredNode.Replace((dynamic)aggregatedVal);
                // The returned dictionary holds only the modified response under "Response"; it is
                // the same JObject read from the input, changed in place.
                result = new ParmDictionary()
                    .SetJObject("Response", wholeResponse);
            }
            catch (BaseApiError)
            {
                // Re-throw exception in order to keep an existing error information.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure, such as a missing parameter or an error inside
                // GetAggregatedVal, is wrapped with the original exception kept as the inner
                // exception.
                throw new BaseApiError(CMEFErrorCode.RESP_AGGREGATION,
                    String.Format("IResponseAggregator {0}::Aggregate - Cannot aggregate responses", derivedName), ex);
            }

            return result;
        }
        /// <summary>
        /// Called once per Aggregate call, after the value list has been loaded; the returned
        /// object becomes the new content of the node at aggregationPath.
        /// </summary>
        protected abstract object GetAggregatedVal(string aggregationPath);
    }
}
