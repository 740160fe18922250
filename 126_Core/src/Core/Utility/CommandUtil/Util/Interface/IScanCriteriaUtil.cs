using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;

namespace Core.Utility.CommandUtil.Util.Interface
{
    /// <summary>
    /// IScanCriteriaUtil : util interface for format manipulation and processing with ScanCriteria
    /// </summary>
    public interface IScanCriteriaUtil
    {

        #region ScanCriteria CRUD

        /// <summary>
        /// Get or Insert a ScanCriteria via specified criteriaName and criteriaContent
        /// @way : (1)search via specified criteriaName and criteriaContent
        ///        (2)insert a new ScanCriteria if search can't found a ScanCriteria
        ///		   (3)get and return a ScanCriteriaInfo parmDictionary
        /// @comment: 
        /// (1)there will not have any restriction that criteriaName must be unique.
        /// </summary>	
        CMEFErrorCode FirstOrCreateScanCriteria(string criteriaName, string criteriaContent, out ParmDictionary scanCriteriaDic, string criteriaHashId = null);

        /// <summary>
        /// Insert a ScanCriteria via specified criteriaName and criteriaContent
        /// @way : (1)if criteriaName is not specified please generate a spefic criteriaName
        ///		   (2)insert a new ScanCriteria
        ///        (3)assign a new scanCriteriaId with out param
        /// </summary>	
        CMEFErrorCode InsertScanCriteria(string criteriaName, string criteriaHashId, string criteriaContent, out long criteriaId);

        /// <summary>
        /// Get a ScanCriteria Info via specified scanCriteriaId
        /// </summary>	
        CMEFErrorCode GetScanCriteriaById(long criteriaId, out ParmDictionary scanCriteriaDic);
        #endregion

        /// <summary>
        /// Generate ScanCriteria HashId
        /// </summary>	
        string GenerateScanCriteriaHashId(string content);
    }

}
