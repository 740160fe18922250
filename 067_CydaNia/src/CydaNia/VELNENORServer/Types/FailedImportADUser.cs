/*
 * Per-user failure data: UserID, an ErrorCode, a PSException int and substitution strings.
 */
namespace CydaNia.VELNENORServer.Types
{
    public class FailedImportADUser
    {
        public string UserID;
        public int ErrorCode;
        public int PSException;
        public string[] ResponseCodeSubstitutionValues;
    }
}
