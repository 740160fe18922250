namespace Core.Utility.CommandUtil.Util.Interface
{
    /// <summary>
    /// Declares loading of defaults and a lookup by category and key that takes a fallback.
    /// </summary>
    public interface IConfigUtil
    {
        void LoadDefaultConfigs();

        string GetDefaultConfig(string category, string key, string defaultValue);
    }
}
