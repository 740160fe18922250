/*
 * Result codes with explicit values, 0 to 2 and 11 to 16, so renumbering changes any stored or
 * compared integer.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPILogSearchUtility
{
    public enum LogSearchError
    {
        Success = 0,
        NoData = 1,                  
        ExceedRecordsLimitation = 2, 
        IncorrectParameter = 11,     
        NoPrivilege = 12,            
        InternalError = 13,      
        SQLDBError = 14,        
        UIMetaFileError = 15,      
        UnknowError = 16
    }
}
