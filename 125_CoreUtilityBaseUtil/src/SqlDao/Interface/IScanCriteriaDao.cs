// Written from its callers: the public methods of ScanCriteriaDao, as SqlDaoFactory hands it out (replaceable in tests).
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Error;
using log4net;

namespace Core.Utility.BaseUtil.SqlDao.Interface
{
    public interface IScanCriteriaDao : IDisposable
    {
        CMEFErrorCode InsertScanCriteria(string criteriaName, string criteriaHashId, string criteriaContent, out ParmDictionary scanCriteriaDic);
        CMEFErrorCode GetScanCriteriaById(long criteriaId, out ParmDictionary scanCriteriaDic);
        CMEFErrorCode GetScanCriteriaByScanSummaryGuidList(DataTable tb, bool isShowAllCriteriaContent, out List<ParmDictionary> scanCriteriaDicList);
    }
}
