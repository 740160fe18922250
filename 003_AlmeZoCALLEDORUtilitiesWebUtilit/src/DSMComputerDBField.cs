/*
 * Gathers upper-case field-name strings as static members, each value being the text after FIELD_
 * in its member name.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices
{
    public static class DSMComputerDBField 
    {
        /// <summary>
        /// The fields are static but not readonly, so code can reassign them at run time.
        /// </summary>
        public static string FIELD_NAME = "NAME";
        public static string FIELD_DISPLAYNAME = "DISPLAYNAME";
        public static string FIELD_PLATFORM = "PLATFORM";
        public static string FIELD_HOSTTYPE = "HOSTTYPE";
        public static string FIELD_SECURITYPROFILE = "SECURITYPROFILE";
        public static string FIELD_GROUPNAME = "GROUPNAME";
        public static string FIELD_GROUPID = "GROUPID";
        public static string FIELD_PARENTGROUPID = "PARENTGROUPID";
        public static string FIELD_PROTECTIONTYPE = "PROTECTIONTYPE";
        public static string FIELD_DSVA = "DSVA";
        public static string FIELD_SETTINGID = "SETTINGID";
        public static string FIELD_ESXSERVERNAME = "ESXSERVERNAME";
    }
}
