/*
 * Serves REST requests for YARA indicator files: listing the filing cabinet, downloading one file,
 * uploading a batch and deleting a batch. Each public method takes the raw request string,
 * validates it into a parameter model, opens a YARAFile accessor on the "db_CMConnectionString"
 * connection and wraps either the result or a GeneralError code in a RestfulResponseHelperService,
 * whose Response is returned. Listing and downloading build responses directly, while upload and
 * delete go through CreateResponseDataWithAuditingLog, so those outcomes are also written to the
 * audit log. Exceptions raised inside each try block are logged and turned into error codes:
 * SqlException becomes FailedtoAccessDatabase and anything else becomes InternalServerError. The
 * file type is fixed to YARA, and m_User from the base class supplies the uploader identity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using log4net;
using Newtonsoft.Json;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Bussiness;
using IOCFileType = AlmeZo.TMCM.Utilities.WebUtilities.IOCFileType;
using AlmeZo.CALLEDOR.Utilities.Web;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Services;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIIOCsUtility
{
    /// <summary>
    /// YARA-specific request handler on top of IOCDataService, whose members (m_User, the auditing
    /// helpers, the validators and the result consolidation) do the shared work.
    /// </summary>
    public class YARADataService : IOCDataService
    {
        private readonly ILog m_Logger = LogManager.GetLogger(typeof(YARADataService));
        /// <summary>
        /// Passed to every audit description and to ConsolidateUploadedResult, so all messages from
        /// this class are tagged as YARA.
        /// </summary>
        private readonly IOCFileType m_FileType = IOCFileType.YARA;
        /// <summary>
        /// Filled once by the constructor from the ID mapping table and not changed afterwards.
        /// </summary>
        private readonly string m_IOCFileTypeDisplayName = string.Empty;

        public YARADataService(CALLEDOR_MembershipUser user) : base(user)
        {
            // m_FileType already holds YARA here because field initializers run before the base
            // constructor. Its integer value is looked up under the "IOCFileType" mapping
            // category.
            this.m_IOCFileTypeDisplayName = GetDisplayNameByIDMappingID((int)m_FileType, "IOCFileType");
        }

        public ResponseEntity GetFilingCabinet(string httpRequestParam)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            // The helper collects either data or an error through CreateResponseData, and its
            // Response property is what the caller gets back.
            RestfulResponseHelperService restfulResponseHelperService = new RestfulResponseHelperService();

            FilingCabinetParam filingCabinetParam = null;
            ModelComponent parameterModelToValidate = new ModelComponent();
            // Validation and the two constructors below sit outside the try block, so an exception
            // from them is not turned into an error response by this method.
            if (parameterModelToValidate.TryValidate<FilingCabinetParam>(httpRequestParam, out filingCabinetParam))
            {
                WebConnectionStrings calledorWebConnectionStrings = new WebConnectionStrings("db_CMConnectionString");
                YARAFile iocdb = new YARAFile(calledorWebConnectionStrings.GetConnectionString());

                try
                {
                    // The list is flattened into the comma-separated string the data layer reads;
                    // for example, ["a1","b2"] becomes "a1,b2". A null list makes string.Join
                    // throw, which lands in the general catch and returns InternalServerError.
                    filingCabinetParam.FileHashIDs = string.Join(",", filingCabinetParam.FileHashIDList);
                    FilingCabinetResponse filingCabinetResponse = iocdb.GetFilingCabinet(filingCabinetParam);
                    // On success the error argument is null; each catch below passes null data and
                    // an error instead, so only one of the two is ever set.
                    restfulResponseHelperService.CreateResponseData(filingCabinetResponse, null);
                }
                catch (System.Data.SqlClient.SqlException sqlException)
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: SqlException={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, sqlException.ToString());
                    restfulResponseHelperService.CreateResponseData(null, new RestfulInnerExceptionService(GeneralError.FailedtoAccessDatabase));
                }
                catch (Exception exception)
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: Exception={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, exception.ToString());
                    restfulResponseHelperService.CreateResponseData(null, new RestfulInnerExceptionService(GeneralError.InternalServerError));
                }
            }
            else
            {
                // The request string did not validate, so the database is not touched.
                restfulResponseHelperService.CreateResponseData(null, new RestfulInnerExceptionService(GeneralError.InvalidParameter));
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            // Every branch above has called CreateResponseData exactly once before this point.
            return restfulResponseHelperService.Response;
        }

        public ResponseEntity DownloadFile(string httpRequestParam)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            RestfulResponseHelperService restfulResponseHelperService = new RestfulResponseHelperService();

            FileDownloadedParam fileDownloadedParam = null;
            ModelComponent parameterModelToValidate = new ModelComponent();
            // Same pattern as GetFilingCabinet: an invalid request returns InvalidParameter
            // without any database access.
            if (parameterModelToValidate.TryValidate<FileDownloadedParam>(httpRequestParam, out fileDownloadedParam))
            {
                WebConnectionStrings calledorWebConnectionStrings = new WebConnectionStrings("db_CMConnectionString");
                YARAFile iocdb = new YARAFile(calledorWebConnectionStrings.GetConnectionString());

                try
                {
                    // If GetFile returns null, reading FileName below throws a
                    // NullReferenceException, which the general catch turns into
                    // InternalServerError.
                    IOCFile iocFile = iocdb.GetFile(fileDownloadedParam.FileHashID);
                    // The stored content is copied as-is into FileContent_BASE64; no encoding or
                    // decoding happens in this method.
                    FileDownloadedReponse fileDownloadedReponse = new FileDownloadedReponse()
                    {
                        FileName = iocFile.FileName,
                        FileContent_BASE64 = iocFile.FileContent
                    };
                    restfulResponseHelperService.CreateResponseData(fileDownloadedReponse, null);
                }
                catch (System.Data.SqlClient.SqlException sqlException)
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: SqlException={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, sqlException.ToString());
                    restfulResponseHelperService.CreateResponseData(null, new RestfulInnerExceptionService(GeneralError.FailedtoAccessDatabase));
                }
                catch (Exception exception)
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: Exception={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, exception.ToString());
                    restfulResponseHelperService.CreateResponseData(null, new RestfulInnerExceptionService(GeneralError.InternalServerError));
                }
            }
            else
            {
                restfulResponseHelperService.CreateResponseData(null, new RestfulInnerExceptionService(GeneralError.InvalidParameter));
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            return restfulResponseHelperService.Response;
        }

        public ResponseEntity UploadFiles(string httpRequestParam)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            enAuditEventID auditEventID = enAuditEventID.IOC_FileUploadedEvent;
            // Starts as null and is assigned on every path, including both catches, before
            // Response is read at the end.
            RestfulResponseHelperService restfulResponseHelperService = null;
            List<FileParam> updateFiles = null;
            try
            {
                // Unlike the other methods, validation runs inside the try, so an exception thrown
                // while parsing the upload is also logged and answered with an error.
                if (TryValidateFileUploadedParam(httpRequestParam, out updateFiles))
                {
                    FileUploadedListParam fileUploadedListParam = new FileUploadedListParam();
                    WebConnectionStrings calledorWebConnectionStrings = new WebConnectionStrings("db_CMConnectionString");
                    YARAFile iocdb = new YARAFile(calledorWebConnectionStrings.GetConnectionString());
                    fileUploadedListParam.FileUploadedList = updateFiles;
                    // Each file is stamped with the current user and an origin before saving:
                    // ConnectSite users are recorded as UI uploads, and every other origin is
                    // recorded as CLI.
                    foreach(FileParam fileParam in fileUploadedListParam.FileUploadedList)
                    {
                        fileParam.UploadedBy = m_User.UserName;
                        fileParam.UploadedFrom = m_User.From == UserFrom.ConnectSite ? RequestFrom.UI_IOCs_FilingCabinet : RequestFrom.CLI_IOCs_FilingCabinet;
                    }
                    // AddFiles returns per-file results, and ConsolidateUploadedResult turns them
                    // into a status list plus the message list used in the audit detail.
                    FileUploadedResulSummaryResponse fileUploadedResulSummaryResponse = ConsolidateUploadedResult(m_FileType, iocdb.AddFiles(fileUploadedListParam.FileUploadedList));
                    // There are three outcomes. If every file succeeds, the response is a plain
                    // success. If some succeed and some fail, it is HTTP 206. If none succeed,
                    // including an empty list, it is an error. For example, with three files of
                    // which two are added, the branch at 131 is taken.
                    if (fileUploadedResulSummaryResponse.UploadedResultInfoList.Exists(x => x.UploadedStatus == AddedFileResult.Success))
                    {
                        HttpStatusCode httpCode = HttpStatusCode.OK;
                        if (fileUploadedResulSummaryResponse.UploadedResultInfoList.Exists(x => x.UploadedStatus != AddedFileResult.Success))
                        {
                            httpCode = HttpStatusCode.PartialContent;
                            // A partial upload is audited with OperationStatus.Failure, but its
                            // description sentence is built with OperationStatus.Partial, and the
                            // full summary is still returned as data.
                            restfulResponseHelperService = CreateResponseDataWithAuditingLog(OperationStatus.Failure, auditEventID, new string[] { Get1stSentence4AuditingDescription(m_FileType, OperationStatus.Partial, auditEventID), GetUploadedDetailAuditingMessage(fileUploadedResulSummaryResponse.UploadedResultMessageList) }, fileUploadedResulSummaryResponse);
                            // The status is set on the response after the helper has built it, so
                            // this overrides whatever HTTP status the helper chose.
                            restfulResponseHelperService.Response.HttpStatus = httpCode;
                        }
                        else
                        {
                            restfulResponseHelperService = CreateResponseDataWithAuditingLog(OperationStatus.Success, auditEventID, new string[] { Get1stSentence4AuditingDescription(m_FileType, OperationStatus.Success, auditEventID), GetUploadedDetailAuditingMessage(fileUploadedResulSummaryResponse.UploadedResultMessageList) }, fileUploadedResulSummaryResponse);
                        }
                    }
                    else
                    {
                        // No file was added, so the summary is returned together with
                        // ConnectSiteIOCsNoFilesAdded, letting the caller see why each file was
                        // rejected.
                        restfulResponseHelperService = CreateResponseDataWithAuditingLog(OperationStatus.Failure, auditEventID, new string[] { Get1stSentence4AuditingDescription(m_FileType, OperationStatus.Failure, auditEventID), GetUploadedDetailAuditingMessage(fileUploadedResulSummaryResponse.UploadedResultMessageList) },  fileUploadedResulSummaryResponse, new RestfulInnerExceptionService(GeneralError.ConnectSiteIOCsNoFilesAdded));
                    }
                }
                else
                {
                    // The audit entry has only the first sentence because there are no per-file
                    // results to describe.
                    restfulResponseHelperService = CreateResponseDataWithAuditingLog(OperationStatus.Failure, auditEventID, new string[] { Get1stSentence4AuditingDescription(m_FileType, OperationStatus.Failure, auditEventID) }, 
                                                                                        null, new RestfulInnerExceptionService(GeneralError.InvalidParameter));
                }
            }
            // Catch sql connection exception   
            catch (System.Data.SqlClient.SqlException sqlException)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: SqlException={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, sqlException.ToString());
                // Database failures are still audited as failed uploads, with no data attached.
                restfulResponseHelperService = CreateResponseDataWithAuditingLog(OperationStatus.Failure, auditEventID, new string[] { Get1stSentence4AuditingDescription(m_FileType, OperationStatus.Failure, auditEventID) }, 
                                                                                    null, new RestfulInnerExceptionService(GeneralError.FailedtoAccessDatabase));
            }
            catch (Exception exception)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: Exception={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, exception.ToString());
                restfulResponseHelperService = CreateResponseDataWithAuditingLog(OperationStatus.Failure, auditEventID, new string[] { Get1stSentence4AuditingDescription(m_FileType, OperationStatus.Failure, auditEventID) }, 
                                                                                    null, new RestfulInnerExceptionService(GeneralError.InternalServerError));
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            return restfulResponseHelperService.Response;
        }
       
        public ResponseEntity DeleteFiles(string httpRequestParam)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            enAuditEventID auditEventID = enAuditEventID.IOC_FileDeletedEvent;

            RestfulResponseHelperService restfulResponseHelperService = null;
            FileHashIDListParam fileHashIDListParam = null;
            // Validation happens before the try here, so an exception thrown while validating is
            // not caught by this method.
            if (TryValidateFileDeletedParam(httpRequestParam, out fileHashIDListParam))
            {
                WebConnectionStrings calledorWebConnectionStrings = new WebConnectionStrings("db_CMConnectionString");
                YARAFile iocdb = new YARAFile(calledorWebConnectionStrings.GetConnectionString());

                try
                {
                    // The result is audited as Success whenever DeleteFiles returns without
                    // throwing. The per-file responses are passed both to the audit detail message
                    // and to the response data.
                    List<FileDeletedReponse> fileDeletedReponseList = iocdb.DeleteFiles(fileHashIDListParam.FileHashIDList.ToList<string>());
                    restfulResponseHelperService = CreateResponseDataWithAuditingLog(OperationStatus.Success, auditEventID, new string[] { Get1stSentence4AuditingDescription(m_FileType, OperationStatus.Success, auditEventID), GetDeletedDetailAuditingMessage(fileDeletedReponseList) }, fileDeletedReponseList);
                }
                catch (System.Data.SqlClient.SqlException sqlException)
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: SqlException={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, sqlException.ToString());
                    restfulResponseHelperService = CreateResponseDataWithAuditingLog(OperationStatus.Failure, auditEventID, new string[] { Get1stSentence4AuditingDescription(m_FileType, OperationStatus.Failure, auditEventID) }, 
                                                                                    null, new RestfulInnerExceptionService(GeneralError.FailedtoAccessDatabase));
                }
                catch (Exception exception)
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: Exception={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, exception.ToString());
                    restfulResponseHelperService = CreateResponseDataWithAuditingLog(OperationStatus.Failure, auditEventID, new string[] { Get1stSentence4AuditingDescription(m_FileType, OperationStatus.Failure, auditEventID) }, 
                                                                                    null, new RestfulInnerExceptionService(GeneralError.InternalServerError));
                }
            }
            else
            {
                // An invalid delete request is still audited, using only the failure description
                // sentence.
                restfulResponseHelperService = CreateResponseDataWithAuditingLog(OperationStatus.Failure, auditEventID, new string[] { Get1stSentence4AuditingDescription(m_FileType, OperationStatus.Failure, auditEventID) }, 
                                                                                null, new RestfulInnerExceptionService(GeneralError.InvalidParameter));
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            return restfulResponseHelperService.Response;
        }
    }
}
