/*
 * Runs as a command-line setup tool. Main splits the arguments into positional values and
 * --name=value options, opens a logger whose file comes from the debug option, and dispatches on
 * the first positional value. Most commands pass web.config paths, handler names and header values
 * to helper classes that edit IIS settings, and a numeric version argument picks the IIS 6 or IIS
 * 7+ call. EncryptPasswordWithAES instead opens a SQL Server connection, impersonating a Windows
 * account when integrated security is used. It reads a stored password with GetSuperUserMD5Pwd,
 * encrypts it with an AES key read over the same connection and writes it back with
 * SetSuperUserMD5Pwd. Any exception inside the dispatch is printed and logged, and the process
 * exits with -500; success exits with 0.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;

namespace RestfulServiceSetupUtility.NET
{
    class Program
    {
        //Return error code when return value is less then zero
        private const int nReturnErrorMinus500 = -500;
        /// <summary>
        /// Lists usage for the main commands. It is shown for unknown commands, and when AddScript
        /// or SetISS7PlusHTTPErrorsPerLocation get fewer than six positional arguments; in those
        /// cases Main still returns 0.
        /// </summary>
        private static void printHelp()
        {
            Console.WriteLine("Update web.config for restful service setting: [Web.Config FileName] [Handler Name] [Handler Path] [Handler Type] [IISVersion]");
            Console.WriteLine("If IIS 7, Ex: RestfulServiceSetupUtility.NET.exe AddScript \"C:\\Program Files (x86)\\AlmeZo\\Control Manager\\WebUI\\WebApp\\web.config\" CALLEDOR-RestfulService RestfulService/SampleUpload AlmeZo.CALLEDOR.Utilities.WebUtilities.RestHandler 7");
            Console.WriteLine("If IIS 6, Ex: RestfulServiceSetupUtility.NET.exe ConfigIIS6");
            Console.WriteLine("");
            Console.WriteLine("Update web.config httpErrors for specified location: [Web.Config FileName] [Location Path] [HttpErrorsAttributeName] [HttpErrorsAttributeValue] [IISVersion]");
            Console.WriteLine("If IIS 7, Ex: RestfulServiceSetupUtility.NET.exe SetISS7PlusHTTPErrorsPerLocation \"C:\\Program Files (x86)\\AlmeZo\\Control Manager\\WebUI\\WebApp\\web.config\" XWS existingReponse PassThrough 7");
            Console.WriteLine("If IIS 6, Ex: Cannot be used, and will return with error");
            Console.WriteLine("Update web.config for adding common header response setting: [Web.Config FileName] [Header Name] [Header Value]");
            Console.WriteLine("Ex: RestfulServiceSetupUtility.NET.exe AddCommonHeader \"C:\\Program Files (x86)\\AlmeZo\\Control Manager\\WebUI\\WebApp\\web.config\" \"X-Frame-Options\" \"SAMEORIGIN\"");
            Console.WriteLine("Update web.config for adding remove handlers to webServer setting: [Web.Config FileName] [Header Name] [Header Value]");
            Console.WriteLine("Ex: RestfulServiceSetupUtility.NET.exe AddRemoveScript \"C:\\Program Files (x86)\\AlmeZo\\Control Manager\\WebUI\\WebApp\\web.config\" \"X-Frame-Options\"");
            Console.WriteLine("Encrypt root's password with AES ");
            Console.WriteLine("Ex: RestfulServiceSetupUtility.NET.exe EncryptPasswordWithAES");
            Console.WriteLine("Print debuglog to specify file in above command : --debug=[file path]");
            Console.WriteLine("Ex: RestfulServiceSetupUtility.NET.exe --debug=\"C:\\CALLEDOR_Installation.log\"");
        }
        /// <summary>
        /// Get super user password
        /// </summary>
        public static string GetSuperUserMD5Pwd(SqlConnection conn)
        {
            string ssswd = null;
            // Joins the user view to accounts and keeps only accounts with Type 1 and Category 1.
            // The filter sits in the ON clause of an inner join, so it limits rows just as a WHERE
            // clause would.
            SqlCommand getSuperUserCommand = new SqlCommand(
                                                           "SELECT Password "
                                                           + "FROM v_UserInfo as UI INNER JOIN tb_Account as acc "
                                                           + "ON UI.UserGuid = acc.Guid "
                                                           + "AND acc.Type = 1 "
                                                           + "AND acc.Category = 1", conn);
            // SingleRow asks for at most one row, so if several accounts match, only the first one
            // returned is read. With no match the method returns null.
            using (SqlDataReader findQuery = getSuperUserCommand.ExecuteReader(CommandBehavior.SingleRow))
            {
                if (findQuery.HasRows)
                {
                    findQuery.Read();
                    // Column 0 is Password; a database NULL there makes GetString throw rather
                    // than return null.
                    ssswd = findQuery.GetString(0);
                }
            }
            return ssswd;
        }
        /// <summary>
        /// Set super user password in tb_UserInfo
        /// </summary>
        public static void SetSuperUserMD5Pwd(SqlConnection conn, string AESPwd)
        {
            // The read goes through v_UserInfo, but this writes tb_UserInfo. The join updates
            // every user row linked to any matching account, not just one.
            SqlCommand setSuperUserCommand = new SqlCommand("UPDATE tb_UserInfo "
                                                + "SET Password = @Password "
                                                + "FROM tb_UserInfo as UI INNER JOIN tb_Account as acc "
                                                + "ON UI.UserGuid = acc.Guid "
                                                + "AND acc.type = 1 "
                                                + "AND acc.Category = 1", conn);
            // The value is sent as a typed NVarChar(256) parameter rather than being joined into
            // the SQL text.
            setSuperUserCommand.Parameters.Add("@Password", SqlDbType.NVarChar, 256).Value = AESPwd;
            setSuperUserCommand.ExecuteNonQuery();
        }

        private static int Main(string[] args)
        {
            Dictionary<string, string> optionDict;

            string disableLogOptionName = "debug";
            string logFileName = "";

            // Positional arguments go to _args and all --name=value pairs go to optionDict. A
            // repeated option name makes Dictionary.Add throw here, outside the try block, so that
            // error is not turned into -500.
            String[] _args = parserCmdArgs(args, out optionDict);
            // When no --debug option was given, TryGetValue leaves logFileName null.
            optionDict.TryGetValue(disableLogOptionName, out logFileName);

            Logger logger = Logger.GetInstance(logFileName);

            try
            {
                // With no positional arguments, _args[0] throws IndexOutOfRangeException, which
                // the general catch below turns into exit code -500.
                logger.Debug(">>>>>>>>>>>>>>>> RestfulServiceSetupUtility.NET :: args[0] :" + _args[0]);
                string strOption = _args[0];
                switch (strOption)
                {
                    case "AddScript":
                        if (_args.Length < 6)
                        {
                            printHelp();
                            break;
                        }
                        // The version is parsed as a float, so "7.5" selects the IIS 7 branch and
                        // "6" the IIS 6 one. Text that is not a number throws FormatException and
                        // ends in -500.
                        if (Convert.ToSingle(_args[5]) < 7)
                        {
                            string path = string.Format("{0}/*", _args[3]);
                            logger.Debug(string.Format("IIS6 set http handler, File Name:{0}, Path:{1}, Type:{2}", _args[1], path, _args[4]));
                            IISRestfulServiceHelper.SetHttpHandler(_args[1], path, _args[4]);
                        }
                        else
                        {
                            logger.Debug(string.Format("IIS7 set handler, File Name:{0}, Name:{1}, Path:{2}, Type:{3}", _args[1], _args[2], _args[3], _args[4]));
                            IISRestfulServiceHelper.SetHandler(_args[1], _args[2], _args[3], _args[4]);
                        }

                        break;
                    case "SetISS7PlusHTTPErrorsPerLocation":
                        if (_args.Length < 6)
                        {
                            printHelp();
                            break;
                        }
                        // The version is read from the last positional argument, which is _args[5]
                        // when exactly six are given; extra arguments would move it.
                        if (Convert.ToSingle(_args[_args.Length - 1]) < 7)
                        {
                            throw new Exception("Unsupported IIS version.");
                        }
                        IISRestfulServiceHelper.SetISS7PlusHTTPErrorsPerLocation(_args[1], _args[2], _args[3], _args[4]);
                        break;
                    case "ConfigIIS6":
                        IISRestfulServiceHelper.SetWildcardApplicationMaps();
                        break;
                    case "AddCommonHeader":
                        // There is no length check here, so fewer than four positional arguments
                        // throw IndexOutOfRangeException and return -500.
                        logger.Debug(string.Format("Add Common Header, File Name:{0}, Header Name:{1}, Header Value:{2}", _args[1], _args[2], _args[3]));
                        CommonHeaderHelper.AddCommonHeader(_args[1], _args[2], _args[3]);
                        break;
                    case "RemoveCommonHeader":
                        // Needs at least three positional arguments; fewer throw and return -500.
                        logger.Debug(string.Format("Remove Common Header, File Name:{0}, Header Name:{1}", _args[1], _args[2]));
                        CommonHeaderHelper.RemoveCommonHeader(_args[1], _args[2]);
                        break;
                    case "EncryptPasswordWithAES":
                        {
                            ImpersonateUser.SafeTokenHandle handle = null;
                            IConnectionString connStr = new SystemConnectionStrings("/WebApp/Login.aspx", "db_CMConnectionString");
                            connStr.GetConnectionString();
                            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connStr.GetConnectionString());

                            string username = string.Empty;
                            string domain = string.Empty;
                            string password = string.Empty;
                            // Credentials are needed only with integrated security. They come from
                            // the --UserName= and --Password= options and stay empty strings when
                            // those are absent.
                            if (builder.IntegratedSecurity)
                            {
                                if (optionDict.ContainsKey("UserName"))
                                {
                                    username = optionDict["UserName"];
                                }
                                if (optionDict.ContainsKey("Password"))
                                {
                                    password = optionDict["Password"];
                                }

                                //Integrated security, need to log on with user account to DB
                                string[] splitResults = username.Split('\\');
                                // With no backslash, the whole value is the user name and the
                                // domain stays empty. For example, CORP\admin splits into domain
                                // CORP and user admin.
                                username = splitResults[0];
                                domain = string.Empty;
                                //If result length is more then 1,
                                // the format must be Domain\username
                                if (splitResults.Length > 1)
                                {
                                    domain = splitResults[0];
                                    username = splitResults[1];
                                }
                                // A non-zero result is only logged and the command carries on;
                                // impersonation below is skipped only when handle is null.
                                int nRet = ImpersonateUser.CreateWinAuthToken(username, domain, password, out handle);
                                if (nRet == 0)
                                {
                                    logger.Debug(
                                                String.Format(
                                                    "Create impersonate token succeed! domain:{0}, user:{1}\n",
                                                    domain, username));
                                }
                                else
                                {
                                    logger.Debug(
                                                String.Format(
                                                    "Create impersonate token failed!, LastError={0}\n",
                                                    nRet));
                                }
                            }

                            using (SqlConnection conn = new SqlConnection(builder.ConnectionString))
                            {
                                // A using over a null expression is allowed and disposes nothing,
                                // so without a handle the connection opens as the current process
                                // identity. Impersonation covers only Open; the queries below run
                                // on the connection it established, after the identity has been
                                // reverted.
                                using (builder.IntegratedSecurity && handle != null ? WindowsIdentity.Impersonate(handle.DangerousGetHandle()) : null)
                                {
                                    conn.Open();
                                }

                                // The AES key and IV are read over the same open connection before
                                // the stored password is encrypted and written back. The read and
                                // the write are separate commands with no transaction around them.
                                AESData keypair = CALLEDORHashAlgorithm.GetAESKey(conn);
                                string newSuperPwdAES256 = CALLEDORHashAlgorithm.EncryptAES256(GetSuperUserMD5Pwd(conn), keypair.AESKey, keypair.AESIv);
                                SetSuperUserMD5Pwd(conn, newSuperPwdAES256);

                                // Leaving the using block here disposes the connection before the
                                // switch ends.
                                break;
                            }
                        }
                    case "AddRemoveScript":
                        // Needs at least three positional arguments; fewer throw and return -500.
                        logger.Debug(string.Format("Remove Handler, File Name:{0}, Handler Name:{1}", _args[1], _args[2]));
                        IISRestfulServiceHelper.SetRemoveHandler(_args[1], _args[2]);

                        break;
                    case "RevertToParentHandler":
                        // Takes no further arguments.
                        IISRestfulServiceHelper.RevertToParentHandlerMapping();

                        break;
                    default:
                        printHelp();
                        break;
                }

            }
            catch (DuplicateSettingException DPSettingEx)
            {
                // This handler sits before the general Exception handler so it is matched first;
                // both paths print, log and return -500.
                Console.WriteLine(DPSettingEx.ToString());
                logger.Debug(DPSettingEx.ToString());
                return nReturnErrorMinus500;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                logger.Debug(ex.ToString());
                return nReturnErrorMinus500;
            }
            logger.Debug("<<<<<<<<<<<<<<<<< RestfulServiceSetupUtility.NET end");
            // The logger is disposed only on this success path.
            logger.Dispose();
            return 0;
        }

        private static String[] parserCmdArgs(String[] args, out Dictionary<String, String> options)
        {
            List<string> commandArguments = new List<string>();
            options = new Dictionary<string, string>();
            Dictionary<String, String> opts = options;

            foreach (String arg in args)
            {
                // Any argument containing -- anywhere is treated as an option candidate, not only
                // those that start with it. The name is always cut from the third character up to
                // the first '='.
                if (arg.Contains("--"))
                {
                    //Is option format
                    String optionName = string.Empty;
                    String optionValue = string.Empty;
                    if (arg.Contains("="))
                    {
                        //Get option name
                        optionName = arg.Substring(2, arg.IndexOf('=') - 2);
                        //Get option value
                        optionValue = arg.Substring(arg.IndexOf('=') + 1);
                        // Only the first '=' splits, so --k=a=b stores k with the value a=b. Names
                        // are compared case-sensitively, so --Debug does not set the debug log.
                        opts.Add(optionName, optionValue);
                    }
                    else
                    {
                        // A --flag without '=' is kept as a positional argument, so it can shift
                        // the indexes Main reads.
                        commandArguments.Add(arg);
                    }

                }
                else
                {
                    commandArguments.Add(arg);
                }
            }
            // For AddScript --debug=C:\a.log web.config, the result is [AddScript, web.config] and
            // options holds debug=C:\a.log.
            return commandArguments.ToArray();
        }
    }
}
