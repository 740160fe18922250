/*
 * Numeric action codes given to the native header builder; the helper in this namespace sends
 * AC_UNREGISTER.
 */
namespace AlmeZo.CALLEDOR.Utilities.MCPUtility
{
    public enum BlobActionType : int
    {
        AC_COMMAND_QUERY = 1,
        AC_LOG = 2,
        AC_LOGON = 3,
        AC_LOGOFF = 4,
        AC_UNREGISTER = 5,
        AC_UPLOAD_PROFILE = 6,
        AC_COMMAND_SEND = 7,
        AC_COMMAND_NOTIFY = 8,
        AC_VERIFY_CONNECTION = 9,
        AC_COMMAND_FILE_UPLOAD = 10,
        AC_CASCADING = 11
    }
}
