/*
 * Shared enumerations for the IOC upload and filing-cabinet code: request origins, sortable
 * columns, sort direction, per-file add and delete outcomes, message severity, extraction state
 * and size units.
 */
using System.Security.Cryptography;

using log4net;


namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIIOCsUtility
{
	public enum RequestFrom : int
	{
		API = 1,
		Manual = 2,
		// the names the OpenIOC, YARA and STIX data services use: from the console UI, or through the API
		UniformAccount = Manual, UI_IOCs_FilingCabinet = Manual, WebUI = Manual,
		RestfulAPI = API, CLI_IOCs_FilingCabinet = API
	}

	public enum IOCFileDataColumn : int
	{
        FileName = 1,
        OpenIOCShortDesc_STIXTitle_YARAploadedFrom = 2,
        FileAddedDatetime = 3,
        OpenIOCSTIXUploadedFrom_YARAUploadedBy = 4,
        OpenIOCSTIXUploadedBy = 5,
        ExtractingStatus = 6
	}

	public enum DataSortingDirection
	{
		ASC = 1,
		DESC = 2
	}

	public enum AddedFileResult
	{
		/// <summary>
		/// Every failure code is negative and Success is 1, so only a value above zero means the
		/// file was added.
		/// </summary>
		UnknownError = -999,
		ExceedMaxFileSize = -6,
		InsertDBFailed = -5,
		ValidateSchemaFailed = -4,
		ValidateParametersFailed = -3,
		PasrseProfileFailed = -2,
		ExceedMaxTotalFileCount = -1,
		Success = 1
	}

	public enum DeletedFileResult
	{
		FileNotFound = -1,
		Success = 1
	}

	public enum ResultMessageType
	{
		Success = 1,
		Warning = 2,
		Error = 3
	}

	public enum FileExtractingStatus
	{
		ExtractingFailed = -1,
		Extracting = 0,
		ExtractingSuccessfully = 1,
		NotExtracting = 999
	}

	public enum FileSizeUnit
	{
		/// <summary>
		/// The values are byte counts: KB is 1024 and MB is 1024 * 1024.
		/// </summary>
		KB = 1024,
		MB = 1048576
	}
}
