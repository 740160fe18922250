/*
 * Declares delegate signatures that mirror the native TMIA engine's functions, plus the two
 * callbacks the engine makes into managed code. TMIARetriver implements the callback types with
 * its log-forwarding methods and passes them to TMIAEngineWrapper. The other types cover option
 * creation and destruction, pattern and DB setup, version queries, import, lookup, close and log
 * control.
 */
using System;
using System.Text;                      // for string conversion
using System.Collections;               // for Hashtable
using System.Collections.Generic;       // for dictionary, List<>
using System.IO;                        // for File, string path
using System.Runtime.InteropServices;   // for DLLImport

using System.Security.Permissions;      // for PermissionSet
using System.Security;

using AlmeZo.CALLEDOR.TMIA;

namespace AlmeZo.CALLEDOR.LogProcessor.OfflineBatch
{
	//------------------------------ Callback function declare -------------------------------
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate int fnType_CB_TMIA_LOG_FUNC( int eLogLevel
													, string cszFuncname
													, string cszFilename
													, UInt32 ui32LineNo
													, string cszModule
													, int eErrorCode
													, String cszMessage
													, UInt32 ui32MsgLen	);


	/// <summary>
	/// Called by the engine to ask whether a log level is enabled. Like the log callback it uses
	/// Cdecl, while the engine-function types below carry no calling-convention attribute.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate bool fnType_CB_TMIA_LOG_CHECK(int eLogLevel);

	//------------------------------ TMIA engine interface -----------------------------------
	//
	// tmia.h
	public delegate int fnType_TMIA_createCnCDBOpenOptions(ref IntPtr pphOpenOptions);
	public delegate int fnType_TMIA_createCnCDBLookupOptions(ref IntPtr pphLookupOptions);
	public delegate int fnType_TMIA_createCnCDBImportOptions(ref IntPtr pphImportOptions);

	public delegate void fnType_TMIA_destroyCnCDBOpenOptions(IntPtr phOpenOptions);
	public delegate void fnType_TMIA_destroyCnCDBLookupOptions(IntPtr phLookupOptions);
	public delegate void fnType_TMIA_destroyCnCDBImportOptions(IntPtr phImportOptions);

	/// <summary>
	/// LPStr marshals both folder paths as ANSI C strings.
	/// </summary>
	public delegate int fnType_TMIA_initialCnCDBPtn(IntPtr phImportOptions
													, [MarshalAs(UnmanagedType.LPStr)] string cszPatternDir
													, [MarshalAs(UnmanagedType.LPStr)] string cszDBDir);

	public delegate int fnType_TMIA_getEngineVersion(ref UInt32 pui32MajorVer, ref UInt32 pui32MinorVer, ref UInt32 pui32BuildVer);
	public delegate int fnType_TMIA_getCnCDBPtnVersion(IntPtr phDB, ref UInt32 pui32FormatVer, ref UInt32 pui32MajorVer, ref UInt32 pui32MinorVer);

	public delegate int fnType_TMIA_importCnCDB(IntPtr phDB, IntPtr phImportOptions, [MarshalAs(UnmanagedType.LPStr)] string cszPatternDir);

	/// <summary>
	/// The key goes in as an ANSI string together with a separate length. The value comes back into
	/// a caller-supplied StringBuilder whose size is passed separately, and pui32Returnlen is
	/// passed by reference.
	/// </summary>
	public delegate int fnType_TMIA_lookupCnCDB(  IntPtr phDB
													, IntPtr phLookupOptions
													, int iType
													, [MarshalAs(UnmanagedType.LPStr)] string cszKey
													, UInt32 ui32Keylen
													,  [MarshalAs(UnmanagedType.LPStr)] StringBuilder value
													, UInt32 ui32Valuelen
													, ref UInt32 pui32Returnlen);
	public delegate void fnType_TMIA_closeCnCDB(IntPtr phDB);

	public delegate int fnType_TMIA_enableLog(bool bEnableLog);

	/// <summary>
	/// Receives the two callback delegates. TMIARetriver keeps the instances it passes in static
	/// fields, so they stay reachable.
	/// </summary>
	public delegate int fnType_TMIA_initLog( bool bEnableLog
										, fnType_CB_TMIA_LOG_FUNC pLogCallbackFunc
										, fnType_CB_TMIA_LOG_CHECK pLogCheckCallbackFunc );

}
