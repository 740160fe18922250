using RenmeNo.Modules;

namespace RenmeNo.Interfaces
{
    public interface ITMICfgApi
    {
        /// <summary>
        /// This stores a configuration value by name. BRAVIBEX_getCfgData reads it back.
        /// </summary>
        AdapterBase BRAVIBEX_setCfgData(string name, string value);
        Adapter BRAVIBEX_getCfgData(string name);
        AdapterBase BRAVIBEX_CfgUnregister(string ProductID);
    }
}
