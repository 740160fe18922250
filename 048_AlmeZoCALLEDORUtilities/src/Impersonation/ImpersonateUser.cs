// Written from its callers (020 DBSchemaExporter, 035 RestfulServiceSetupUtility, 123 MigrationJobExecutor,
// the installer): a Windows logon token for a SQL Windows-authentication account (advapi32 LogonUser).
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities
{
    public static class ImpersonateUser
    {
        public sealed class SafeTokenHandle : SafeHandleZeroOrMinusOneIsInvalid
        {
            private SafeTokenHandle() : base(true) { }
            [DllImport("kernel32.dll", SetLastError = true)]
            static extern bool CloseHandle(IntPtr handle);
            protected override bool ReleaseHandle() { return CloseHandle(handle); }
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool LogonUser(string user, string domain, string password, int logonType, int logonProvider, out SafeTokenHandle token);

        /// <summary>Logs the account on (LOGON32_LOGON_INTERACTIVE); 0 on success, else the Win32 error.</summary>
        public static int CreateWinAuthToken(string userName, string domainName, string password, out SafeTokenHandle token)
        {
            return LogonUser(userName, domainName, password, 2, 0, out token) ? 0 : Marshal.GetLastWin32Error();
        }

        /// <summary>The logon token of a "domain\\user" (or "user") account (072 DataBaseFactory).</summary>
        public static SafeTokenHandle GetImpersonatedHandle(string account, string password)
        {
            var parts = account.Split('\\');
            SafeTokenHandle token;
            CreateWinAuthToken(parts[parts.Length - 1], parts.Length > 1 ? parts[0] : ".", password, out token);
            return token;
        }
    }
}
