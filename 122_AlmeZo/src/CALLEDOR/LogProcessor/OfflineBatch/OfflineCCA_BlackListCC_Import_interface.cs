using System;
using System.Text;

using System.Data.SqlClient;

using AlmeZo.CALLEDOR.MCP;
using AlmeZo.CALLEDOR.LogProcessor.OfflineBatch;
using System.Runtime.InteropServices;

namespace AlmeZo.CALLEDOR.LogProcessor.OfflineBatch
{
	/// <summary>
	/// Receives one localized display name for an id in a given language.
	/// </summary>
	internal delegate void StringItemHandler(string idName, string lang, string displayName);


    //  TMIA
    /// <summary>
    /// a callback function that is called before logging an item to see if logging is required or not
    /// </summary>
    /// <param name="eLogLevel">Log item's log level</param>
    /// <returns></returns>
    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public delegate bool fnType_CB_TMIA_LOG_CHECK(int eLogLevel);

    /// <summary>
    /// a callback function is for writing a log item
    /// </summary>
    /// <param name="eLogLevel">Log item's log level</param>
    /// <param name="cszFuncname">Log item's function name</param>
    /// <param name="cszFilename">Log item's file name</param>
    /// <param name="ui32LineNo">Log item's line number</param>
    /// <param name="cszModule">Log item's module name</param>
    /// <param name="eErrorCode">Log item's error code</param>
    /// <param name="cszMessage">Log item's message text</param>
    /// <param name="ui32MsgLen">Log item's message length in bytes</param>
    /// <returns>0 if success，other value is failed</returns>
    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public delegate int fnType_CB_TMIA_LOG_FUNC(int eLogLevel, string cszFuncname, string cszFilename, UInt32 ui32LineNo, string cszModule, int eErrorCode, string cszMessage, UInt32 ui32MsgLen);

	#region

	/// <summary>
	/// Dll TMIA.dll functions
	/// </summary>
	/// <param name="pphLookupOptions">If success then *pphLookupOptions is a valid handle else *pphLookupOptions is invalid</param>
	/// <returns>0 if success，other value is failed</returns>
	public delegate Int32 fnType_TMIA_createCnCDBLookupOptions(ref IntPtr pphLookupOptions);

	/// <summary>
	/// Dll TMIA.dll functions
	/// </summary>
	/// <param name="pphOpenOptions">If success then *pphOpenOptions is a valid handle else *pphOpenOptions is invalid</param>
	/// <returns>0 if success，other value is failed</returns>
	public delegate Int32 fnType_TMIA_createCnCDBOpenOptions(ref IntPtr pphOpenOptions);


	/// <summary>
	/// Dll TMIA.dll functions
	/// </summary>
	/// <param name="bEnableLog">true then touches off callback functions for log output</param>
	/// <returns>0 if success，other value is failed</returns>
	public delegate Int32 fnType_TMIA_enableLog(Boolean bEnableLog);

	/// <summary>
	/// Dll TMIA.dll functions
	/// </summary>
	/// <param name="pphImportOptions">If success then *pphIOptions is a valid handle else *pphIOptions is invalid</param>
	/// <returns>0 if success，other value is failed</returns>
	public delegate Int32 fnType_TMIA_createCnCDBImportOptions(ref IntPtr pphImportOptions);

	/// <summary>
	/// Dll TMIA.dll functions
	/// </summary>
	/// <param name="phImportOptions">A valid handle acquired from TMIA_createCnCDBImportOptions()</param>
	/// <param name="cszPatternDir">Latest CC pattern be put in cszPatternDir</param>
	/// <returns>0 if success，other value is failed</returns>
	public delegate Int32 fnType_TMIA_importCnCDB(IntPtr phDB, IntPtr phImportOptions, String cszPatternDir);

	/// <summary>
	/// Dll TMIA.dll functions
	/// </summary>
	/// <param name="phImportOptions">A valid handle acquired from TMIA_createCnCDBImportOptions()</param>
	/// <param name="cszPatternDir">Latest CC pattern be put in cszPatternDir</param>
	/// <param name="cszDBDir">Location to save .dat file after import complete</param>
	/// <returns>0 if success，other value is failed</returns>
	public delegate Int32 fnType_TMIA_initialCnCDBPtn(IntPtr phImportOptions, String cszPatternDir, String cszDBDir);

	/// <summary>
	/// Dll TMIA.dll functions
	/// </summary>
	/// <param name="pphDB">If success then *pphDB is a valid handle</param>
	/// <param name="phOpenOptions">A valid handle acquired from TMIA_createCnCDBOpenOptions()</param>
	/// <param name="cszPatternDir">Location of .dat file</param>
	/// <returns>0 if success，other value is failed</returns>
	public delegate Int32 fnType_TMIA_openCnCDB(ref IntPtr pphDB, IntPtr phOpenOptions, String cszPatternDir);

	/// <summary>
	/// Dll TMIA.dll functions
	/// </summary>
	/// <param name="phDB">TMIA_CnCDB_Handle_t pointer acquired by successful successful TMIA_openCnCDB()</param>
	/// <param name="phLookupOptions">Use TMIA_createCnCDBLookupOptions() when acquired</param>
	/// <param name="iType">TMIA_kURL or TMIA_kEMail</param>
	/// <param name="cszKey">Create by key, for example a URL or an e-mail address</param>
	/// <param name="ui32Keylen">Length of cszKey</param>
	/// <param name="value">Output buffer</param>
	/// <param name="ui32Valuelen">Length of valueBuff</param>
	/// <param name="ui32Returnlen"></param>
	/// <returns>0 if success，other value is failed</returns>
	public delegate Int32 fnType_TMIA_lookupCnCDB(IntPtr phDB, IntPtr phLookupOptions, Int32 iType, String cszKey, UInt32 ui32Keylen, StringBuilder value, UInt32 ui32Valuelen, ref UInt32 pui32Returnlen);

	/// <summary>
	/// Dll TMIA.dll functions
	/// </summary>
	/// <param name="phImportOptions"></param>
	/// <param name="ui32NumOfVerToKeep"></param>
	/// <returns>0 if success，other value is failed</returns>
	public delegate Int32 fnType_TMIA_setCnCDBImportOptionsNumOfVerToKeep(IntPtr phImportOptions, UInt32 ui32NumOfVerToKeep);

	/// <summary>
	/// Dll TMIA.dll functions
	/// </summary>
	/// <param name="phLookupOptions"></param>
	public delegate void fnType_TMIA_destroyCnCDBLookupOptions(IntPtr phLookupOptions);

	/// <summary>
	/// Dll TMIA.dll functions
	/// </summary>
	/// <param name="phImportOptions"></param>
	public delegate void fnType_TMIA_destroyCnCDBImportOptions(IntPtr phImportOptions);

	/// <summary>
	/// Dll TMIA.dll functions
	/// </summary>
	/// <param name="phOpenOptions"></param>
	public delegate void fnType_TMIA_destroyCnCDBOpenOptions(IntPtr phOpenOptions);

	/// <summary>
	/// Dll TMIA.dll functions
	/// </summary>
	/// <para name = "phDB"> TMIA_CnCDB_Handle_t pointer acquired by successful successful TMIA_openCnCDB()</para>
	public delegate void fnType_TMIA_closeCnCDB(IntPtr phDB);


	/// <summary>
	/// Dll TMIA.dll functions - write log with a callback function
	/// </summary>
	/// <para name = "bEnableLog" > true then touches off callback functions for log output </para>
	public delegate Int32 fnType_TMIA_initLog(Boolean bEnableLog, fnType_CB_TMIA_LOG_FUNC pLogCallbackFunc, fnType_CB_TMIA_LOG_CHECK pLogCheckCallbackFunc);

	/// <summary>
	/// Dll TMIA.dll functions
	/// </summary>
	/// <para name = "phDB"> key handle</para>
	/// <para name = "pui32FormatVer"> (output) pattern format version</para>
	/// <para name = "pui32MajorVer"> (output) major version</para>
	/// <para name = "pui32MinorVer"> (output) minor version</para>
	/// <returns> 0 means success，other value means failed</returns>
	public delegate Int32 fnType_TMIA_getCnCDBPtnVersion(IntPtr phDB, ref UInt32 pui32FormatVer, ref UInt32 pui32MajorVer, ref UInt32 pui32MinorVer);

	/// <summary>
	/// Dll TMIA.dll functions
	/// </summary>
	/// <para name = "pui32MajorVer">(output) Engine major version </para>
	/// <para name = "pui32MinorVer">(output) Engine minor version </para>
	/// <para name = "pui32BuildVer">(output) Engine build version </para>
	/// <returns>0 means success，other value means failed</returns>
	public delegate Int32 fnType_TMIA_getEngineVersion(ref UInt32 pui32MajorVer, ref UInt32 pui32MinorVer, ref UInt32 pui32BuildVer);

	#endregion

}
