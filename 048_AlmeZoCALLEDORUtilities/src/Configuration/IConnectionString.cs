namespace AlmeZo.CALLEDOR.Utilities.Configuration
{
    /// <summary>
    /// Supplies the product database's connection string; SystemConnectionStrings (processes) and
    /// WebConnectionStrings (web.config) implement it. Only the members its callers use.
    /// </summary>
    public interface IConnectionString
    {
        string ConnStrKey { get; set; }
        string GetConnectionString();
        string GetConnectionString(string connStrKey);
        string GetConnectionString(string connStrKey, out string providerName);
        string GetConnectionString(out string providerName);
    }
}
