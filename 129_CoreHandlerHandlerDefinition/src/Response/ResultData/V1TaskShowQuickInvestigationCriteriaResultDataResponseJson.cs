/*
 * Show-criteria response that adds nothing to its base. A list input serializes resultData as an
 * array, and a single dictionary serializes it as one object.
 */
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HandlerDefinition.Response.ResultData.Common;
using System.Collections.Generic;

namespace Core.Handler.HandlerDefinition.Response.ResultData
{
    public class V1TaskShowQuickInvestigationCriteriaResultDataResponseJson : QuickInvestigationCriteriaResultDataResponseJson
    {
        public V1TaskShowQuickInvestigationCriteriaResultDataResponseJson(List<ParmDictionary> quickInvCriteriaInfoDictList) : base(quickInvCriteriaInfoDictList)
        {
        }

        public V1TaskShowQuickInvestigationCriteriaResultDataResponseJson(ParmDictionary quickInvCriteriaInfoDict) : base(quickInvCriteriaInfoDict)
        {
        }
    }
}
