/*
 * Contract over a base RegistryKey for checking ODBC names and for writing or deleting product and
 * ODBC registry entries.
 */
using Microsoft.Win32;
using RenmeNo.Modules;

namespace RenmeNo.Interfaces
{
    public interface IRegistryKey
    {
        RegistryKey BaseKey { get; }
        bool VaildODBC(string name);
        AdapterBase DeleteProductInfo(string keyTreeRoot);
        AdapterBase DeleteOdbcConf(string odbcRoot, params string[] keys);
        AdapterBase RegProductInfo(string szRoot, string key, string value, RegistryValueKind valueKind = RegistryValueKind.String);
    }
}
