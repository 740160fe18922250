/*
 * Exports user accounts and roles from the database into an INI file whose path is the first
 * command-line argument. Main creates one IniHelper and passes it to GetAccountInfo and then
 * GetRoleInfo. Each of those opens its own connection, fills a DataTable, and writes a total-count
 * key. It then writes one numbered key per row, starting at 1, whose value is the row's columns
 * joined by semicolons.
 */
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using System;
using System.Data;
using System.Data.SqlClient;

namespace AlmeZo.CALLEDOR.ExportAccountInfo
{
    public class ExportAccountInfo
    {
        /// <summary>
        /// Shared by both export methods; each asks it for a connection string when opening its own
        /// connection.
        /// </summary>
        static IConnectionString ConnString = new SystemConnectionStrings("/WebApp/Login.aspx", "db_CMConnectionString");

        static string ACCOUNT_SECTION = "Account";
        static string ROLE_SECTION = "Role";
        static string TOTAL_ACCOUNT = "TotalAccount";
        static string TOTAL_ROLE = "TotalRole";

        static void Main(string[] args)
        {
            // With no arguments this throws IndexOutOfRangeException before any file is touched.
            string filePath = args[0];
            Console.WriteLine(" Parameter : {0}", filePath);
            IniHelper iniHelper = new IniHelper(filePath);

            GetAccountInfo(ref iniHelper);

            GetRoleInfo(ref iniHelper);
        }

        static void GetAccountInfo(ref IniHelper iniHelper)
        {
            using (ManualConn DB = new ManualConn(ConnString.GetConnectionString()))
            {
                SqlDataAdapter accountInfo = new SqlDataAdapter(new SqlCommand(@"SELECT UserName, FullName, RoleName, DomainName, Password, MailAddress, IsActivate
                                               FROM v_Userinfo
                                               WHERE RoleName <> '_DefaultUsers' AND RoleName <> 'SSO_Users'", DB.SqlConn));
                DataTable dt = new DataTable();
                accountInfo.Fill(dt);

                int accountCount = 1;
                // The total is written before the rows, so a reader can loop from Account1 to
                // Account{total}; an empty result writes only a total of 0.
                iniHelper.WriteValue(ACCOUNT_SECTION, TOTAL_ACCOUNT, Convert.ToString(dt.Rows.Count));
                foreach (DataRow item in dt.Rows)
                {
                    // Seven fields each end in ';'. A NULL password (DBNull gives an empty string)
                    // or an empty one is written empty; any other value is first passed through
                    // NewEncryptStr.
                    string accountValue = string.Format("{0};{1};{2};{3};{4};{5};{6};",
                    item["UserName"].ToString(),
                    item["FullName"].ToString(),
                    item["RoleName"].ToString(),
                    item["DomainName"].ToString(),
                    string.IsNullOrEmpty(item["Password"].ToString())?item["Password"].ToString():new EncryptDecrypt().NewEncryptStr(item["Password"].ToString()),
                    item["MailAddress"].ToString(),
                    item["IsActivate"]);
                    // Keys follow the row order of the query result: Account1, Account2 and so on.
                    iniHelper.WriteValue(ACCOUNT_SECTION, "Account" + accountCount, accountValue);
                    accountCount++;
                }
            }
        }

        static void GetRoleInfo(ref IniHelper iniHelper)
        {
            using (ManualConn DB = new ManualConn(ConnString.GetConnectionString()))
            {
                SqlDataAdapter roleInfo = new SqlDataAdapter(new SqlCommand(@"SELECT ID, DisplayName FROM tb_Account WHERE Type = 2 AND ID <> 'SSO_Users'", DB.SqlConn));
                DataTable dt = new DataTable();
                roleInfo.Fill(dt);

                int roleCount = 1;
                // As with accounts, the count goes first, and each role then gets the key Role1,
                // Role2 and so on.
                iniHelper.WriteValue(ROLE_SECTION, TOTAL_ROLE, Convert.ToString(dt.Rows.Count));
                foreach (DataRow item in dt.Rows)
                {
                    // The value is ID and DisplayName, each followed by ';', plus a trailing
                    // space, e.g. "Admin;Administrators; ".
                    string roleValue = string.Format("{0};{1}; ",
                    item["ID"].ToString(),
                    item["DisplayName"].ToString());
                    iniHelper.WriteValue(ROLE_SECTION, "Role" + roleCount, roleValue);
                    roleCount++;
                }
            }
        }
    }
}
