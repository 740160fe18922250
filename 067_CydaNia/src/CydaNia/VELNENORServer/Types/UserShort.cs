/*
 * Compact user result with index, ID, a response code plus substitution strings, and a PSException
 * value.
 */
namespace CydaNia.VELNENORServer.Types
{
    public class UserShort
    {
        public int UserIndex;
        public string UserID;
        public int ResponseCode;
        public string[] ResponseCodeSubstitutionValues;
        public int PSException;
    }
}
