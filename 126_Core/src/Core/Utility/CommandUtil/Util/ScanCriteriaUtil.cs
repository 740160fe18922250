// Written from its callers (128 scan summary/content decorators, 132 post handlers) over 125's ScanCriteriaDao.
using System.Collections.Generic;
using System.Data;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.BaseUtil.SqlDao;
using Core.Utility.CommandUtil.Util.Interface;

namespace Core.Utility.CommandUtil.Util
{
    public class ScanCriteriaUtil : IScanCriteriaUtil
    {
        /// <summary>The stored criteria of that content (same hash), else a new one (sp_ScanCriteria_InsertScanCriteria).</summary>
        public CMEFErrorCode FirstOrCreateScanCriteria(string criteriaName, string criteriaContent, out ParmDictionary scanCriteriaDic, string criteriaHashId = null)
        {
            using (ScanCriteriaDao dao = new ScanCriteriaDao())
            {
                return dao.InsertScanCriteria(criteriaName, criteriaHashId ?? GenerateScanCriteriaHashId(criteriaContent), criteriaContent, out scanCriteriaDic);
            }
        }

        public CMEFErrorCode InsertScanCriteria(string criteriaName, string criteriaHashId, string criteriaContent, out long criteriaId)
        {
            CMEFErrorCode err = FirstOrCreateScanCriteria(criteriaName, criteriaContent, out ParmDictionary dic, criteriaHashId);
            criteriaId = dic.ContainsKey("criteriaId") ? dic.GetLong("criteriaId") : 0;
            return err;
        }

        public CMEFErrorCode GetScanCriteriaById(long criteriaId, out ParmDictionary scanCriteriaDic)
        {
            using (ScanCriteriaDao dao = new ScanCriteriaDao())
            {
                return dao.GetScanCriteriaById(criteriaId, out scanCriteriaDic);
            }
        }

        public CMEFErrorCode GetScanCriteriaByScanSummaryGuidList(List<string> scanSummaryGuidList, bool isShowAllCriteriaContent, out List<ParmDictionary> scanCriteriaDicList)
        {
            using (DataTable dt = new DataTable())
            using (ScanCriteriaDao dao = new ScanCriteriaDao())
            {
                dt.Columns.Add(ScanCriteriaDao.COL_SCANSUMMARY_GUID, typeof(string));
                scanSummaryGuidList.ForEach(guid => dt.Rows.Add(guid));
                return dao.GetScanCriteriaByScanSummaryGuidList(dt, isShowAllCriteriaContent, out scanCriteriaDicList);
            }
        }

        /// <summary>The SHA1 of the content, as hex text.</summary>
        public string GenerateScanCriteriaHashId(string content)
        {
            return Sha1CryptUtil.GetHashString(content);
        }
    }
}
