/*
 * Supplies a SQL Server connection string and provider name through IConnectionString, and can
 * encrypt or decrypt the connectionStrings section of a web configuration file. The parameterless
 * GetConnectionString is the main path: it logs the stored path and key, then takes the string
 * from DataSourceClass via GetConnectionStringInfo, which logs only the part before any password.
 * The out-parameter overloads pair that same string with a fixed provider name. Only the keyed
 * overload reads the web configuration at the stored path; encrypt and decrypt open whatever path
 * they are given.
 */
using System;
using System.Configuration;


using DbConnPoolClrWrapper;
using System.Diagnostics;
using log4net;
using log4net.Config;


using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR;

namespace AlmeZo.CALLEDOR.Utilities.Configuration
{		
    public class SystemConnectionStrings : IConnectionString
    {
        /// <summary>
        /// Static and shared by every instance, so all messages go to the logger named LogProcessor
        /// whatever the path or key.
        /// </summary>
        protected static readonly ILog logger = log4net.LogManager.GetLogger("LogProcessor");

        /// <summary>
        /// Read only in log messages and through ConnStrKey; the keyed lookup uses its own argument
        /// instead.
        /// </summary>
        private string m_connStrKey = string.Empty;

        private string m_configPath = string.Empty;


        /// <summary>
        /// Provider name passed to ProtectSection when encrypting; decrypting needs no name because
        /// a protected section records which provider sealed it.
        /// </summary>
        private static string s_provider = "RsaProtectedConfigurationProvider";

        

        public SystemConnectionStrings(string configPath, string connStrkey)
        {
            
            m_configPath = configPath;
            m_connStrKey = connStrkey;
            logger.Debug(string.Format("SystemConnectionStrings : SystemConnectionStrings() !"));

        }        
		
		        
        /// <summary>
        /// Returns the DataSourceClass string, and the path and key appear only in log lines. A
        /// ConfigurationErrorsException yields an empty string rather than a throw, but any other
        /// exception propagates to the caller.
        /// </summary>
        public string GetConnectionString()
        {
            string webSiteText = "CALLEDOR";
            logger.Debug(string.Format("m_configPath : [{0}],  m_connStrKey : [{1}]", m_configPath, m_connStrKey));
                             
            try
            {    
                logger.Info(string.Format("Get ConnectionString : web site : [{0}], m_configPath : [{1}],  m_connStrKey : [{2}]", webSiteText, m_configPath, m_connStrKey)); 

                // Get the provider information and return it.
                return GetConnectionStringInfo();

            }
            catch (ConfigurationErrorsException err)
            {
                logger.Debug(string.Format("Can not load the available configuration file !"));
                logger.Debug(string.Format("ConnectionString : Error : [{0}], m_configPath : [{1}],  m_connStrKey : [{2}]", err.Message.ToString(), m_configPath, m_connStrKey));
                return "";

            }            

        }


        /// <summary>
        /// Reads the named entry straight from the web configuration at m_configPath, bypassing
        /// DataSourceClass, and catches no configuration errors.
        /// </summary>
        public string GetConnectionString(string connStrKey)
        {
            logger.Debug(string.Format("GetConnectionString(string connStrKey) !"));
            return System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration(m_configPath).ConnectionStrings.ConnectionStrings[connStrKey].ConnectionString;
        }

        /// <summary>
        /// connStrKey is not passed on; the result comes from the parameterless overload, paired
        /// with the fixed SQL Server provider name.
        /// </summary>
        public string GetConnectionString(string connStrKey, out string providerName)
        {
            logger.Debug(string.Format("GetConnectionString(string connStrKey, out string providerName) !"));

            // Set provider information.
            providerName = GetConnectionStringProviderName();

            // Return the connection string.
            return GetConnectionString();
        }

        public string GetConnectionString(out string providerName)
        {
            logger.Debug(string.Format("GetConnectionString(out string providerName) !"));
            // Passes m_configPath into the key position of the two-argument overload, which then
            // follows the same DataSourceClass path.
            return GetConnectionString(m_configPath, out providerName);
        }

        public void EncryptConnectionStringsSection(string path)
        {
            logger.Debug(string.Format("EncryptConnectionStringsSection(string path) !"));

            // Get the application configuration file.
            System.Configuration.Configuration config = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration(path);

            // Get the connectionStrings section.
            ConfigurationSection csSection = config.GetSection("connectionStrings");

            // Skips a missing section or one already protected, so a second call neither encrypts
            // again nor saves the file.
            if ((csSection != null) && (!(csSection.SectionInformation.IsProtected)))
            {
                // Encrypt the section.
                csSection.SectionInformation.ProtectSection(s_provider);
                // ForceSave makes Save(Modified) write the section even though only its
                // protection, not its settings, changed.
                csSection.SectionInformation.ForceSave = true;
                config.Save(ConfigurationSaveMode.Modified);
            }
        }

        public void DecryptConnectionStringsSection(string path)
        {
            logger.Debug(string.Format("DecryptConnectionStringsSection(string path) !"));


            // Get the application configuration file.
            System.Configuration.Configuration config = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration(path);

            // Get the connectionStrings section.
            ConfigurationSection csSection = config.GetSection("connectionStrings");

            // Mirror of the encrypt check: only a present, protected section is decrypted and
            // rewritten in plain text.
            if ((csSection != null) && (csSection.SectionInformation.IsProtected))
            {
                // Unprotect the section.
                csSection.SectionInformation.UnprotectSection();
                csSection.SectionInformation.ForceSave = true;
                config.Save(ConfigurationSaveMode.Modified);
            }
        }

        public string GetSetting(string path, string name)
        {
            logger.Debug(string.Format("GetSetting(string path, string name) !"));
            

            // Get the application configuration file.
            System.Configuration.Configuration config = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration(path);

            ConfigurationSection csSection = config.GetSection(name);

            if ((csSection != null) && (csSection.SectionInformation.IsProtected))
            {
                // Unprotect the section.
                csSection.SectionInformation.UnprotectSection();
 
            }

            return "";
        }

        public string ConnStrKey
        {
            get { return m_connStrKey; }
            set { m_connStrKey = value; }
        }

        public string GetConnectionStringInfo()
        {
            logger.Debug(string.Format("SystemConnectionStringsEx : GetConnectionStringInfo()"));

            DataSourceClass DataSoruce = new DataSourceClass();
            logger.Debug(string.Format("new DbConnPoolClrWrapper.DataSourceClass() finished!"));

            string res = DataSoruce.GetSQLConnectionString();

            // erase the password info
            int pos =  res.IndexOf("Password", StringComparison.OrdinalIgnoreCase);
            // Looks for Password first and falls back to Pwd only when Password is absent, both
            // case-insensitively.
            if (pos < 0)
            {
                pos = res.IndexOf("Pwd", StringComparison.OrdinalIgnoreCase);
            }
            if (pos >= 0)
            {
                // Logs only the text before the keyword: for Server=db;User ID=app;Password=x the
                // log shows Server=db;User ID=app; and drops everything after it, including any
                // later keys.
                logger.Info(string.Format("SystemConnectionStringsEx : GetConnectionStringInfo : {0} !", res.Substring(0, pos)));
            }
            else
            {
                logger.Info(string.Format("SystemConnectionStringsEx : GetConnectionStringInfo : {0} !", res));
            }
            

            // Callers receive the unmasked string with its password; the masking applies to the
            // log only.
            return res;


        }		


        public string GetConnectionStringProviderName()
        {
        
            // Fixed value; no configuration file is read for it.
            string providerName = "System.Data.SqlClient";
            logger.Info(string.Format("GetConnectionStringProviderName : {0} !", providerName));

            return providerName;
        }		

    }

}
