/*
 * Replaces or adds one named connection string in a site's web configuration from the command
 * line. Four required arguments and an optional provider are read, the configuration is opened
 * through WebConfigurationManager for the given path and site, any entry with the same name is
 * removed, the new one is added, and the file is saved. Exit code 0 means success, -1 too few
 * arguments, -3 a printed exception message.
 */
using System;
using System.Configuration;
using System.Web.Configuration;

namespace AddConnectionStringUtilExe
{
    class Program
    {
        //AddConnectionStringUtilExe.exe "<path to web.config file>" "Site Name" "Connection String Name" "connection string (separate multiple params with spaces)" [Provider]
        static int Main(string[] args)
        {
            string configPath = "";
            string siteName = "";
            string connectionStringName = "";
            string connectionStringValue = "";
            string providerName = "";

            if (args.Length < 4)
            {
                Console.WriteLine("Usage: AddConnectionStringUtilExe.exe <configFilePath> <Site Name> <Connection String Name> <Connection String> [<Provider>]");
                return -1;
            }
            configPath = args[0];
            siteName = args[1];
            connectionStringName = args[2];
            connectionStringValue = args[3];
            // A fifth argument is optional; any arguments after it are ignored.
            if (args.Length >= 5)
            {
                providerName = args[4];
            }

            try
            {
                System.Configuration.Configuration oConfiguration = WebConfigurationManager.OpenWebConfiguration(configPath, siteName);

                ConnectionStringsSection connStringsSection = (ConnectionStringsSection)oConfiguration.GetSection("connectionStrings");
                if (connStringsSection != null)
                {
                    // Removing by name first means an existing entry is replaced rather than added
                    // a second time.
                    connStringsSection.ConnectionStrings.Remove(connectionStringName);
                }

                // An empty fifth argument is handled like an omitted one, so the entry is written
                // without a provider name.
                if (providerName.Equals(""))
                {
                    connStringsSection.ConnectionStrings.Add(new ConnectionStringSettings(connectionStringName, connectionStringValue));
                }
                else
                {
                    connStringsSection.ConnectionStrings.Add(new ConnectionStringSettings(connectionStringName, connectionStringValue, providerName));
                }

                oConfiguration.Save();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return -3;
            }

            return (0);
        }
    }
}
