/*
 * Builds the JSON response body for quick-investigation criteria, always under resultData. The
 * list constructor turns each ParmDictionary into a QuickInvCriteriaInfo. The single-dictionary
 * constructor wraps just one. Each QuickInvCriteriaInfo copies five keys through typed getters
 * rather than reflection, so no other keys reach the output.
 */
using Core.Common.CommonDefinition.Paramter;
using System;
using System.Collections.Generic;
using System.Text;

namespace Core.Handler.HandlerDefinition.Response.ResultData.Common
{
    public class QuickInvestigationCriteriaResultDataResponseJson : ResponseJson
    {
        /// <summary>
        /// Typed as Object so it can hold a list or a single item; Newtonsoft serializes the
        /// runtime value, giving an array or an object.
        /// </summary>
        public Object resultData { get; set; }

        public QuickInvestigationCriteriaResultDataResponseJson(List<ParmDictionary> quickInvCriteriaInfoDictList)
        {
            // The cast on each add works because resultData holds this list; an empty input list
            // serializes as [].
            resultData = new List<QuickInvCriteriaInfo>();

            foreach (var quickInvCriteriaInfo in quickInvCriteriaInfoDictList)
            {
                var quickInvCriteria = new QuickInvCriteriaInfo(quickInvCriteriaInfo);

                ((List<QuickInvCriteriaInfo>)resultData).Add(quickInvCriteria);
            }
        }

        public QuickInvestigationCriteriaResultDataResponseJson(ParmDictionary quickInvCriteriaInfoDict)
        {
            resultData = new QuickInvCriteriaInfo(quickInvCriteriaInfoDict);
        }

        public class QuickInvCriteriaInfo
        {
            public long criteriaId { get; set; }
            public string criteriaName { get; set; }
            public string criteriaContent { get; set; }
            public int createTime { get; set; }
            public int lastUsedTime { get; set; }

            public QuickInvCriteriaInfo(ParmDictionary quickInvCriteriaInfoDict)
            {
                criteriaId = quickInvCriteriaInfoDict.GetLong("criteriaId");
                criteriaName = quickInvCriteriaInfoDict.GetString("criteriaName");
                criteriaContent = quickInvCriteriaInfoDict.GetString("criteriaContent");
                createTime = quickInvCriteriaInfoDict.GetInt("createTime");
                lastUsedTime = quickInvCriteriaInfoDict.GetInt("lastUsedTime");
            }
        }
    }
}
