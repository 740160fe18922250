/*
 * Resolves a connection string, passes it to a GlobalRetroScanController, and calls DeleteUserInfo
 * only when IsUserIDCreated returns true.
 */
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.GlobalRetroScanController;

namespace GRSDeleteUser
{
    class Program
    {
        static void Main(string[] args)
        {
            AlmeZo.CALLEDOR.Utilities.Configuration.IConnectionString conStr;
            conStr = new SystemConnectionStrings("/WebApp/Login.aspx","db_CMConnectionString");

            GlobalRetroScanController systemUser = new GlobalRetroScanController(conStr.GetConnectionString());
            // When the check returns false, the program exits without deleting anything.
            if (systemUser.IsUserIDCreated())
                systemUser.DeleteUserInfo();
        }
    }
}
