/*
 * Decides whether a file may be used. It passes when a signed plugin turns the check off, or when
 * WinVerifyTrust accepts the file's Authenticode signature and the signer's subject starts with a
 * fixed company name. IsPassed is the only public entry: it calls IsCheckerDisabled first and
 * calls IsSigned on the file only if that returns false. IsCheckerDisabled itself uses IsSigned to
 * vet the plugin before loading and running it. Any exception in either path is logged and makes
 * the answer false.
 */
using log4net;

using Microsoft.Win32;

using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace AlmeZo.CALLEDOR.Utilities
{
    /// <summary>
    /// To verify digital signature.
    /// If admin don't want to check, it can be disabled by a signed "DigSigChecker.dll" in the home directory.
    /// </summary>
    class AuthCodeChecker
    {
        /// <summary>
        /// Sequential layout mirrors the native WinVerifyTrust argument structure, so field order
        /// and types must not change; fields IsSigned does not set stay zero from the default
        /// constructor.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_DATA
        {
            public Int32 cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            // Unnecessary UI
            public Int32 dwUIChoice;
            // Needs Internet access
            public Int32 fdwRevocationChecks;
            // Check file/cata/blob/struct/certifact, eg: http://msdn.microsoft.com/en-us/library/windows/desktop/aa388180(v=vs.85).aspx
            public Int32 dwUnionChoice;
            // NotNull: File to verify
            public IntPtr pFile;
            public Int32 dwStateAction;
            public IntPtr hWVTStateData;
            // Redundant, because dwUIChoice=UI_NONE
            public IntPtr pwszURLReference;
            public Int32 dwProvFlags;
            public Int32 dwUIContext;
            public IntPtr pSignatureSettings;
        };

        /// <summary>
        /// Unicode marshaling turns pcwszFilePath into a wide-char string pointer, as the native
        /// file-info structure expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_FILE_INFO
        {
            public Int32 cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        };

        private const Int32 WTD_UI_NONE = 2;
        private const Int32 WTD_REVOKE_WHOLECHAIN = 1;
        /// <summary>
        /// unchecked is needed because 0x800B010E is above Int32.MaxValue as a literal and must
        /// wrap to the negative HRESULT that WinVerifyTrust returns.
        /// </summary>
        private const Int32 CERT_E_REVOCATION_FAILURE = unchecked((Int32)0x800B010E);
        private const Int32 WTD_CHOICE_FILE = 1;

        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");

        /// <summary>
        /// PreserveSig returns the HRESULT as an Int32 instead of throwing, so IsSigned can compare
        /// it with 0 and with CERT_E_REVOCATION_FAILURE.
        /// </summary>
        [DllImport("wintrust.dll", CharSet = CharSet.Unicode, PreserveSig = true, SetLastError = false)]
        private static extern Int32 WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)]Guid pgActionID, ref WINTRUST_DATA pWVTData);

        public static bool IsPassed(string filePath)
        {
            bool result = false;
            try
            {
                // Short-circuit: when the plugin disables checking, the file's own signature is
                // never examined.
                result = IsCheckerDisabled() || IsSigned(filePath);
            }
            catch (Exception ex)
            {
                result = false;
                sm_Log.WarnFormat("[AuthCodeChecker] IsPassed() - Exception:{0}", ex.ToString());
            }

            if (result)
            {
                sm_Log.DebugFormat("[AuthCodeChecker] {0}: IsPassed({1}) ", result, filePath);
            }
            else
            {
                sm_Log.WarnFormat("[AuthCodeChecker] {0}: IsPassed({1}) ", result, filePath);
            }

            return result;
        }

        static private bool IsCheckerDisabled()
        {
            bool result = false;

            try
            {
                string filePath;
                RegistryKey regHome;
                // A missing key leaves regHome null, and a missing HomeDirectory value makes
                // Path.Combine throw; both end in the catch below with result false.
                regHome = Registry.LocalMachine.OpenSubKey("SOFTWARE\\AlmeZo\\TVCS");
                filePath = Path.Combine((string)regHome.GetValue("HomeDirectory"), "DigSigChecker.dll");

                Assembly GasolineSqaureAssembly = null;

                // The plugin is loaded only after its own signature and signer name pass IsSigned,
                // so an unsigned DigSigChecker.dll is ignored.
                if (File.Exists(filePath) && IsSigned(filePath))
                {
                    GasolineSqaureAssembly = Assembly.LoadFrom(filePath);
                }

                if (null != GasolineSqaureAssembly && IsSigned(GasolineSqaureAssembly.Location))
                {
                    Type objType = null;
                    MethodInfo method = null;

                    objType = GasolineSqaureAssembly.GetType("AlmeZo.CALLEDOR.Utilities.DigSigChecker");
                    // If the type is absent, objType is null and GetMethod throws, which the catch
                    // turns into false.
                    method = objType.GetMethod("NeedCheck");

                    // Avoid user to cheat function by setting very low plugin version.
                    Version ver_Installed_plugin = new Version(FileVersionInfo.GetVersionInfo(GasolineSqaureAssembly.Location).FileVersion);
                    Version ver_current_gf = new Version(FileVersionInfo.GetVersionInfo(Assembly.GetCallingAssembly().Location).FileVersion);
                    if (ver_Installed_plugin >= ver_current_gf)
                    {
                        // NeedCheck returning false disables checking; a non-Boolean return makes
                        // the cast throw.
                        result = !(Boolean)method.Invoke(Activator.CreateInstance(objType), null);
                    }
                }
            }
            catch (Exception ex)
            {
                result = false;
                sm_Log.WarnFormat("[AuthCodeChecker] IsCheckerDisabled() - Exception:{0}", ex.ToString());
            }

            return result;
        }

        static private bool IsSigned(string filePath)
        {
            bool result = false;

            if (null == filePath) { return false; }

            WINTRUST_FILE_INFO info = new WINTRUST_FILE_INFO();
            info.cbStruct = Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            info.pcwszFilePath = filePath;

            WINTRUST_DATA data = new WINTRUST_DATA();
            data.cbStruct = Marshal.SizeOf(typeof(WINTRUST_DATA));
            data.dwUIChoice = WTD_UI_NONE;
            data.dwUnionChoice = WTD_CHOICE_FILE;
            // Revocation is checked for the whole chain, so a revoked certificate does not verify;
            // a revocation server that can't be reached (no network) is not a failure.
            data.fdwRevocationChecks = WTD_REVOKE_WHOLECHAIN;
            // The native structure takes a pointer to the file info, so info is copied into
            // unmanaged memory, which the finally block frees even if the call throws.
            data.pFile = Marshal.AllocHGlobal(info.cbStruct);
            Marshal.StructureToPtr(info, data.pFile, false);

            Int32 hresult;
            try
            {
                // Codesigning Tool need INVALID_HANDLE_VALUE here.
                hresult = WinVerifyTrust(INVALID_HANDLE_VALUE, WINTRUST_ACTION_GENERIC_VERIFY_V2, ref data);
            }
            finally
            {
                Marshal.FreeHGlobal(data.pFile);
            }

            // 0 means the signature verified. The signer's certificate is then read from the file,
            // and its subject must begin with the fixed quoted CN; any other subject leaves result
            // false.
            if (0 == hresult || CERT_E_REVOCATION_FAILURE == hresult)
            {
                var authCode = new X509Certificate2(filePath);
                if (authCode.Subject.StartsWith("CN=\"" + "Example Vendor, Inc." + "\""))
                {
                    result = true;
                }
            }

            return result;
        }

        private static ILog sm_Log = LogManager.GetLogger(typeof(AuthCodeChecker));
    }
}
