/*
 * Reads connection strings from web configuration, either from the running application's cached
 * settings or from a configuration opened at a given virtual path. It can also encrypt or decrypt
 * the connectionStrings section and write the result back to disk. The static helpers open the
 * configuration again on every call. Each instance binds a settings collection when it is
 * constructed and keeps a key that the parameterless getters look up in that collection.
 */
using System.Configuration;
using System.Data.SqlClient;
using System.Web;
using System.Web.Configuration;

using AlmeZo.CALLEDOR.Utilities.Configuration;

namespace AlmeZo.CALLEDOR.Utilities.Web
{
  public class WebConnectionStrings : IConnectionString
  {
    /// <summary>
    /// Shared by every instance, so changing Provider affects all later
    /// EncryptConnectionStringsSection calls.
    /// </summary>
    private static string s_provider = "RsaProtectedConfigurationProvider";
    public static string Provider
    {
      get { return WebConnectionStrings.s_provider; }
      set { WebConnectionStrings.s_provider = value; }
    }
    
    /// <summary>
    /// Gives the section's XML as a string, or an empty string when the configuration at path has
    /// no connectionStrings section.
    /// </summary>
    public static string GetRawConnectionStringsSection(string path)
    {
      string rawXml = string.Empty;

      System.Configuration.Configuration config = WebConfigurationManager.OpenWebConfiguration(path);
      ConfigurationSection connStringSec = config.GetSection("connectionStrings");

      if (connStringSec != null)
      {
        rawXml = connStringSec.SectionInformation.GetRawXml();
      }
      return rawXml;
    }
    
    /// <summary>
    /// Works like GetRawConnectionStringsSection but takes any section name, for example
    /// "appSettings".
    /// </summary>
    public static string GetRawSectionXml(string path, string name)
    {
      string rawXml = string.Empty;

      System.Configuration.Configuration config = WebConfigurationManager.OpenWebConfiguration(path);
      ConfigurationSection connStringSec = config.GetSection(name);

      if (connStringSec != null)
      {
        rawXml = connStringSec.SectionInformation.GetRawXml();
      }
      return rawXml;
    }
    
    /// <summary>
    /// An unknown key makes the collection indexer return null, so reading ConnectionString throws
    /// instead of falling through to the empty-string return.
    /// </summary>
    public static string GetConnectionString(string path, string connStrKey)
    {
      ConnectionStringsSection connStringSec = WebConfigurationManager.OpenWebConfiguration(path).ConnectionStrings;
      if (connStringSec != null)
      {
        return connStringSec.ConnectionStrings[connStrKey].ConnectionString;
      }
      return string.Empty;
    }

    private string m_connStrKey = string.Empty;
    private string m_configPath = string.Empty;
    
    private System.Configuration.Configuration m_webConfig;    
    private ConnectionStringSettingsCollection m_ConnctionCollection;
    
    /// <summary>
    /// Uses the current application's configuration and leaves the key empty, so set ConnStrKey
    /// before calling the parameterless getters.
    /// </summary>
    public WebConnectionStrings()
    {
      m_ConnctionCollection = WebConfigurationManager.ConnectionStrings;
    }
    
    public WebConnectionStrings(string connStrKey)
    {
      m_connStrKey = connStrKey;
      m_ConnctionCollection = WebConfigurationManager.ConnectionStrings;
    }

    /// <summary>
    /// Opens the configuration at path once and keeps its collection, so entries reflect that file
    /// at construction time.
    /// </summary>
    public WebConnectionStrings(string path, string connStrKey)
    {
      m_configPath = path;
      m_connStrKey = connStrKey;
      m_webConfig = WebConfigurationManager.OpenWebConfiguration(path);
      m_ConnctionCollection = m_webConfig.ConnectionStrings.ConnectionStrings;
    }

    public string GetConnectionString()
    {
      return m_ConnctionCollection[m_connStrKey].ConnectionString;
    }
    
    public string GetConnectionString(string connStrKey)
    {
      return m_ConnctionCollection[connStrKey].ConnectionString;
    }

    /// <summary>
    /// Looks the key up twice, once for the provider name and once for the connection string; both
    /// lookups read the same entry.
    /// </summary>
    public string GetConnectionString(string connStrKey, out string providerName)
    {
      providerName = m_ConnctionCollection[connStrKey].ProviderName;
      return m_ConnctionCollection[connStrKey].ConnectionString;
    }
    
    public string GetConnectionString(out string providerName)
    {
      providerName = m_ConnctionCollection[m_connStrKey].ProviderName;
      return m_ConnctionCollection[m_connStrKey].ConnectionString;
    }

    /// <summary>
    /// Parses the stored string and sets Enlist=false, so connections opened with it don't
    /// automatically join an ambient transaction. The builder rebuilds the string, so keyword
    /// spelling and order may differ from the configured text.
    /// </summary>
    public string GetConnectionStringSetEnlistFalse()
    {
      SqlConnectionStringBuilder connStringBuilder = new SqlConnectionStringBuilder(m_ConnctionCollection[m_connStrKey].ConnectionString);
      connStringBuilder.Enlist = false;
      return connStringBuilder.ConnectionString;
    }

    public void EncryptConnectionStringsSection(string path)
    {
      System.Configuration.Configuration config = WebConfigurationManager.OpenWebConfiguration(path);
      ConfigurationSection connStringSec = config.GetSection("connectionStrings");

      // Skips sections that are already protected, so calling this twice doesn't encrypt twice.
      if (connStringSec != null && !connStringSec.SectionInformation.IsProtected)
      {
        connStringSec.SectionInformation.ProtectSection(s_provider);
        // ForceSave makes the section be written even though only its protection changed, and Save
        // with Modified then writes it to the file.
        connStringSec.SectionInformation.ForceSave = true;
        config.Save(ConfigurationSaveMode.Modified);
      }
    }

    public void DecryptConnectionStringsSection(string path)
    {
      System.Configuration.Configuration config = WebConfigurationManager.OpenWebConfiguration(path);
      ConfigurationSection connStringSec = config.GetSection("connectionStrings");
      // Acts only on protected sections. UnprotectSection followed by a forced save writes the
      // connection strings back as plain text.
      if (connStringSec != null && connStringSec.SectionInformation.IsProtected)
      {
        connStringSec.SectionInformation.UnprotectSection();
        connStringSec.SectionInformation.ForceSave = true;
        config.Save(ConfigurationSaveMode.Modified);
      }
    }
    
    public string GetSetting(string path, string name)
    {
      System.Configuration.Configuration config = WebConfigurationManager.OpenWebConfiguration(path);
      ConfigurationSection sectionGroupSec = config.GetSection(name);
      if (sectionGroupSec != null)
      {
        if (sectionGroupSec.SectionInformation.IsProtected)
        {
          sectionGroupSec.SectionInformation.UnprotectSection();  
        }      
      }
      return "";
    }
    
    public string ConnStrKey
    {
      get { return m_connStrKey; }
      set { m_connStrKey = value; }
    }
  }
  
}
