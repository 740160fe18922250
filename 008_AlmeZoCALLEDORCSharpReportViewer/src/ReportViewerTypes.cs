using System.Data;
using Microsoft.Win32;

namespace AlmeZo.CALLEDOR.CSharpReportViewer
{
    /// A parameter name with the report it came from (DynamicReport.AllParameterFields).
    /// A struct: DynamicReport fills a default(ParaNameDotNet).
    public struct ParaNameDotNet
    {
        public string strName;
        public string strReportName;
    }

    /// Error codes DynamicReport.GetLastErrorCode returns (0 = none).
    public enum ExportReportErrorCode
    {
        VIEWER_EXPORT_FAIL = 1,
        VIEWER_EXPORT_FAIL_OUTOFMEMORY,
        VIEWER_SQL_QUERY_TIMEOUT,
        VIEWER_SQL_CANNOT_CONNECT,
        VIEWER_SQL_CANNOT_FIND_SP,
        VIEWER_AUTH_FAILED
    }

    /// The empty data set bound to composite reports ("dsDummy_dtDummy").
    public class dsDummy : DataSet
    {
        public dsDummy() : base("dsDummy") { Tables.Add("dtDummy"); }
    }

    public enum RegHive { HKEY_LOCAL_MACHINE, HKEY_CURRENT_USER }

    /// Reads a value from the 64-bit registry view; "" when the key or value is missing.
    public static class RegistryWOW6432
    {
        public static string GetRegKey64(RegHive hive, string subKey, string name)
        {
            using (RegistryKey root = RegistryKey.OpenBaseKey(hive == RegHive.HKEY_LOCAL_MACHINE ? RegistryHive.LocalMachine : RegistryHive.CurrentUser, RegistryView.Registry64))
            using (RegistryKey key = root.OpenSubKey(subKey))
                return key?.GetValue(name)?.ToString() ?? "";
        }
    }
}
