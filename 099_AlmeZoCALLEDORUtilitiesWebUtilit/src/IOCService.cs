/*
 * Defines the JSON shapes used to report IOC file uploads, downloads, deletions, extraction info
 * and file listings, plus IOCDataService, which checks incoming JSON parameters, builds localized
 * result messages and writes audit entries. Per-file upload outcomes flow into
 * ConsolidateUploadedResult, which groups them by status and asks GetUploadedFileResultMessage for
 * one message per non-empty group. Message text comes from GetDisplayNameByIDMappingID, which maps
 * a numeric ID to a name through GetIDMappingName and then localizes it through GetL10NString.
 * Both read XML files found under the install path, which GetInstallPath reads from system
 * configuration on every call. The grouped messages feed GetUploadedDetailAuditingMessage, whose
 * text a caller can pass to CreateResponseDataWithAuditingLog, the one place the stored user is
 * used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using log4net;
using Newtonsoft.Json;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Bussiness;
using AlmeZo.CALLEDOR.Utilities.Web;
using IOCFileType = AlmeZo.TMCM.Utilities.WebUtilities.IOCFileType;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using System.Text;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.Utility;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Services;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Shared;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIIOCsUtility
{
    /// <summary>
    /// Response body for a downloaded file: the name plus its content as base64. Both strings start
    /// empty, so an unset property serializes as "" rather than null.
    /// </summary>
    public class FileDownloadedReponse
    {
        private String m_FileName = String.Empty;
        [JsonProperty(PropertyName = "FileName")]
        public String FileName
        {
            get { return m_FileName; }
            set { m_FileName = value; }
        }
        private String m_FileContent_BASE64 = String.Empty;
        [JsonProperty(PropertyName = "FileContentBase64")]
        public String FileContent_BASE64
        {
            get { return m_FileContent_BASE64; }
            set { m_FileContent_BASE64 = value; }
        }
    }

    /// <summary>
    /// Result of ConsolidateUploadedResult: the per-file outcomes and the messages grouped by
    /// outcome.
    /// </summary>
    public class FileUploadedResulSummaryResponse
    {
        private List<FileUploadedReponse> m_UploadedResultInfoList = new List<FileUploadedReponse>();
        [JsonProperty(PropertyName = "UploadedResultInfoList")]
        public List<FileUploadedReponse> UploadedResultInfoList
        {
            get { return m_UploadedResultInfoList; }
            set { m_UploadedResultInfoList = value; }
        }
        private List<FileUploadedResultMessage> m_UploadedResultMessageList = new List<FileUploadedResultMessage>();
        [JsonProperty(PropertyName = "UploadedResultMessageList")]
        public List<FileUploadedResultMessage> UploadedResultMessageList
        {
            get { return m_UploadedResultMessageList; }
            set { m_UploadedResultMessageList = value; }
        }
    }

    /// <summary>
    /// Outcome for one uploaded file. UploadedStatus starts as Success, so an entry whose status is
    /// never set is counted in the success group by ConsolidateUploadedResult.
    /// </summary>
    public class FileUploadedReponse
    {
        private String m_FileName = String.Empty;
        [JsonProperty(PropertyName = "FileName")]
        public String FileName
        {
            get { return m_FileName; }
            set { m_FileName = value; }
        }
        private String m_FileHashID = String.Empty;
        [JsonProperty(PropertyName = "FileHashID")]
        public String FileHashID
        {
            get { return m_FileHashID; }
            set { m_FileHashID = value; }
        }
        private AddedFileResult m_UploadedStatus = AddedFileResult.Success;
        [JsonProperty(PropertyName = "UploadedStatus")]
        public AddedFileResult UploadedStatus
        {
            get { return m_UploadedStatus; }
            set { m_UploadedStatus = value; }
        }
    }

    /// <summary>
    /// Outcome for one deleted file, keyed by hash. DeletedStatus starts as Success.
    /// </summary>
    public class FileDeletedReponse
    {
        private String m_FileHashID = String.Empty;
        [JsonProperty(PropertyName = "FileHashID")]
        public String FileHashID
        {
            get { return m_FileHashID; }
            set { m_FileHashID = value; }
        }
        private DeletedFileResult m_DeletedStatus = DeletedFileResult.Success;
        [JsonProperty(PropertyName = "DeletedStatus")]
        public DeletedFileResult DeletedStatus
        {
            get { return m_DeletedStatus; }
            set { m_DeletedStatus = value; }
        }
        private String m_FileName = String.Empty;
        /// <summary>
        /// FileName stays out of the JSON. GetDeletedDetailAuditingMessage reads it to name the
        /// successfully deleted files in the audit text.
        /// </summary>
        [JsonIgnore]
        public String FileName
        {
            get { return m_FileName; }
            set { m_FileName = value; }
        }
    }

    /// <summary>
    /// Pairs one file hash with its list of UDSO IDs, which is serialized under the key "UDSOIDs".
    /// </summary>
    public class FileExtractingInfoReponse
    {
        private String m_FileHashID = String.Empty;
        [JsonProperty(PropertyName = "FileHashID")]
        public String FileHashID
        {
            get { return m_FileHashID; }
            set { m_FileHashID = value; }
        }
        private List<String> m_UDSOIDList = new List<string>();
        [JsonProperty(PropertyName = "UDSOIDs")]
        public List<String> UDSOIDList
        {
            get { return m_UDSOIDList; }
            set { m_UDSOIDList = value; }
        }
    }

    /// <summary>
    /// A list of IOCFile entries together with a count. TotalIOCCount is set separately from the
    /// list, and nothing here keeps it equal to FilingCabinet.Count.
    /// </summary>
    public class FilingCabinetResponse
    {
        private List<IOCFile> m_FilingCabinet = new List<IOCFile>();
        [JsonProperty(PropertyName = "FilingCabinet")]
        public List<IOCFile> FilingCabinet
        {
            get { return m_FilingCabinet; }
            set { m_FilingCabinet = value; }
        }
        private int m_TotalIOCCount = 0;
        [JsonProperty(PropertyName = "TotalIOCCount")]
        public int TotalIOCCount
        {
            get { return m_TotalIOCCount; }
            set { m_TotalIOCCount = value; }
        }
    }

    /// <summary>
    /// One stored IOC file as listed to callers. The raw content is kept on the object but never
    /// serialized.
    /// </summary>
    public class IOCFile
    {
        private String m_FileHashID = String.Empty;
        [JsonProperty(PropertyName = "FileHashID")]
        public String FileHashID
        {
            get { return m_FileHashID; }
            set { m_FileHashID = value; }
        }
        private String m_FileName = String.Empty;
        [JsonProperty(PropertyName = "FileName")]
        public String FileName
        {
            get { return m_FileName; }
            set { m_FileName = value; }
        }
        private String m_FileContent = String.Empty;
        /// <summary>
        /// JsonIgnore keeps the possibly large content out of every JSON response. DisplayName
        /// gives it a separate label for other consumers.
        /// </summary>
        [JsonIgnore]
        [DisplayName("FileContent_BASE64")]
        public String FileContent
        {
            get { return m_FileContent; }
            set { m_FileContent = value; }
        }
        /// <summary>
        /// Starts at DateTime.MinValue until set. UIDateTimeConverter writes it to JSON under
        /// "FileAddedDatetime".
        /// </summary>
        private DateTime m_UploadedTime = DateTime.MinValue;
        [JsonProperty(PropertyName = "FileAddedDatetime")]
        [JsonConverter(typeof(UIDateTimeConverter))]
        public DateTime UploadedTime
        {
            get { return m_UploadedTime; }
            set { m_UploadedTime = value; }
        }
        private RequestFrom m_UploadedFrom = RequestFrom.API;
        [JsonProperty(PropertyName = "UploadedFrom")]
        public RequestFrom UploadedFrom
        {
            get { return m_UploadedFrom; }
            set { m_UploadedFrom = value; }
        }
        private String m_UploadedBy = String.Empty;
        [JsonProperty(PropertyName = "UploadedBy")]
        public String UploadedBy
        {
            get { return m_UploadedBy; }
            set { m_UploadedBy = value; }
        }
        private FileExtractingStatus? m_ExtractingStatus = null;
        /// <summary>
        /// NullValueHandling.Include makes the JSON carry "ExtractingStatus": null when no status
        /// is known, instead of dropping the key.
        /// </summary>
        [JsonProperty(PropertyName = "ExtractingStatus", NullValueHandling = NullValueHandling.Include)]
        public FileExtractingStatus? ExtractingStatus
        {
            get { return m_ExtractingStatus; }
            set { m_ExtractingStatus = value; }
        }

        /// <summary>
        /// Specify the top-level element node of IOCFile.FileContent in Open IOC XML schema, and its content is the title or name for Open IOC profile.
        /// </summary>
        private String m_OpenIOC_Title;
        /// <summary>
        /// Title is emitted even when null, because the backing field has no initializer and
        /// NullValueHandling.Include is set.
        /// </summary>
        [JsonProperty(PropertyName = "Title", NullValueHandling = NullValueHandling.Include)]
        [DisplayName("Title")]
        public String OpenIOC_Title
        {
            get { return m_OpenIOC_Title; }
            set { m_OpenIOC_Title = value; }
        }

        /// <summary>
        /// No initializer, so this field is null until assigned. Include then serializes it as
        /// "ShortDesc": null.
        /// </summary>
        private String m_STIX_ShortDescripation;
        [JsonProperty(PropertyName = "ShortDesc", NullValueHandling = NullValueHandling.Include)]
        [DisplayName("ShortDesc")]
        public String STIX_ShortDescription
        {
            get { return m_STIX_ShortDescripation; }
            set { m_STIX_ShortDescripation = value; }
        }
    }

    /// <summary>
    /// Has no JSON attributes, so Json.NET would use the property names as written.
    /// </summary>
    public class FileExtractingInfo
    {
        private String m_FileHashID = String.Empty;
        public String FileHashID
        {
            get { return m_FileHashID; }
            set { m_FileHashID = value; }
        }
        private String m_UDSOID = String.Empty;
        public String UDSOID
        {
            get { return m_UDSOID; }
            set { m_UDSOID = value; }
        }
    }

    /// <summary>
    /// One grouped upload result. Only MessageType and Message reach the JSON. FileNameList and
    /// AuditingDescription are server-side and are read by GetUploadedDetailAuditingMessage. The
    /// backing fields are declared after their properties.
    /// </summary>
    public class FileUploadedResultMessage
    {
        [JsonProperty(PropertyName = "MessageType")]
        public ResultMessageType MessageType
        {
            get { return m_MessageType; }
            set { m_MessageType = value; }
        }
        private ResultMessageType m_MessageType = ResultMessageType.Success;
        [JsonProperty(PropertyName = "Message")]
        public String Message
        {
            get { return m_Message; }
            set { m_Message = value; }
        }
        private String m_Message = String.Empty;
        /// <summary>
        /// Names of the files in this group, kept out of the JSON response.
        /// </summary>
        [JsonIgnore]
        public List<String> FileNameList
        {
            get { return m_FileNameList; }
            set { m_FileNameList = value; }
        }
        private List<String> m_FileNameList = new List<String>();
        /// <summary>
        /// The message text without the error header (Item2 of GetUploadedFileResultMessage), used
        /// only for audit text.
        /// </summary>
        [JsonIgnore]
        public String AuditingDescription
        {
            get { return m_AuditingDescription; }
            set { m_AuditingDescription = value; }
        }
        private String m_AuditingDescription = String.Empty;
    }

    /// <summary>
    /// Holds the user for auditing and no other state. Every lookup recomputes the install path and
    /// reopens the XML resources it needs.
    /// </summary>
    public class IOCDataService
    {
        private readonly ILog m_Logger = LogManager.GetLogger(typeof(IOCDataService));
        /// <summary>
        /// Both paths are relative and are joined to the configured install path before use.
        /// </summary>
        private readonly String m_StringTableFile = @"WebUI\WebApp\App_Data\StringTable.xml";
        private readonly String m_IDMappingFile = @"WebUI\WebApp\App_Data\IDMapping.xml";
        /// <summary>
        /// Set once by the constructor. Its user name, group and GUID are written to the audit log
        /// by CreateResponseDataWithAuditingLog.
        /// </summary>
        protected readonly CALLEDOR_MembershipUser m_User;

        public IOCDataService(CALLEDOR_MembershipUser user)
        {
            m_User = user;
        }

        /// <summary>
        /// Builds a new SystemConfigurationXmlWrapper on each call and returns the value of
        /// "m_strTMS_InstallPath". Callers use the result as the root for both XML resource files.
        /// </summary>
        private String GetInstallPath()
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            String installPath = String.Empty;
            SystemConfigurationXmlWrapper xmlWrapper = new SystemConfigurationXmlWrapper(true);

            installPath = xmlWrapper.GetValueByParameterName("m_strTMS_InstallPath");
            m_Logger.DebugFormat("__{0}__: {1}: installPath = {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, installPath);

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return installPath;
        }

        /// <summary>
        /// Maps a numeric ID to its name in the given product and table of the ID-mapping XML. The
        /// fallback is the ID as a decimal string, for example 3 gives "3", returned unchanged when
        /// the resource cannot be obtained.
        /// </summary>
        private String GetIDMappingName(Int32 id, String productName, String tableName)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function, id={2}, productName={3}, tableName={4}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, id.ToString(),
                productName, tableName);
            String tmpValue = id.ToString();
            // Path.Combine joins the install path with the relative mapping path. If the install
            // path is empty, only the relative path remains.
            IDMappingWrapper idMappingWrapper = (IDMappingWrapper)AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility.XmlResourceManager.GetIDMappingResource(System.IO.Path.Combine(GetInstallPath(), m_IDMappingFile));
            if (idMappingWrapper != null)
            {
                // Looks up by the ID's string form. Any result, including an empty one, replaces
                // the fallback.
                tmpValue = idMappingWrapper.GetNamebyStringIDFromIDMappingTable(id.ToString(), productName, tableName);
            }
            return tmpValue;
        }

        /// <summary>
        /// Looks up the localized display text for a string ID. The ID itself is the fallback only
        /// until GetDisplayNameByID returns. If loading or lookup throws, the exception propagates.
        /// </summary>
        private String GetL10NString(String id, String productName, String tableName)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function, id={2}, productName={3}, tableName={4}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, id,
                productName, tableName);
            String tmpValue = id;
            String strTableFile = System.IO.Path.Combine(GetInstallPath(), m_StringTableFile);
            // The wrapper is created with the static code page from CALLEDOR_MembershipUser, and
            // the string table is reloaded from disk on every call.
            StringTableXmlWrapper stringTableWrapper = new StringTableXmlWrapper(CALLEDOR_MembershipUser.CodePage);
            try
            {
                stringTableWrapper.LoadFromFile(strTableFile);
                tmpValue = stringTableWrapper.GetDisplayNameByID(id, productName, tableName);
            }
            finally
            {
                // Runs even if loading or lookup throws, so the wrapper's resources are released
                // before any exception leaves the method.
                stringTableWrapper.ClearResource();
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return tmpValue;
        }

        /// <summary>
        /// Checking the validity of JSON string and its parameter/value pairs. Parsing array of param into FileHashIDListParam.FileHashIDList, and then try to validate them according to pre-defined validation rules.
        /// </summary>
        /// <param name="param">A JSON string. For example: ["8D007C407A46EE15C7B98C705EF19DDAB2C70FE9", "A252CB5AED6EF9C1780F068E3F80BC3DC4D633E2"]</param>
        /// <param name="fileHashIDList">Output an object which contains an array of file string</param>
        /// <returns>bool TRUE : YES, the JSON string could be parsed, and string pass validation.<br/></br>
        /// bool FALSE: NO, the JSON string couldn't be parsed.
        /// </returns>
        public bool TryValidateFileDeletedParam(String param, out FileHashIDListParam fileHashIDList)
        {
            bool result = true;
            ModelComponent modelComponent = new ModelComponent();
            // On failure the out value may still be set. The branches below use that to tell a
            // parse failure (null) apart from a validation failure (non-null).
            if (!modelComponent.TryValidate<FileHashIDListParam>(param, out fileHashIDList))
            {
                result = false;
                m_Logger.DebugFormat("__{0}__: {1}: Parse parameter failed or validate parameter failed.", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                // These branches only log. Unlike TryValidateFileUploadedParam, this method
                // returns false for any failure, even when only some hashes fail.
                if (fileHashIDList != null)
                {
                    // Equal counts mean every hash failed validation. Fewer errors are not logged
                    // separately.
                    if (modelComponent.CollectionError.Count == fileHashIDList.FileHashIDList.Count)
                    {
                        m_Logger.DebugFormat("__{0}__: {1}: Parse failed or validate all request parameter of file object failed.", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                    }
                }
                else
                {
                    m_Logger.DebugFormat("__{0}__: {1}: Parse parameter failed.", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                }

            }
            return result;
        }

        /// <summary>
        /// Checking the validity of JSON string and its parameter/value pairs. Parsing array of param into List<>, and then try to validate them according to pre-defined validation rules.
        /// </summary>
        /// <param name="param">A JSON string. For example: [{"FileName": "NewIOC_A_11112014.ioc","FileContentBase64": "PD..."},{"FileName": "NewIOC_B_11112014.ioc","FileContentBase64": "PD..."}]</param>
        /// <param name="fileUploadedList">Output an object which contains an array of file</param>
        /// <returns>bool TRUE : YES, the JSON string could be parsed, and string pass validation.<br/></br>
        /// bool FALSE: NO, the JSON string couldn't be parsed.
        /// </returns>
        public bool TryValidateFileUploadedParam(String param, out List<FileParam> fileUploadedList)
        {
            bool result = true;
            ModelComponent modelComponent = new ModelComponent();
            // ModelComponent parses the JSON array and validates each element. It records failures
            // in CollectionError, keyed by the element's index in the list.
            if (!modelComponent.TryValidate<List<FileParam>>(param, out fileUploadedList))
            {
                m_Logger.DebugFormat("__{0}__: {1}: Parse parameter failed or validate parameter failed.", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                // A non-empty list after a failure means parsing worked but some elements failed.
                // A null or empty list is treated as a parse failure and returns false.
                if (fileUploadedList != null && fileUploadedList.Count > 0)
                {
                    // If every element failed, the whole request is rejected. For example, 3 files
                    // with 3 errors returns false.
                    if (modelComponent.CollectionError.Count == fileUploadedList.Count)
                    {
                        m_Logger.DebugFormat("__{0}__: {1}: Parse failed or validate all request parameter of file object failed.", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                        result = false;
                    }
                    else
                    {
                        m_Logger.DebugFormat("__{0}__: {1}: Validate partial request parameter of file object failed.", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                        // Partial failure still returns true. For example, 3 files with one error
                        // at index 1 leaves the result true and marks only fileUploadedList[1] as
                        // failed, so callers must check IsPassValidation on each element.
                        foreach (int index in modelComponent.CollectionError.Keys.ToList())
                        {
                            m_Logger.DebugFormat("__{0}__: {1}: Validate fileUploadedList[{2}] failed. FileName={3}, FileContentBase64={4}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name,
                                index, fileUploadedList[index].FileName, fileUploadedList[index].FileContent_BASE64);
                            // The CollectionError keys are used directly as list indices, so they
                            // must match positions in fileUploadedList.
                            fileUploadedList[index].IsPassValidation = false;
                        }
                    }
                }
                else
                {
                    m_Logger.DebugFormat("__{0}__: {1}: Parse parameter failed.", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the first sentence of an audit description. The key is the event ID name and the
        /// result name joined by an underscore, looked up in the "IOCUIString" table. Its
        /// {token_file_type} placeholder is then replaced by the localized name of the IOC file
        /// type.
        /// </summary>
        public String Get1stSentence4AuditingDescription(IOCFileType type,  OperationStatus actionResult, enAuditEventID auditingEventID)
        {
            String tmpIOCFileTypeDisplayName = GetDisplayNameByIDMappingID((Int32)type, "IOCFileType");
            m_Logger.DebugFormat("__{0}__: {1}: iocFileTypeDisplayName={2}.", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, tmpIOCFileTypeDisplayName);
            String tmpMessage = GetL10NString(String.Format("{0}_{1}", auditingEventID.ToString(), actionResult.ToString()), "SLF_PRODUCT_TVCS", "IOCUIString");
            // Skips the replacement for a null or empty lookup result, since calling Replace on
            // null would throw.
            if (!String.IsNullOrEmpty(tmpMessage))
            {
                tmpMessage = tmpMessage.Replace("{token_file_type}", tmpIOCFileTypeDisplayName);
            }
            m_Logger.DebugFormat("__{0}__: {1}: message={2}.", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, tmpMessage);
            return tmpMessage;
        }

        /// <summary>
        /// Uses the enum member's name as the key into the "APIErrorMessage" string table.
        /// </summary>
        public String GetGenericErrorAuditingDescription(GeneralError error)
        {
            return GetL10NString(error.ToString(), "SLF_PRODUCT_TVCS", "APIErrorMessage");
        }

        /// <summary>
        /// Builds the REST response from info and serviceErrorInfo, then writes one audit entry for
        /// the stored user. When there is an error, a localized error description is appended to
        /// the audit parameters.
        /// </summary>
        public RestfulResponseHelperService CreateResponseDataWithAuditingLog(OperationStatus actionResult, enAuditEventID auditingEventID, String[] auditingDescriptionParameters, Object info = null, RestfulInnerExceptionService serviceErrorInfo = null)
        {
            RestfulResponseHelperService result = new RestfulResponseHelperService(null, null);
            // Names the connection string used to write the audit record.
            WebConnectionStrings connectionStrings = new WebConnectionStrings("db_CMConnectionString");
            result.CreateResponseData(info, serviceErrorInfo);
            if (serviceErrorInfo != null)
            {
                // Array.Resize allocates a new, longer array and assigns it to the local
                // parameter, so the caller's array keeps its length. For example, ["a","b"]
                // becomes ["a","b",desc] here only.
                Array.Resize(ref auditingDescriptionParameters, auditingDescriptionParameters.Length + 1);
                // Enum.ToObject accepts any integer error code. For a value GeneralError does not
                // define, ToString yields the number, and that number becomes the string-table
                // key.
                auditingDescriptionParameters[auditingDescriptionParameters.Length - 1] = GetGenericErrorAuditingDescription((GeneralError)Enum.ToObject(typeof(GeneralError), serviceErrorInfo.GetErrorCode()));
            }
            // The OperationStatus is converted to enUserOperationResult by its numeric value, so
            // the two enums must keep matching numbers for the audit result to be correct.
            AuditUtilityModule.AuditUserLog(connectionStrings.GetConnectionString(), m_User.UserName, m_User.ADGroupName, m_User.UserGuid,
                auditingEventID, (enUserOperationResult)Enum.ToObject(typeof(enUserOperationResult), actionResult), auditingDescriptionParameters);
            return result;
        }

        /// <summary>
        /// Does two lookups using the same tableName for both. First the numeric ID is mapped to a
        /// name through the ID-mapping file, then that name is localized through the string table.
        /// Either step falls back to its input if no entry is found.
        /// </summary>
        public String GetDisplayNameByIDMappingID(Int32 idMappingID, String tableName)
        {
            String iocFileTypeIDName = GetIDMappingName(idMappingID, "SLF_PRODUCT_TVCS", tableName);
            String tmpIOCFileTypeDisplayName = GetL10NString(iocFileTypeIDName, "SLF_PRODUCT_TVCS", tableName);
            m_Logger.DebugFormat("__{0}__: {1}: iocFileTypeIDName={2}, iocFileTypeDisplayName={3}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, iocFileTypeIDName, tmpIOCFileTypeDisplayName);
            return tmpIOCFileTypeDisplayName;
        }
        /// <summary>
        /// Get UploadedFileResultMessage, which is a message displayed in UI or response to Web API caller.
        /// </summary>
        /// <param name="type">IOCFileType.OpenIOC OR IOCFileType.STIX</param>
        /// <param name="result">The result of uploaded files</param>
        /// <param name="count">The number of files</param> 
        /// <returns>Tuple[1] = message, Tuple[2] = message without head</returns>
        public Tuple<String, String> GetUploadedFileResultMessage(IOCFileType type, AddedFileResult result, int count)
        {
            // The file type is localized once and then substituted into both the header and the
            // body.
            String tmpIOCFileTypeDisplayName = GetDisplayNameByIDMappingID((Int32)type, "IOCFileType");
            String header = GetL10NString("IOCs_UploadFiles_errortoast_prefix", "SLF_PRODUCT_TVCS", "IOCUIString");
            // The header is the error-toast prefix with its count and file-type placeholders
            // filled in.
            header = header.Replace("{token_count}", count.ToString()).Replace("{token_file_type}", tmpIOCFileTypeDisplayName);
            // The body text is chosen by the numeric value of the AddedFileResult in the
            // "IOCUploadedResult" mapping table.
            String message = GetDisplayNameByIDMappingID((Int32)result, "IOCUploadedResult");
            message = message.Replace("{token_file_type}", tmpIOCFileTypeDisplayName).Replace("{token_count}", count.ToString());
            SystemConfigurationXmlWrapper systemConfigHandler = new SystemConfigurationXmlWrapper(true);
            Int32 maxTotalFileCount = 0;
            Int32 maxSingleFileSizeKB = 0;
            // Limits are read only for OpenIOC, STIX and YARA. Any other type leaves both limits
            // at 0, which is then what the placeholders show.
            if (type == IOCFileType.OpenIOC)
            {
                // Convert.ToInt32 returns 0 for a null string but throws on a value that is not
                // numeric.
                maxTotalFileCount = Convert.ToInt32(systemConfigHandler.GetValueByParameterName("m_maxIOC_FileCount"));
                maxSingleFileSizeKB = Convert.ToInt32(systemConfigHandler.GetValueByParameterName("m_maxOpenIOC_SingleFileSizeKB"));

            }
            if (type == IOCFileType.STIX)
            {
                maxTotalFileCount = Convert.ToInt32(systemConfigHandler.GetValueByParameterName("m_maxSTIX_FileCount"));
                maxSingleFileSizeKB = Convert.ToInt32(systemConfigHandler.GetValueByParameterName("m_maxSTIX_SingleFileSizeKB"));
            }
            if (type == IOCFileType.YARA)
            {
                maxTotalFileCount = Convert.ToInt32(systemConfigHandler.GetValueByParameterName("m_maxYARA_FileCount"));
                maxSingleFileSizeKB = Convert.ToInt32(systemConfigHandler.GetValueByParameterName("m_maxYARA_SingleFileSizeKB"));
            }
            m_Logger.DebugFormat("__{0}__: {1}: maxTotalFileCount = {2}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, maxTotalFileCount.ToString());
            message = message.Replace("{token_max_total_files}", maxTotalFileCount.ToString());
            m_Logger.DebugFormat("__{0}__: {1}: maxSingleFileSizeKB = {2}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, maxSingleFileSizeKB.ToString());
            // All four placeholders are filled whether or not the chosen text uses them.
            message = message.Replace("{token_max_single_file_size}", maxSingleFileSizeKB.ToString());

            // Captured before the header is prefixed, so Item2 never contains the header. For
            // Success, Item1 and Item2 are the same string.
            String messageWithoutHeader = message;
            if (result != AddedFileResult.Success)
            {
                // Example: a failed result with count 2 gives Item1 = "<header for 2 files>
                // <message>" and Item2 = "<message>".
                message = String.Format("{0} {1}", header, message);
            }
            return new Tuple<String, String>(message, messageWithoutHeader);
        }

        /// <summary>
        /// Get the result of uploaded files
        /// </summary>
        /// <param name="result">A list of uploaded file result</param>
        /// <returns>Consolidated value of uploaded result of all uploaded files</returns>
        public FileUploadedResulSummaryResponse ConsolidateUploadedResult(IOCFileType type, List<FileUploadedReponse> result)
        {
            // Counts the uploaded files by status and emits one FileUploadedResultMessage per
            // non-empty status group, each carrying that group's count, file names and texts.
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            FileUploadedResulSummaryResponse resultSummary = new FileUploadedResulSummaryResponse();
            // The caller's list is stored by reference, not copied, so later changes to it show in
            // the summary.
            resultSummary.UploadedResultInfoList = result;
            // Cumulate the result of uploaded files
            Int32 countOfUnknownError = 0;
            List<String> fileNameList_UnknownError = new List<String>();

            Int32 countOfExceedMaxSizeSingleFile = 0;
            List<String> fileNameList_ExceedMaxSizeSingleFile = new List<String>();

            Int32 countOfInsertDBFailed = 0;
            List<String> fileNameList_InsertDBFailed = new List<String>();

            Int32 countOfValidateSchemaFailed = 0;
            List<String> fileNameList_ValidateSchemaFailed = new List<String>();

            Int32 countOfValidateParametersFailed = 0;
            List<String> fileNameList_ValidateParametersFailed = new List<String>();

            Int32 countOfPasrseProfileFailed = 0;
            List<String> fileNameList_PasrseProfileFailed = new List<String>();

            Int32 countOfExceedMaxTotalFileCount = 0;
            List<String> fileNameList_ExceedMaxTotalFileCount = new List<String>();

            Int32 countOfSucceed = 0;
            List<String> fileNameList_Succeed = new List<String>();

            // Each file lands in exactly one group, because every matching branch ends with
            // continue.
            foreach (FileUploadedReponse fileInfo in resultSummary.UploadedResultInfoList)
            {
                if (fileInfo.UploadedStatus == AddedFileResult.Success)
                {
                    countOfSucceed = countOfSucceed + 1;
                    fileNameList_Succeed.Add(fileInfo.FileName);
                    continue;
                }
                if (fileInfo.UploadedStatus == AddedFileResult.ExceedMaxTotalFileCount)
                {
                    countOfExceedMaxTotalFileCount = countOfExceedMaxTotalFileCount + 1;
                    fileNameList_ExceedMaxTotalFileCount.Add(fileInfo.FileName);
                    continue;
                }
                if (fileInfo.UploadedStatus == AddedFileResult.PasrseProfileFailed)
                {
                    countOfPasrseProfileFailed = countOfPasrseProfileFailed + 1;
                    fileNameList_PasrseProfileFailed.Add(fileInfo.FileName);
                    continue;
                }
                if (fileInfo.UploadedStatus == AddedFileResult.ValidateParametersFailed)
                {
                    countOfValidateParametersFailed = countOfValidateParametersFailed + 1;
                    fileNameList_ValidateParametersFailed.Add(fileInfo.FileName);
                    continue;
                }
                if (fileInfo.UploadedStatus == AddedFileResult.ValidateSchemaFailed)
                {
                    countOfValidateSchemaFailed = countOfValidateSchemaFailed + 1;
                    fileNameList_ValidateSchemaFailed.Add(fileInfo.FileName);
                    continue;
                }
                if (fileInfo.UploadedStatus == AddedFileResult.InsertDBFailed)
                {
                    countOfInsertDBFailed = countOfInsertDBFailed + 1;
                    fileNameList_InsertDBFailed.Add(fileInfo.FileName);
                    continue;
                }
                if (fileInfo.UploadedStatus == AddedFileResult.ExceedMaxFileSize)
                {
                    countOfExceedMaxSizeSingleFile = countOfExceedMaxSizeSingleFile + 1;
                    fileNameList_ExceedMaxSizeSingleFile.Add(fileInfo.FileName);
                    continue;
                }
                // Any status not tested above, including UnknownError itself, is counted here.
                countOfUnknownError = countOfUnknownError + 1;
                fileNameList_UnknownError.Add(fileInfo.FileName);

            }
            // Messages are added in a fixed order: Success, then the error groups as listed below.
            // Example: 3 Success and 2 ExceedMaxFileSize files give two messages, a Success
            // message for 3 files and an Error message for 2.
            if (countOfSucceed > 0)
            {
                Tuple<String, String> succeed = GetUploadedFileResultMessage(type, AddedFileResult.Success, countOfSucceed);
                // Only the success group uses ResultMessageType.Success. Every other group below
                // is tagged Error.
                resultSummary.UploadedResultMessageList.Add(new FileUploadedResultMessage() { MessageType = ResultMessageType.Success, Message = succeed.Item1, FileNameList = fileNameList_Succeed, AuditingDescription = succeed.Item2 });
            }
            if (countOfExceedMaxTotalFileCount > 0)
            {
                Tuple<String, String> exceedMaxTotalFileCount = GetUploadedFileResultMessage(type, AddedFileResult.ExceedMaxTotalFileCount, countOfExceedMaxTotalFileCount);
                resultSummary.UploadedResultMessageList.Add(new FileUploadedResultMessage() { MessageType = ResultMessageType.Error, Message = exceedMaxTotalFileCount.Item1, FileNameList = fileNameList_ExceedMaxTotalFileCount, AuditingDescription = exceedMaxTotalFileCount.Item2 });
            }
            if (countOfPasrseProfileFailed > 0)
            {
                Tuple<String, String> pasrseProfileFailed = GetUploadedFileResultMessage(type, AddedFileResult.PasrseProfileFailed, countOfPasrseProfileFailed);
                resultSummary.UploadedResultMessageList.Add(new FileUploadedResultMessage() { MessageType = ResultMessageType.Error, Message = pasrseProfileFailed.Item1, FileNameList = fileNameList_PasrseProfileFailed, AuditingDescription = pasrseProfileFailed.Item2 });
            }
            if (countOfValidateParametersFailed > 0)
            {
                Tuple<String, String> validateParametersFailed = GetUploadedFileResultMessage(type, AddedFileResult.ValidateParametersFailed, countOfValidateParametersFailed);
                resultSummary.UploadedResultMessageList.Add(new FileUploadedResultMessage() { MessageType = ResultMessageType.Error, Message = validateParametersFailed.Item1, FileNameList = fileNameList_ValidateParametersFailed, AuditingDescription = validateParametersFailed.Item2 });
            }
            if (countOfValidateSchemaFailed > 0)
            {
                Tuple<String, String> validateSchemaFailed = GetUploadedFileResultMessage(type, AddedFileResult.ValidateSchemaFailed, countOfValidateSchemaFailed);
                resultSummary.UploadedResultMessageList.Add(new FileUploadedResultMessage() { MessageType = ResultMessageType.Error, Message = validateSchemaFailed.Item1, FileNameList = fileNameList_ValidateSchemaFailed, AuditingDescription = validateSchemaFailed.Item2 });
            }
            if (countOfInsertDBFailed > 0)
            {
                Tuple<String, String> insertDBFailed = GetUploadedFileResultMessage(type, AddedFileResult.InsertDBFailed, countOfInsertDBFailed);
                resultSummary.UploadedResultMessageList.Add(new FileUploadedResultMessage() { MessageType = ResultMessageType.Error, Message = insertDBFailed.Item1, FileNameList = fileNameList_InsertDBFailed, AuditingDescription = insertDBFailed.Item2 });
            }
            if (countOfExceedMaxSizeSingleFile > 0)
            {
                Tuple<String, String> exceedMaxSizeAFile = GetUploadedFileResultMessage(type, AddedFileResult.ExceedMaxFileSize, countOfExceedMaxSizeSingleFile);
                resultSummary.UploadedResultMessageList.Add(new FileUploadedResultMessage() { MessageType = ResultMessageType.Error, Message = exceedMaxSizeAFile.Item1, FileNameList = fileNameList_ExceedMaxSizeSingleFile, AuditingDescription = exceedMaxSizeAFile.Item2 });
            }
            if (countOfUnknownError > 0)
            {
                Tuple<String, String> unknownError = GetUploadedFileResultMessage(type, AddedFileResult.UnknownError, countOfUnknownError);
                resultSummary.UploadedResultMessageList.Add(new FileUploadedResultMessage() { MessageType = ResultMessageType.Error, Message = unknownError.Item1, FileNameList = fileNameList_UnknownError, AuditingDescription = unknownError.Item2 });
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function, UploadedResultMessageList = {2}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name,
                JsonConvert.SerializeObject(resultSummary.UploadedResultMessageList));

            return resultSummary;
        }

        /// <summary>
        /// Joins the grouped results into one audit string, ordered by the numeric MessageType
        /// value from highest to lowest. OrderByDescending is stable, so groups with the same type
        /// keep their order. A null or empty list gives "".
        /// </summary>
        public String GetUploadedDetailAuditingMessage(List<FileUploadedResultMessage> uploadedResultMessageList)
        {
            StringBuilder sb = new StringBuilder();
            if (uploadedResultMessageList != null && uploadedResultMessageList.Count > 0)
            {
                foreach (FileUploadedResultMessage resultMessage in uploadedResultMessageList.OrderByDescending(i => (int)i.MessageType).ToList())
                {
                    // Each group becomes its description followed by its quoted file names. For
                    // example, desc with files a.ioc and b.ioc gives desc ("a.ioc", "b.ioc"); with
                    // a trailing space.
                    sb.AppendFormat("{0} (\"{1}\"); ", resultMessage.AuditingDescription, String.Join("\", \"", resultMessage.FileNameList.ToArray()));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Lists only the files whose deletion succeeded, quoted and comma-separated with a
        /// trailing "; ". For example, x and y give "x", "y"; and the result is "" if none
        /// succeeded.
        /// </summary>
        public String GetDeletedDetailAuditingMessage(List<FileDeletedReponse> deletedResultList)
        {
            StringBuilder sb = new StringBuilder();
            List<String> fileNameList = new List<String>();
            foreach (FileDeletedReponse fileInfo in deletedResultList)
            {
                if (fileInfo.DeletedStatus == DeletedFileResult.Success)
                {
                    fileNameList.Add(fileInfo.FileName);
                }
            }
            if (fileNameList.Count > 0)
            {
                sb.AppendFormat("\"{0}\"; ", String.Join("\", \"", fileNameList));
            }
            return sb.ToString();
        }
    }
}
