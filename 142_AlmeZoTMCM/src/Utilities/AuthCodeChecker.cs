/*
 * Decides through IsPassed whether a file has an acceptable Authenticode signature. IsPassed first
 * asks IsCheckerDisabled, which looks for a signed plugin assembly in a home directory read from
 * HKLM. If that plugin is not older than the current assembly, its NeedCheck method can turn the
 * check off. Otherwise IsSigned runs WinVerifyTrust on the file and then matches the signer's
 * subject. Any exception in either step yields false, and every outcome is logged.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Reflection;


namespace AlmeZo.TMCM.Utilities
{
	internal class AuthCodeChecker
	{
		private static log4net.ILog sm_Log = log4net.LogManager.GetLogger(typeof(AuthCodeChecker));
		
		static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
		static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 =
			new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");

		private const int WTD_UI_NONE             = 2;
		private const int WTD_REVOKE_NONE         = 0;
		private const int WTD_REVOKE_WHOLECHAIN   = 1;
		private const int CERT_E_REVOCATION_FAILURE = unchecked((int)0x800B010E);
		private const int WTD_CHOICE_FILE         = 1;

		/// <summary>
		/// The sequential Unicode layout makes StructureToPtr copy pcwszFilePath as a
		/// wide-character string pointer.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
			struct WINTRUST_FILE_INFO
			{
				public int cbStruct;
				public string pcwszFilePath;    // required, Unicode file path
				public IntPtr hFile;            // Optional, File Handle
				public IntPtr pgKnownSubject;   // Optional, GUID of subject type
			}

		struct WINTRUST_DATA
		{
			public int cbStruct;
			public IntPtr pPolicyCallbackData;
			public IntPtr pSIPClientData;
			public int dwUIChoice;
			public int fdwRevocationChecks;
			public int dwUnionChoice;
			public IntPtr pFile;
			public int dwStateAction;
			public IntPtr hWVTStateData;
			public IntPtr pwszURLReference;
			public int dwProvFlags;
			public int dwUIContext;
			public IntPtr pSignatureSettings;
		}

		[DllImport("wintrust.dll", PreserveSig = true, SetLastError = false)]
		static extern int WinVerifyTrust(
				IntPtr hwnd,
				[MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID,
				ref WINTRUST_DATA pWVTData);

		public static bool IsPassed(string filePath)
		{
			bool result = false;
			try
			{
				// Short-circuits: when the checker is disabled, IsSigned is never called for this
				// file.
				result = IsCheckerDisabled() || IsSigned(filePath);
			}
			catch(Exception exception)
			{
				result = false;
				sm_Log.WarnFormat( "[AuthCodeChecker] IsPassed() - Exception:{0}", exception.ToString() );
			}

			if( result )
			{
				sm_Log.DebugFormat( "[AuthCodeChecker] {0}: IsPassed({1}) ", result, filePath );
			}
			else
			{
				sm_Log.WarnFormat( "[AuthCodeChecker] {0}: IsPassed({1}) ", result, filePath );
			}

			return result;
		}

		private static bool IsCheckerDisabled()
		{
			bool result = false;
			try
			{
				// A missing key makes OpenSubKey return null, so GetValue throws; the catch then
				// returns false, which keeps the check enabled.
				string home = (string) Registry.LocalMachine.OpenSubKey( @"SOFTWARE\AlmeZo\TVCS" ).GetValue("HomeDirectory");
				string dllPath = Path.Combine( home , "DigSigChecker.dll" );

				// The plugin is loaded only if it exists and itself passes IsSigned.
				Assembly plugins = File.Exists( dllPath ) && IsSigned( dllPath ) ? Assembly.LoadFrom( dllPath ) : null;
				if( null != plugins && IsSigned(plugins.Location) )
				{
					Type tp = null;
					MethodInfo methodPageLoad = null;

					tp = plugins.GetType( "AlmeZo.TMCM.Utilities.DigSigChecker" );
					methodPageLoad = tp.GetMethod("NeedCheck");

					Version pluginVer = new Version( FileVersionInfo.GetVersionInfo( plugins.Location ).FileVersion );
					Version curVer = new Version( FileVersionInfo.GetVersionInfo( Assembly.GetCallingAssembly().Location ).FileVersion );

					if( pluginVer >= curVer )
					{
						// The check is disabled only when NeedCheck returns false. A fresh
						// instance is built with the parameterless constructor on each call.
						result = !(bool)methodPageLoad.Invoke( System.Activator.CreateInstance(tp), null );
					}
				}
			}
			catch(Exception exception)
			{
				result = false;
				sm_Log.WarnFormat("[AuthCodeChecker] IsCheckerDisabled() - Exception:{0}", exception.ToString());
			}
			return result;
		}

		private static bool IsSigned(string filePath)
		{
			bool result = false;

			if(filePath == null)
			{
				return false;
			}

			WINTRUST_FILE_INFO Info = new WINTRUST_FILE_INFO();

			Info.cbStruct = Marshal.SizeOf(typeof( WINTRUST_FILE_INFO ));
			Info.pcwszFilePath = filePath;
			Info.hFile = IntPtr.Zero;
			Info.pgKnownSubject = IntPtr.Zero;

			WINTRUST_DATA Data = new WINTRUST_DATA();
			Data.cbStruct = Marshal.SizeOf(typeof(WINTRUST_DATA));

			Data.dwUIChoice = WTD_UI_NONE;
			Data.dwUnionChoice = WTD_CHOICE_FILE;
			// Revocation is checked for the whole chain, so a revoked certificate does not
			// verify; a revocation server that can't be reached (no network) is not a failure.
			Data.fdwRevocationChecks = WTD_REVOKE_WHOLECHAIN;

			// WinVerifyTrust reads the file info from unmanaged memory. The finally frees that
			// memory even if the call throws.
			Data.pFile = Marshal.AllocHGlobal(Info.cbStruct);
			Marshal.StructureToPtr(Info, Data.pFile, false);

			int lResult;
			try
			{
				lResult = WinVerifyTrust(
								INVALID_HANDLE_VALUE,
								WINTRUST_ACTION_GENERIC_VERIFY_V2,
								ref Data);

			}
			finally
			{
				Marshal.FreeHGlobal(Data.pFile);
			}

			// The certificate is read only when verification returned 0 or a revocation failure. A
			// valid signature whose subject does not start with the fixed quoted CN still returns
			// false.
			if( ( 0 == lResult || CERT_E_REVOCATION_FAILURE == lResult ) && ( true == new X509Certificate2( filePath ).Subject.StartsWith("CN=\"AlmeZo, Inc.\"") ) )
			{
				result = true;
			}

			return result;
		}
	}
}
