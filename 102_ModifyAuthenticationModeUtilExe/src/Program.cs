/*
 * Sets the impersonation flag of the system.web/identity section in a web configuration, chosen by
 * path and site name, optionally stores a user name and password there, and saves the result. Main
 * accepts three or five arguments and checks the mode. WA turns impersonation on and SQL turns it
 * off. The exit code is -1 for bad arguments, -3 for any exception while opening, editing or
 * saving, and 0 on success.
 */
using System;
using System.Configuration;
using System.Web.Configuration;


namespace ModifyAuthenticationModeUtilExe
{
    class Program
    {
        static int Main(string[] args)
        {
            string configFilePath = "";
            string siteName = "";
            string authModeString = "";
            string userName = "";
            string password = "";

            // Only counts of three or five are accepted, so four arguments, such as a user name
            // without a password, fall through to the usage message.
            if (args.Length == 3)
            {
                configFilePath = args[0];
                siteName = args[1];
                authModeString = args[2];
            }
            else if (args.Length == 5)
            {
                configFilePath = args[0];
                siteName = args[1];
                authModeString = args[2];
                userName = args[3];
                password = args[4];
            }
            else
            {
                Console.WriteLine("Usage: ModifyAuthenticationModeUtilExe.exe <configFilePath> <Site Name> SQL|WA [<userName> <password>]");
                return -1;
            }

            // The comparison is ordinal and case-sensitive, so "sql" or "wa" is rejected.
            if (!authModeString.Equals("SQL") && !authModeString.Equals("WA"))
            {
                Console.WriteLine("Usage: ModifyAuthenticationModeUtilExe.exe <configFilePath> <Site Name> SQL|WA [<userName> <password>]");
                return -1;
            }
            try
            {
                Configuration localConfig = WebConfigurationManager.OpenWebConfiguration(configFilePath, siteName);
                if (localConfig != null)
                {
                    IdentitySection idSect = (IdentitySection)localConfig.GetSection("system.web/identity");
                    if (idSect != null)
                    {
                        if (authModeString.Equals("WA"))
                        {
                            idSect.Impersonate = true;
                        }
                        else
                        {
                            idSect.Impersonate = false;
                        }
                        // Credentials are written only in the five-argument form; with three
                        // arguments, any existing UserName and Password in the section stay as
                        // they were.
                        if (args.Length == 5)
                        {
                            idSect.UserName = userName;
                            idSect.Password = password;
                        }
                        localConfig.Save();

                    }
                    else
                    {
                        throw new Exception(String.Format("Cannot find system.web/identity section in {0}", configFilePath));
                    }
                }
                else
                {
                    throw new Exception(String.Format("Unable to load config file '{0}'", configFilePath));
                }
            }
            catch (Exception e)
            {
                // The missing-section and unloadable-config cases above also land here, so every
                // failure prints only its message.
                Console.WriteLine(e.Message);
                return -3;
            }

            return 0;
        }
    }
}
