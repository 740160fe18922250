/*
 * A command-line tool that adds or renames user accounts in the database reached through a shared
 * connection string. Main needs at least three arguments and switches on the first one: "-a" goes
 * to AddNewAccount, "-r" goes to RenameAccountID, and anything else prints help. Each operation
 * opens its own ManualConn inside a using block. Adding an account runs stored procedures one
 * after another on that connection: insert the user, link it to a role, and, for the "_SuperUsers"
 * role only, initiate the super user. Any exception is caught in Main and written to the console.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Account;

namespace AccountManagement
{
    class Program
    {
        /// <summary>
        /// Names share argument slots so each option can read its own values by a fitting name:
        /// argsAccountID and argsOldAccountID are both 1, and argsRoleID and argsNewAccountID are
        /// both 2. For "-r root root_X", index 1 gives the old ID "root" and index 2 gives the new
        /// ID "root_X".
        /// </summary>
        enum Parameter
        {
            argsOption = 0,
            argsAccountID = 1,
            argsOldAccountID = argsAccountID,
            argsRoleID = 2,
            argsNewAccountID = argsRoleID
        }

        /// <summary>
        /// Built once when the type is initialized, and read by both operations through
        /// GetConnectionString.
        /// </summary>
        private static IConnectionString gConnString =
            new SystemConnectionStrings("/WebApp/Login.aspx",
                                        "db_CMConnectionString");
        private static void PrintHelp()
        {
            Console.WriteLine("Add a new account: -a [Account ID] [Role ID]");
            Console.WriteLine("Ex: AccountManagement.exe -a root _SuperUsers");
            Console.WriteLine("Rename an existed account: -r [Old Account ID] [New Account ID]");
            Console.WriteLine("Ex: AccountManagement.exe -r root root_CALLEDOR");
        }

        static void Main(string[] args)
        {
            // Both options need the option plus two values, so "-a root" on its own prints help.
            // Arguments past index 2 are ignored.
            if (args.Length < 3)
            {
                PrintHelp();
                return;
            }

            try
            {
                // The option must match exactly, including case, so "-A" reaches the default
                // branch.
                switch (args[(int)Parameter.argsOption])
                {
                    case "-a": //Add new account
                        AddNewAccount(args);
                        break;
                    case "-r": //Rename account
                        RenameAccountID(args[(int)Parameter.argsOldAccountID],
                                        args[(int)Parameter.argsNewAccountID]);
                        break;
                    default:
                        PrintHelp();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors from either operation, such as SQL failures, are printed in full and do
                // not leave Main.
                Console.WriteLine(ex.ToString());
            }

        }

        private static void AddNewAccount(String[] strList)
        {            
            using (ManualConn conn = new ManualConn(
                gConnString.GetConnectionString()))
            {
                // If want to add new _SuperUsers account, we need to copy the current password setting from 
                // original superuser.
                String strRoleID = strList[(int)Parameter.argsRoleID];
                String accountID = strList[(int)Parameter.argsAccountID];

                AccountCategoryType accountCategory = AccountCategoryType.Unknown;

                string strPassword = String.Empty;
                string strMailAddress = String.Empty;
                string strPagerNumber = String.Empty;
                string strPhoneNumber = String.Empty;
                string strMobilePhoneNumber = String.Empty;
                string strMSN = String.Empty;
                // Only the exact string "_SuperUsers" copies settings. Any other role inserts an
                // account with empty password and contact fields and the Unknown category.
                if (strRoleID == "_SuperUsers")
                {
                    // TOP 1 without ORDER BY means the query does not fix which superuser row is
                    // copied.
                    SqlCommand command = new SqlCommand(
            "SELECT TOP 1 Password, MailAddress,PagerNumber, PhoneNumber, MobilePhoneNumber, MSN " +
            "FROM v_UserInfo WHERE RoleName = '" + "_SuperUsers'", conn.SqlConn);
                    SqlDataAdapter da = new SqlDataAdapter(command);
                    DataTable data = new DataTable();
                    da.Fill(data);
                    
                    // Since the 'Active Directory' option is hidden in the UI, we need to hard code the value to 'Local'.
                    accountCategory = AccountCategoryType.Local;
                    // If no superuser row exists, Rows[0] throws before any insert runs. A NULL
                    // column becomes an empty string through DBNull.ToString.
                    strPassword = data.Rows[0]["Password"].ToString();
                    strMailAddress = data.Rows[0]["MailAddress"].ToString();
                    strPagerNumber = data.Rows[0]["PagerNumber"].ToString();
                    strPhoneNumber = data.Rows[0]["PhoneNumber"].ToString();
                    strMobilePhoneNumber = data.Rows[0]["MobilePhoneNumber"].ToString();
                    strMSN = data.Rows[0]["MSN"].ToString();
                }

                // The account is created active, with DisplayName equal to the ID, empty creator
                // and CM guid strings, and the local time as its creation time.
                SqlCommand cmd = new SqlCommand("sp_InsertNewUser", conn.SqlConn);

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@ID", SqlDbType.NVarChar, 64).Value = accountID;
                cmd.Parameters.Add("@Type", SqlDbType.Int).Value = AccountType.User;
                cmd.Parameters.Add("@Category", SqlDbType.Int).Value = accountCategory;
                cmd.Parameters.Add("@DisplayName", SqlDbType.NVarChar, 64).Value = accountID;
                cmd.Parameters.Add("@CreateTime", SqlDbType.DateTime).Value = DateTime.Now;
                cmd.Parameters.Add("@CreatorGuid", SqlDbType.Char, 36).Value = String.Empty;
                cmd.Parameters.Add("@CMGuid", SqlDbType.Char, 36).Value = String.Empty;
                cmd.Parameters.Add("@Password", SqlDbType.NVarChar, 256).Value = strPassword;
                cmd.Parameters.Add("@MailAddress", SqlDbType.NVarChar, 256).Value = strMailAddress;
                cmd.Parameters.Add("@PagerNumber", SqlDbType.NVarChar, 256).Value = strPagerNumber;
                cmd.Parameters.Add("@PhoneNumber", SqlDbType.NVarChar, 256).Value = strPhoneNumber;
                cmd.Parameters.Add("@MobilePhoneNumber", SqlDbType.NVarChar, 256).Value = strMobilePhoneNumber;
                cmd.Parameters.Add("@MSN", SqlDbType.NVarChar, 256).Value = strMSN;
                cmd.Parameters.Add("@IsActivate", SqlDbType.Bit).Value = true;
                // The procedure calls run as separate commands with no transaction in this code.
                // If a later call fails, the rows written by earlier calls remain.
                cmd.ExecuteNonQuery();

                // Runs after the user insert and uses the same ID with the role argument exactly
                // as given.
                cmd = new SqlCommand("sp_InsertUserInRole", conn.SqlConn);                
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@Username", SqlDbType.NVarChar, 64).Value = accountID;
                cmd.Parameters.Add("@Rolename", SqlDbType.NVarChar, 64).Value = strRoleID;
                cmd.ExecuteNonQuery();

                if (strRoleID == "_SuperUsers")
                {
                    // Runs last and only for "_SuperUsers", after the user and role rows are
                    // written.
                    cmd = new SqlCommand("sp_InitiateSuperUser", conn.SqlConn);                    
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@UserID", SqlDbType.NVarChar, 64).Value = accountID;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        private static void RenameAccountID(String strOldAccountID, String strNewAccountID)
        {
            // Both ID and DisplayName become the new ID. If no row has the old ID, nothing changes
            // and no error is raised, because the affected-row count from ExecuteNonQuery is not
            // checked.
            String strQuery = "UPDATE tb_Account SET ID = @NewID, DisplayName = @NewID WHERE ID = @OldID";
            using (ManualConn conn = new ManualConn(
                gConnString.GetConnectionString()))
            {
                SqlCommand cmd = new SqlCommand(strQuery, conn.SqlConn);
                cmd.Parameters.Add("@NewID", SqlDbType.NVarChar).Value = strNewAccountID;
                cmd.Parameters.Add("@OldID", SqlDbType.NVarChar).Value = strOldAccountID;

                cmd.ExecuteNonQuery();
            }
        }
    }
}
