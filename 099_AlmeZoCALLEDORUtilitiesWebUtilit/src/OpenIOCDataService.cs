/*
 * Serves REST requests for OpenIOC indicator files: listing the filing cabinet, downloading one
 * file, uploading, deleting, and mapping files to their extracted UDSO IDs. Each public method
 * takes the raw request string, validates it into a parameter model, and creates a fresh
 * OpenIOCFile accessor on the db_CMConnectionString connection for that one call. The accessor's
 * result or an error code is wrapped in a RestfulResponseHelperService, and its Response is
 * returned. SqlException maps to DBError, other exceptions to InternalError, and failed validation
 * to RequireFormatCorrect. Upload and delete go through base-class helpers that also write an
 * audit log entry on every outcome.
 */
using log4net;
using System;

using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Services;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.CommandSharedComponent;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Bussiness;
using IOCFileType = AlmeZo.TMCM.Utilities.WebUtilities.IOCFileType;
using AlmeZo.CALLEDOR.Utilities.Web;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIIOCsUtility
{
    /// <summary>
    /// Holds no per-request state; fields are fixed at construction, and the user comes from the
    /// base class, so one instance can serve several calls for the same user.
    /// </summary>
    public class OpenIOCDataService : IOCDataService
    {
        /// <summary>
        /// One logger for the type, used for enter and leave tracing and for error details in every
        /// method.
        /// </summary>
        private readonly ILog m_Logger = LogManager.GetLogger(typeof(OpenIOCDataService));
        /// <summary>
        /// Passed to the base-class audit and consolidation helpers, so that audit text and upload
        /// summaries are produced for the OpenIOC file type.
        /// </summary>
        private readonly IOCFileType m_FileType = IOCFileType.OpenIOC;
        /// <summary>
        /// Filled once by the constructor from the IOCFileType mapping table.
        /// </summary>
        private readonly string m_IOCFileTypeDisplayName = string.Empty;

        /// <summary>
        /// The user handed to the base constructor is read back as m_User in UploadFiles, where it
        /// stamps the uploader name and origin on each file.
        /// </summary>
        public OpenIOCDataService(CALLEDOR_MembershipUser user)
            : base(user)
        {
            // The enum value is cast to its integer and used as the mapping ID within the
            // "IOCFileType" category.
            m_IOCFileTypeDisplayName = GetDisplayNameByIDMappingID((int)m_FileType, "IOCFileType");
        }

        /// <summary>
        /// Read-only listing. No audit entry is written, and the database is not touched when the
        /// request fails validation.
        /// </summary>
        public ResponseEntity GetFilingCabinet(string httpRequestParam)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            RestfulResponseHelperService responsehelper = new RestfulResponseHelperService();
            FilingCabinetParam filingCabinetParam = null;
            ModelComponent modelComponent = new ModelComponent();
            // On failure, filingCabinetParam is left unusable and the request is answered with
            // RequireFormatCorrect.
            if (modelComponent.TryValidate<FilingCabinetParam>(httpRequestParam, out filingCabinetParam))
            {
                OpenIOCFile openiocFileModuleAccessor = new OpenIOCFile(new WebConnectionStrings("db_CMConnectionString").GetConnectionString());
                try
                {
                    // Flattens the hash ID list into one comma-separated string, for example
                    // ["a1","b2"] becomes "a1,b2". This is done before the parameter is logged and
                    // handed to the accessor. A null list makes string.Join throw, and the general
                    // catch reports that as InternalError.
                    filingCabinetParam.FileHashIDs = string.Join(",", filingCabinetParam.FileHashIDList);
                    m_Logger.DebugFormat("__{0}__: {1}: filingCabinetParam={2}",
                        GetType().Name,
                        System.Reflection.MethodBase.GetCurrentMethod().Name,
                        CommonFunctionHelper.Obj2Json(filingCabinetParam));
                    // Whatever the accessor returns is passed through unchanged as the response
                    // data.
                    FilingCabinetResponse filingCabinetResponse = openiocFileModuleAccessor.GetFilingCabinet(filingCabinetParam);
                    responsehelper.CreateResponseData(filingCabinetResponse);
                }
                catch (SqlException sqlEx)
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: SqlException={2}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, sqlEx.ToString());
                    // Error responses carry no data, only the error code.
                    responsehelper.CreateResponseData(null, new RestfulInnerExceptionService(GeneralError.DBError));
                }
                catch (Exception ex)
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: Exception={2}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                    responsehelper.CreateResponseData(null, new RestfulInnerExceptionService(GeneralError.InternalError));
                }
            }
            else
            {
                responsehelper.CreateResponseData(null, new RestfulInnerExceptionService(GeneralError.RequireFormatCorrect));
            }
            // Reached on every path, because both catch blocks turn exceptions into error
            // responses instead of rethrowing.
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return responsehelper.Response;
        }

        /// <summary>
        /// Returns one file's name and content for a single FileHashID. Like the listing, it writes
        /// no audit entry.
        /// </summary>
        public ResponseEntity DownloadFile(string httpRequestParam)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            RestfulResponseHelperService responsehelper = new RestfulResponseHelperService();
            FileDownloadedParam fileDownloadedParam = null;
            ModelComponent modelComponent = new ModelComponent();
            if (modelComponent.TryValidate<FileDownloadedParam>(httpRequestParam, out fileDownloadedParam))
            {
                OpenIOCFile openiocFileModuleAccessor = new OpenIOCFile(new WebConnectionStrings("db_CMConnectionString").GetConnectionString());
                try
                {
                    m_Logger.DebugFormat("__{0}__: {1}: fileDownloadedParam.FileHashID={2}",
                        GetType().Name,
                        System.Reflection.MethodBase.GetCurrentMethod().Name,
                        fileDownloadedParam.FileHashID);

                    // If the accessor returns null for an unknown hash, the property reads below
                    // throw, and the general catch reports InternalError.
                    IOCFile openIOCfileInfo = openiocFileModuleAccessor.GetFile(fileDownloadedParam.FileHashID);
                    FileDownloadedReponse fileinfo = new FileDownloadedReponse();
                    fileinfo.FileName = openIOCfileInfo.FileName;
                    // The content is copied as is into FileContent_BASE64; no encoding is applied
                    // here.
                    fileinfo.FileContent_BASE64 = openIOCfileInfo.FileContent;
                    responsehelper.CreateResponseData(fileinfo);
                }
                catch (SqlException sqlEx)
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: SqlException={2}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, sqlEx.ToString());
                    responsehelper.CreateResponseData(null, new RestfulInnerExceptionService(GeneralError.DBError));
                }
                catch (Exception ex)
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: Exception={2}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                    responsehelper.CreateResponseData(null, new RestfulInnerExceptionService(GeneralError.InternalError));
                }
            }
            else
            {
                responsehelper.CreateResponseData(null, new RestfulInnerExceptionService(GeneralError.RequireFormatCorrect));
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return responsehelper.Response;
        }

        /// <summary>
        /// Unlike the read methods, validation runs inside the try, so an exception thrown while
        /// parsing the request still produces an audited error response. Every path assigns
        /// responsehelper through CreateResponseDataWithAuditingLog, so each upload attempt leaves
        /// one audit record.
        /// </summary>
        public ResponseEntity UploadFiles(string httpRequestParam)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            // The audit event is fixed for all branches; the later literals repeat the same value.
            enAuditEventID auditEvt = enAuditEventID.IOC_File_uploaded;
            RestfulResponseHelperService responsehelper;
            List<FileParam> fileParamList;

            try
            {
                // Base-class validation that produces the list of files to add; a false result
                // falls to the RequireFormatCorrect branch.
                if (TryValidateFileUploadedParam(httpRequestParam, out fileParamList))
                {
                    FileUploadedListParam openIOCfileparamList = new FileUploadedListParam();
                    OpenIOCFile openIOCModuleAccessor = new OpenIOCFile(new WebConnectionStrings("db_CMConnectionString").GetConnectionString());
                    openIOCfileparamList.FileUploadedList = fileParamList;
                    // Stamps each file before it is stored, so the accessor records who uploaded
                    // it and through which channel.
                    foreach (FileParam fileParam in openIOCfileparamList.FileUploadedList)
                    {
                        fileParam.UploadedBy = m_User.UserName;
                        // Users who come from UniformAccount are tagged
                        // RequestFrom.UniformAccount; any other origin is tagged RestfulAPI.
                        fileParam.UploadedFrom = m_User.From == UserFrom.UniformAccount ? RequestFrom.UniformAccount : RequestFrom.RestfulAPI;
                    }

                    // Returns one result per file, and ConsolidateUploadedResult turns those
                    // results into per-file statuses plus the messages used in the audit detail.
                    List<FileUploadedReponse> uploadedResultInfoList = openIOCModuleAccessor.AddFiles(openIOCfileparamList.FileUploadedList);
                    FileUploadedResulSummaryResponse uploadedResultInfoSummaryList = ConsolidateUploadedResult(m_FileType, uploadedResultInfoList);

                    // The outcome is chosen from the per-file statuses. For example, three files
                    // with two Success and one other status give 206 PartialContent; three Success
                    // give the default status; none Success, which includes an empty list, gives
                    // NoFilesAdded.
                    if (uploadedResultInfoSummaryList.UploadedResultInfoList.Any(x => x.UploadedStatus == AddedFileResult.Success))
                    {
                        System.Net.HttpStatusCode httpStatus = System.Net.HttpStatusCode.OK;
                        if (uploadedResultInfoSummaryList.UploadedResultInfoList.Any(x => x.UploadedStatus != AddedFileResult.Success))
                        {
                            // Mixed results are audited as Unsuccessful, while the first audit
                            // sentence is built with PartiallySuccessful.
                            httpStatus = System.Net.HttpStatusCode.PartialContent;
                            responsehelper = CreateResponseDataWithAuditingLog(OperationStatus.Unsuccessful,
                                           auditEvt,
                                           new string[]{Get1stSentence4AuditingDescription(m_FileType, OperationStatus.PartiallySuccessful, auditEvt),
                                        GetUploadedDetailAuditingMessage(uploadedResultInfoSummaryList.UploadedResultMessageList)},
                            uploadedResultInfoSummaryList, null);
                            // Set after the helper has built the response, so it overrides
                            // whatever status the helper chose.
                            responsehelper.Response.HttpStatus = httpStatus;
                        }
                        else
                        {
                            // All files succeeded: the audit is Successful and the HTTP status is
                            // left as the helper set it.
                            responsehelper = CreateResponseDataWithAuditingLog(OperationStatus.Successful,
                                           auditEvt,
                                           new string[]{Get1stSentence4AuditingDescription(m_FileType, OperationStatus.Successful, auditEvt),
                                GetUploadedDetailAuditingMessage(uploadedResultInfoSummaryList.UploadedResultMessageList)},
                                 uploadedResultInfoSummaryList, null);
                        }
                    }
                    else
                    {
                        // The summary is still returned as data alongside the NoFilesAdded error,
                        // so callers can see why each file failed.
                        responsehelper = CreateResponseDataWithAuditingLog(OperationStatus.Unsuccessful,
                                      enAuditEventID.IOC_File_uploaded,
                                      new string[]{Get1stSentence4AuditingDescription(m_FileType, OperationStatus.Unsuccessful, auditEvt),
                                GetUploadedDetailAuditingMessage(uploadedResultInfoSummaryList.UploadedResultMessageList)},
                            uploadedResultInfoSummaryList,
                            new RestfulInnerExceptionService(GeneralError.NoFilesAdded));
                    }
                }
                else
                {
                    // Validation failure: the audit record has only the first sentence, because
                    // there are no per-file messages.
                    responsehelper = CreateResponseDataWithAuditingLog(OperationStatus.Unsuccessful,
                                      enAuditEventID.IOC_File_uploaded,
                                      new string[]{Get1stSentence4AuditingDescription(m_FileType, OperationStatus.Unsuccessful, auditEvt)},
                                         null,
                                         new RestfulInnerExceptionService(GeneralError.RequireFormatCorrect));
                }
            }
            catch (SqlException sqlEx)
            {
                // Database and general failures are audited the same way as a validation failure,
                // differing only in the error code.
                m_Logger.ErrorFormat("__{0}__: {1}: SqlException={2}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, sqlEx.ToString());
                responsehelper = CreateResponseDataWithAuditingLog(OperationStatus.Unsuccessful,
                                      enAuditEventID.IOC_File_uploaded,
                                      new string[]{Get1stSentence4AuditingDescription(m_FileType, OperationStatus.Unsuccessful, auditEvt)},
                                     null,
                                     new RestfulInnerExceptionService(GeneralError.DBError));
            }
            catch (Exception ex)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: Exception={2}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                responsehelper = CreateResponseDataWithAuditingLog(OperationStatus.Unsuccessful,
                                      enAuditEventID.IOC_File_uploaded,
                                      new string[]{Get1stSentence4AuditingDescription(m_FileType, OperationStatus.Unsuccessful, auditEvt)},
                                         null,
                                         new RestfulInnerExceptionService(GeneralError.InternalError));
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return responsehelper.Response;
        }

        /// <summary>
        /// Validation runs before the try here, but every branch still goes through the auditing
        /// helper, so each delete request is audited once.
        /// </summary>
        public ResponseEntity DeleteFiles(string httpRequestParam)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            enAuditEventID auditEvt = enAuditEventID.IOC_File_deleted;
            RestfulResponseHelperService responsehelper;
            FileHashIDListParam fileHashIDListParam = null;

            // Base-class validation of the hash ID list; on failure no accessor is created.
            if (TryValidateFileDeletedParam(httpRequestParam, out fileHashIDListParam))
            {
                OpenIOCFile openIOCModuleAccessor = new OpenIOCFile(new WebConnectionStrings("db_CMConnectionString").GetConnectionString());
                try
                {
                    // The accessor receives a List copy of the requested hash IDs and returns one
                    // result per deletion.
                    List<FileDeletedReponse> deletedResultInfoList = openIOCModuleAccessor.DeleteFiles(fileHashIDListParam.FileHashIDList.ToList());
                    // Audited as Successful whenever the accessor call returns, whatever the
                    // individual results are. The per-file outcomes appear only in the detail
                    // sentence and in the returned data.
                    responsehelper = CreateResponseDataWithAuditingLog(OperationStatus.Successful,
                                   enAuditEventID.IOC_File_deleted,
                                   new string[]{Get1stSentence4AuditingDescription(m_FileType, OperationStatus.Successful, auditEvt),
                                        GetDeletedDetailAuditingMessage(deletedResultInfoList)},
                         deletedResultInfoList, null);
                }
                catch (SqlException sqlEx)
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: SqlException={2}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, sqlEx.ToString());
                    responsehelper = CreateResponseDataWithAuditingLog(OperationStatus.Unsuccessful,
                                      enAuditEventID.IOC_File_deleted,
                                      new string[]{Get1stSentence4AuditingDescription(m_FileType, OperationStatus.Unsuccessful, auditEvt)},
                                     null,
                                    new RestfulInnerExceptionService(GeneralError.DBError));
                }
                catch (Exception ex)
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: Exception={2}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                    responsehelper = CreateResponseDataWithAuditingLog(OperationStatus.Unsuccessful,
                                      enAuditEventID.IOC_File_deleted,
                                      new string[]{Get1stSentence4AuditingDescription(m_FileType, OperationStatus.Unsuccessful, auditEvt)},
                                         null,
                                     new RestfulInnerExceptionService(GeneralError.InternalError));
                }
            }
            else
            {
                responsehelper = CreateResponseDataWithAuditingLog(OperationStatus.Unsuccessful,
                                      enAuditEventID.IOC_File_deleted,
                                      new string[]{Get1stSentence4AuditingDescription(m_FileType, OperationStatus.Unsuccessful, auditEvt)},
                                     null,
                                     new RestfulInnerExceptionService(GeneralError.RequireFormatCorrect));
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return responsehelper.Response;
        }

        /// <summary>
        /// Returns, for each requested FileHashID, the UDSO IDs extracted from that file. It writes
        /// no audit entry.
        /// </summary>
        public ResponseEntity GetFileExtractingInfos(string httpRequestParam)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            RestfulResponseHelperService responsehelper = new RestfulResponseHelperService();
            FileHashIDListParam fileHashIDListParam = null;
            ModelComponent modelComponent = new ModelComponent();
            if (modelComponent.TryValidate<FileHashIDListParam>(httpRequestParam, out fileHashIDListParam))
            {
                OpenIOCFile openiocFileModuleAccessor = new OpenIOCFile(new WebConnectionStrings("db_CMConnectionString").GetConnectionString());
                try
                {
                    // Yields flat rows of one FileHashID and one UDSOID each, which the loops
                    // below group by hash.
                    List<FileExtractingInfo> fileExtractingInfos = openiocFileModuleAccessor.GetFileExtractingInfos(fileHashIDListParam.FileHashIDList);

                    m_Logger.DebugFormat("__{0}__: {1}: fileExtractingInfos={2}",
                        GetType().Name,
                        System.Reflection.MethodBase.GetCurrentMethod().Name,
                        CommonFunctionHelper.Obj2Json(fileExtractingInfos));

                    // Pre-filling one entry per requested hash, in request order, makes hashes
                    // with no rows still appear with an empty UDSOIDList.
                    List<FileExtractingInfoReponse> fileExtractingInfosResponse = new List<FileExtractingInfoReponse>();
                    foreach (string fileHashID in fileHashIDListParam.FileHashIDList)
                    {
                        fileExtractingInfosResponse.Add(new FileExtractingInfoReponse { FileHashID = fileHashID, UDSOIDList = new List<string>() });
                    }
                    // For example, a request for [h1,h2] with rows (h1,u1) and (h1,u2) yields
                    // h1:[u1,u2] and h2:[].
                    foreach (FileExtractingInfo info in fileExtractingInfos)
                    {
                        m_Logger.DebugFormat("__{0}__: {1}: info.FileHashID={2}",
                            GetType().Name,
                            System.Reflection.MethodBase.GetCurrentMethod().Name,
                            info.FileHashID);
                        // FindIndex returns the first match. If a hash is requested twice, only
                        // its first entry receives the IDs; a row whose hash was not requested
                        // gets -1 and is dropped. Each lookup scans the list, so the cost grows
                        // with rows times requested hashes.
                        int index =
                            fileExtractingInfosResponse.FindIndex(x => (x.FileHashID == info.FileHashID));
                        m_Logger.DebugFormat("__{0}__: {1}: index={2}",
                        GetType().Name,
                        System.Reflection.MethodBase.GetCurrentMethod().Name,
                        index);

                        if (index > -1)  //如果找到，添加UDSOID
                        {
                            fileExtractingInfosResponse[index].UDSOIDList.Add(info.UDSOID);
                        }
                    }

                    m_Logger.DebugFormat("__{0}__: {1}: fileExtractingInfosResponse={2}",
                        GetType().Name,
                        System.Reflection.MethodBase.GetCurrentMethod().Name,
                        CommonFunctionHelper.Obj2Json(fileExtractingInfosResponse));

                    // The grouped list is returned even when every UDSOIDList is empty.
                    responsehelper.CreateResponseData(fileExtractingInfosResponse);
                }
                catch (SqlException sqlEx)
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: SqlException={2}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, sqlEx.ToString());
                    responsehelper.CreateResponseData(null, new RestfulInnerExceptionService(GeneralError.DBError));
                }
                catch (Exception ex)
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: Exception={2}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                    responsehelper.CreateResponseData(null, new RestfulInnerExceptionService(GeneralError.InternalError));
                }
            }
            else
            {
                responsehelper.CreateResponseData(null, new RestfulInnerExceptionService(GeneralError.RequireFormatCorrect));
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return responsehelper.Response;
        }


    }
}
