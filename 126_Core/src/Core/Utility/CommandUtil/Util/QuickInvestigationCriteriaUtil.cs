// Written from its callers (131 quick-investigation criteria handlers) over 125's QuickInvestigationCriteriaDao.
using System.Collections.Generic;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.BaseUtil.SqlDao;

namespace Core.Utility.CommandUtil.Util
{
    public class QuickInvestigationCriteriaUtil
    {
        public Dictionary<string, ParmDictionary> GetAllCriteria(string cmAccountGuid, int topN)
        {
            using (QuickInvestigationCriteriaDao dao = new QuickInvestigationCriteriaDao())
            {
                DaoCall.Check(dao.GetAllCriteria(cmAccountGuid, topN, out Dictionary<string, ParmDictionary> criteriaInfos), "Failed to get quick investigation criteria");
                return criteriaInfos;
            }
        }

        public ParmDictionary CreateCriteria(string cmAccountGuid, string cmAccountName, string name, string content)
        {
            using (QuickInvestigationCriteriaDao dao = new QuickInvestigationCriteriaDao())
            {
                DaoCall.Check(dao.CreateCriteria(cmAccountGuid, cmAccountName, name, content, out ParmDictionary criteriaInfo), "Failed to create quick investigation criteria");
                return criteriaInfo;
            }
        }

        public void DeleteCriteria(string cmAccountGuid, long id)
        {
            using (QuickInvestigationCriteriaDao dao = new QuickInvestigationCriteriaDao())
            {
                DaoCall.Check(dao.DeleteCriteria(cmAccountGuid, id), "Failed to delete quick investigation criteria");
            }
        }

        public void UpdateCriteriaLastUsedTime(string cmAccountGuid, long id)
        {
            using (QuickInvestigationCriteriaDao dao = new QuickInvestigationCriteriaDao())
            {
                DaoCall.Check(dao.UpdateCriteriaLastUsedTime(cmAccountGuid, id), "Failed to update quick investigation criteria");
            }
        }
    }
}
