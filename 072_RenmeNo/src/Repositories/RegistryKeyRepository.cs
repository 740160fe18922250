/*
 * Reads and writes values under HKEY_LOCAL_MACHINE in the registry view chosen at construction. It
 * checks that an ODBC data source has a driver, removes product and ODBC entries, writes a product
 * value, and looks up a bundle's cache path from its uninstall key. Every path passed to the
 * members is relative to that one base key.
 */
using Microsoft.Win32;
using System;
using RenmeNo.Attributes;
using RenmeNo.Commons;
using RenmeNo.Enums;
using RenmeNo.Interfaces;
using static RenmeNo.Commons.Utility;

namespace RenmeNo.Repositories
{
    [LogRegistryKeyView]
    public class RegistryKeyRepository : BaseLib, IRegistryKey, IShortcutRegistry
    {
        public RegistryKey BaseKey { get; private set; }

        public RegistryKeyRepository(Action<LogLevelEx, string> Log, RegistryViewEx registryView) : base(Log)
        {
            // RegistryViewEx is cast straight to RegistryView, so its numeric values must match
            // those of the framework enum.
            BaseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, (RegistryView)registryView);

        }
        /// <summary>
        /// Returns true only when the subkey name exists and holds a non-empty Driver value; a
        /// missing key or missing Driver gives false.
        /// </summary>
        bool IRegistryKey.VaildODBC(string name)
        {
            RegistryKey _registryKey = BaseKey.OpenSubKey(name, false);

            if (_registryKey != null)
            {
                if (!string.IsNullOrEmpty(((_registryKey.GetValue("Driver", "") ?? string.Empty)).ToString()))
                {
                    return true;
                }
            }
            return false;
        }

        Modules.AdapterBase IRegistryKey.DeleteProductInfo(string keyTreeRoot)
        {
            // With throwOnMissingSubKey set to false, a missing key is a no-op and the method
            // still returns Success.
            BaseKey.DeleteSubKeyTree(keyTreeRoot, false);

            return new Modules.AdapterBase(ResultState.Success);
        }

        /// <summary>
        /// For each name, removes its entry from odbcRoot\ODBC Data Sources and deletes the
        /// odbcRoot\name subkey; either may be absent without error. The ODBC Data Sources key
        /// itself must exist, because its OpenSubKey result is used without a null check.
        /// </summary>
        Modules.AdapterBase IRegistryKey.DeleteOdbcConf(string odbcRoot, params string[] keys)
        {
            RegistryKey _registryKey = BaseKey.OpenSubKey(odbcRoot + @"\ODBC Data Sources", true);

            foreach (string _key in keys)
            {
                if (_registryKey.GetValue(_key) != null)
                {
                    _registryKey.DeleteValue(_key);
                }
                BaseKey.DeleteSubKey(odbcRoot + @"\" + _key, false);
            }

            return new Modules.AdapterBase(ResultState.Success);
        }

        Modules.AdapterBase IRegistryKey.RegProductInfo(string szRoot, string key, string value, RegistryValueKind valueKind)
        {
            // CreateSubKey opens the key if it exists and otherwise creates it along with any
            // missing parent keys.
            RegistryKey targetKey = BaseKey.CreateSubKey(szRoot, RegistryKeyPermissionCheck.ReadWriteSubTree);

            // 設定機碼值
            targetKey.SetValue(key, value, valueKind);

            // 關閉機碼
            targetKey.Close();

            return new Modules.AdapterBase(ResultState.Success);
        }


        Modules.Adapter IShortcutRegistry.GetUninstallString(string BundleProviderKey)
        {
            Modules.Adapter _adapter = new Modules.Adapter();
            // The value read and returned in Outstring is BundleCachePath under this provider's
            // uninstall key.
            string _keyTreeRoot = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + BundleProviderKey;
            // OpenSubKey returns null for an unknown provider key, which leads to returning the
            // default failed adapter.
            string _uninstallString = (BaseKey.OpenSubKey(_keyTreeRoot)?.GetValue("BundleCachePath") ?? string.Empty).ToString();
            if (!string.IsNullOrEmpty(_uninstallString))
            {
                _adapter.Outstring = _uninstallString;
                _adapter.State = ResultState.Success;
                return _adapter;
            };

            // Failed.
            return _adapter;
        }
    }
}
