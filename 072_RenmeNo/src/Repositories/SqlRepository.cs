/*
 * Runs setup database work on one SqlConnection built from the constructor's connection string.
 * Each method opens it with OpenWithImpersonated and closes it again, so no open connection is
 * kept between calls. SuperUserPwdEncrypt derives a key and IV from a supplied string and the root
 * tree node's GUID, encrypts the given value through iCryptography, and stores the result.
 * DropDataBase forces single-user mode, drops a database, and returns errors as JSON text instead
 * of throwing.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using RenmeNo.Attributes;
using RenmeNo.Commons;
using RenmeNo.Configs;
using RenmeNo.Enums;
using RenmeNo.Extension;
using RenmeNo.Interfaces;
using RenmeNo.Modules;

namespace RenmeNo.Repositories
{
    [DataBaseErrorHandle]
    [LogSqlConnection]
    public class SqlRepository : BaseLib, ISqlConnection, ISql
    {
        public ICryptography iCryptography { get; private set; }

        public SqlConnection conn { get; private set; }


        /// <summary>
        /// Leaves iCryptography null, so SuperUserPwdEncrypt needs the three-argument constructor.
        /// </summary>
        public SqlRepository(Action<LogLevelEx, string> Log, 
            string DbConnectionString):this(Log, DbConnectionString, null)
        {
        }

        public SqlRepository(Action<LogLevelEx, string> Log, 
            string DbConnectionString, 
            ICryptography cryptography) : base(Log)
        {
            conn = new SqlConnection(DbConnectionString);
            iCryptography = cryptography;
        }

        [Secure("TRENDEncryptKey")]
        AdapterBase ISql.SuperUserPwdEncrypt(string SuperUserPwdMD5, string TRENDEncryptKey
            )
        {
            string key = string.Empty;
            string IV = string.Empty;

            conn.OpenWithImpersonated();

            using (SqlCommand getGuid = new SqlCommand("SELECT GUID FROM tb_TreeNode WITH(NOLOCK) WHERE ParentGUID IS NULL", conn))
            {
                using (SqlDataReader sdr = getGuid.ExecuteReader(System.Data.CommandBehavior.SingleRow))
                {
                    if (sdr.HasRows)
                    {
                        sdr.Read();
                        string guid = sdr.GetString(0);
                        // TRENDEncryptKey plus the GUID's 32 hex digits must reach 48 characters,
                        // or Substring throws. With a 16-character key, the key is those 16
                        // characters plus the first 16 GUID digits, and the IV is the last 16 GUID
                        // digits.
                        key = (TRENDEncryptKey + guid.ToString().Replace("-", "")).Substring(0, 32);
                        IV = (TRENDEncryptKey + guid.ToString().Replace("-", "")).Substring(32, 16);
                    }
                }
            }

            string secretUserPwd = iCryptography.SuperUserPwdEncryptBy(key, IV, SuperUserPwdMD5);

            using (SqlCommand cmdUpdateSuperUserPwd
                        = new SqlCommand(
                            "UPDATE tb_UserInfo SET Password = @Password FROM tb_UserInfo as UI INNER JOIN tb_Account as acc ON UI.UserGuid = acc.Guid AND acc.type = 1 AND acc.Category = 1", conn))
            {
                // A parameter keeps the encrypted text out of the SQL string.
                cmdUpdateSuperUserPwd.Parameters.Add("@Password", System.Data.SqlDbType.NVarChar, 256).Value = secretUserPwd;

                cmdUpdateSuperUserPwd.ExecuteNonQuery();
            }

            conn.Close();

            return new AdapterBase(ResultState.Success);
        }
        Adapter ISql.DropDataBase(string dataBaseName)
        {
            var result = new Adapter();

            // Closing brackets are doubled, so a]b becomes [a]]b].
            string quotedName = "[" + (dataBaseName ?? string.Empty).Replace("]", "]]") + "]";

            string strSqlDropDB =
                @"ALTER DATABASE " + quotedName + @" SET SINGLE_USER WITH ROLLBACK IMMEDIATE 
                            DROP DATABASE" + quotedName;

            try
            {

                conn.OpenWithImpersonated();

                using (SqlCommand delete = new SqlCommand(strSqlDropDB, conn))
                {
                    // Switching to master keeps this connection off the database being dropped.
                    // SINGLE_USER WITH ROLLBACK IMMEDIATE disconnects other sessions first.
                    conn.ChangeDatabase("master");

                    result.Outstring = delete.ExecuteNonQuery().ToString();
                    result.State = ResultState.Success;
                }

                conn.Close();
            }
            catch (System.Exception ex)
            {
                // Closed here too, because the Close in the try block is skipped after an
                // exception. State is not set to Success, and the error details go into Outstring
                // as JSON.
                conn.Close();

                result.Outstring = new DropDataBaseModel()
                {
                    ErrorCode = ex.HResult,
                    ErrorMsg = ex.Message,
                    StackError = ex.ToString()
                }.JsonConvertTo();
            }

            return result;
        }
    }
}
