/*
 * Reads single values out of JSON command responses using Json.NET paths. Each getter first asks
 * the shared CommandUtilHelper whether the path exists and otherwise returns its default: an empty
 * string, zero, false or an empty list. HasKey gives callers the same presence test for any path.
 */
using System.Collections.Generic;

using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Core.Common.CommonDefinition.Error;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Utility.CommandUtil.Helper;


namespace Core.Utility.CommandUtil.Util
{
	using Core.Common.CommonDefinition.Log;

	public class ResponseUtil : IResponseUtil
	{
		private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
		private CommandUtilHelper m_helper = new CommandUtilHelper();

		public string GetResponseProcessTerminationSummaryGuid(JObject response)
		{
			string processTerminationSummaryGuid = "";

			//$["Data"].content[0]["content"]["processTerminationSummaryGuid"]
			//Data.content[0].content.processTerminationSummaryGuid
			string tag = "Data.content[0].content.processTerminationSummaryGuid";

			// The path targets the inner content object of the first element of Data.content; when
			// it is absent the empty string set above is returned.
			if (m_helper.GetJsonToken(tag, response, out JToken jp))
			{
				processTerminationSummaryGuid = response.SelectToken(tag).ToObject<string>();
			}

			return processTerminationSummaryGuid;
		}

		public int GetResponseProcessTerminationInfoCount(JObject response)
		{
			int processTerminationInfoCount = 0;

			string tag = "Data.content[0].content.processTerminationInfoCount";

			if (m_helper.GetJsonToken(tag, response, out JToken jp))
			{
				processTerminationInfoCount = response.SelectToken(tag).ToObject<int>();
			}

			return processTerminationInfoCount;
		}

		/// <summary>
		/// Takes one termination result object rather than a whole response, so the path is its
		/// top-level isCompleted key.
		/// </summary>
		public bool GetResponseProcessTerminationResultIsCompleted(JObject processTerminationResult)
		{
			bool isCompleted = false;

			string tag = "isCompleted";

			if (m_helper.GetJsonToken(tag, processTerminationResult, out JToken jp))
			{
				isCompleted = processTerminationResult.SelectToken(tag).ToObject<bool>();
			}

			return isCompleted;
		}

		public List<string> GetResponseAgentGuidList(JObject response)
		{
			List<string> agentGuidList = new List<string>();
			string tag = "Data.content[0].content.agentGuid";

			if (m_helper.GetJsonToken(tag, response, out JToken jp))
			{
                // agentGuid may be a plain string array or an object whose values are arrays, e.g.
                // {a:[g1], b:[g2,g3]} yields g1, g2, g3 in key order; any other token type leaves
                // the list empty.
                if (jp is JArray)
                {
                    agentGuidList = jp.ToObject<List<string>>();
                }
                else if(jp is JObject)
                {
                    Dictionary <string, JArray > dict = jp.ToObject<Dictionary<string, JArray>>();
                    foreach(var item in dict)
                    {
                        var result_list = item.Value.ToObject<List<string>>();
                        agentGuidList.AddRange(result_list);
                    }
                }
            }
			return agentGuidList;
		}

		public bool HasKey(JObject response, string JPath)
		{
			// SelectToken returns null when nothing matches, so a key holding JSON null still
			// counts as present.
			if (null != response.SelectToken(JPath))
				return true;
			else
				return false;
		}
	}
}
