/*
 * Serves the STIX-file operations of a web API: listing a filing cabinet, downloading one file,
 * uploading files, deleting files and looking up extracting infos per file hash. Each public
 * method takes the raw request parameter string and validates it into a typed parameter object. It
 * then builds a STIXFile on the "db_CMConnectionString" connection string and puts the result or a
 * GeneralError code into a RestfulResponseHelperService, whose Response is returned. The read-only
 * methods fill the helper directly. Upload and delete build it through
 * CreateResponseDataWithAuditingLog, so each outcome, including bad parameters, also carries an
 * audit event and description. SqlException and all other exceptions are caught separately, logged
 * with the class and method name, and mapped to SqlException_Fail or UnknownInternalError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Web.Security;

using log4net;

using IOCFileType = AlmeZo.TMCM.Utilities.WebUtilities.IOCFileType;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Bussiness;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Services;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness;
using AlmeZo.CALLEDOR.Utilities.Web;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIIOCsUtility
{
    /// <summary>
    /// Request handler for STIX files, built on IOCDataService, which supplies the current user,
    /// parameter validators and audit-aware response builders used below.
    /// </summary>
    public class STIXDataService : IOCDataService
    {
        #region Class Member Declaration

        /// <summary>
        /// One logger per class; every public method writes an Enter and Leave debug pair around
        /// its work and an error entry for each caught exception.
        /// </summary>
        private readonly ILog m_Logger = LogManager.GetLogger(typeof(STIXDataService));
        /// <summary>
        /// Fixed to STIXV1 and passed into result consolidation and audit description builders, so
        /// every audit text produced here is tied to this file type.
        /// </summary>
        private readonly IOCFileType m_FileType = IOCFileType.STIXV1;

        /// <summary>
        /// Readonly and assigned only in the constructor, so it holds the same lookup result for
        /// the life of the instance.
        /// </summary>
        private readonly string m_IOCFileTypeDisplayName = string.Empty;

        #endregion

        #region Constructors

        public STIXDataService(TMCM_MembershipUser user) : base(user)
        {
            // The enum is cast to its integer value and looked up under the "IOCFileType" category
            // through the base class mapping.
            m_IOCFileTypeDisplayName = GetDisplayNameByIDMappingID((Int32)m_FileType, "IOCFileType");
        }

        #endregion        

        #region Public Function

        // GET: api/stix/filingcabinet?FileHash=sss&FileName=dd.xml&UDSO=malversion&FileType=sss&StartDate=&EndDate=&PageIndex=1&PageSize=20&SortColumn=FileName&SortOrder=ASC
        public ResponseEntity GetFilingCabinet(string httpRequestParam)
        {
            // MethodBase.GetCurrentMethod supplies the method name by reflection, so the log line
            // stays correct even if the text is copied between methods.
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);

            // Created before validation so that every branch, success or error, fills the same
            // helper and the single return at the end can hand back its Response.
            RestfulResponseHelperService rsponseHelper = new RestfulResponseHelperService();
            
            // Validate Http Request
            FilingCabinetParam info = null;
            // TryValidate parses the string into FilingCabinetParam; when it returns false the
            // database is never touched and the caller gets WrongParameterError.
            if (new ModelComponent().TryValidate(httpRequestParam, out info) == true)
            {
                // Request Backend Logic to Get Data
                STIXFile stixFile = new STIXFile(new WebConnectionStrings("db_CMConnectionString").GetConnectionString());
                // The join below turns FileHashIDList ["a","b"] into "a,b" and an empty list into
                // an empty string; a null list makes String.Join throw, which the general catch
                // turns into UnknownInternalError.
                try
                {
                    // Merge info.FileHashIDList to be a single string: info.FileHashIDs
                    info.FileHashIDs = String.Join(",", info.FileHashIDList);

                    // GetFilingCabinet receives the whole validated info object, including paging,
                    // sorting and the joined hash string, and its result becomes the success
                    // payload.
                    FilingCabinetResponse response =  stixFile.GetFilingCabinet(info);
                    rsponseHelper.CreateResponseData(info: response);
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    // The SqlException catch must precede the Exception catch, since C# rejects a
                    // catch for a derived type placed after one for its base.
                    m_Logger.ErrorFormat("__{0}__: {1}: SqlException={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, ex.ToString());
                    // The payload is null and only the error code reaches the caller; the
                    // exception text goes to the log alone.
                    rsponseHelper.CreateResponseData(info: null, serviceErrorInfo: new RestfulInnerExceptionService(GeneralError.SqlException_Fail));
                }
                catch (Exception ex)
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: Exception={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, ex.ToString());
                    rsponseHelper.CreateResponseData(info: null, serviceErrorInfo: new RestfulInnerExceptionService(GeneralError.UnknownInternalError));
                }
            }
            else
            {
                // Validation failure here is not audited, unlike upload and delete.
                rsponseHelper.CreateResponseData(info: null, serviceErrorInfo: new RestfulInnerExceptionService(GeneralError.WrongParameterError));
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            return rsponseHelper.Response;
        }

        // GET: api/stix/downloadfile?FileHashID=?
        public ResponseEntity DownloadFile(string httpRequestParam)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);

            RestfulResponseHelperService rsponseHelper = new RestfulResponseHelperService();

            // Validate Http Request
            FileDownloadedParam param = null;
            // TryValidate fills FileDownloadedParam from the request; only its FileHashID is used
            // below.
            if (new ModelComponent().TryValidate(httpRequestParam, out param) == true)
            {
                // Request Backend Logic to Get Data
                STIXFile stixFile = new STIXFile(new WebConnectionStrings("db_CMConnectionString").GetConnectionString());
                try
                {
                    // If GetFile returns null, reading fileInfo.FileName throws
                    // NullReferenceException, which the general catch maps to
                    // UnknownInternalError.
                    IOCFile fileInfo = stixFile.GetFile(param.FileHashID);
                    // FileContent is passed through unchanged into FileContent_BASE64; no encoding
                    // is done in this method.
                    FileDownloadedReponse response = new FileDownloadedReponse()
                    {
                        FileName = fileInfo.FileName,
                        FileContent_BASE64 = fileInfo.FileContent
                    };
                    rsponseHelper.CreateResponseData(info: response);
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: SqlException={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, ex.ToString());
                    rsponseHelper.CreateResponseData(info: null, serviceErrorInfo: new RestfulInnerExceptionService(GeneralError.SqlException_Fail));
                }
                catch (Exception ex)
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: Exception={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, ex.ToString());
                    rsponseHelper.CreateResponseData(info: null, serviceErrorInfo: new RestfulInnerExceptionService(GeneralError.UnknownInternalError));
                }
            }
            else
            {
                rsponseHelper.CreateResponseData(info: null, serviceErrorInfo: new RestfulInnerExceptionService(GeneralError.WrongParameterError));
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            return rsponseHelper.Response;
        }

        // PUT: api/stix/uploadfiles
        public ResponseEntity UploadFiles(string httpRequestParam)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);

            // One audit event for every outcome of this method, including parameter errors and
            // exceptions.
            enAuditEventID auditEventID = enAuditEventID.STIX_Added;
            // Left null here; each branch below, including both catches, assigns it before the
            // final return reads rsponseHelper.Response.
            RestfulResponseHelperService rsponseHelper = null;

            // Validate Http Request
            List<FileParam> fileUploadedList = null;
            // Unlike the other methods, the try also covers parameter validation, so an exception
            // thrown while validating still yields an audited failure response.
            try
            {
                // TryValidateFileUploadedParam from the base class fills the list of files; a
                // false result goes to the audited WrongParameterError branch.
                if ( TryValidateFileUploadedParam(httpRequestParam, out fileUploadedList) == true )
                {
                    STIXFile stixFile = new STIXFile(new WebConnectionStrings("db_CMConnectionString").GetConnectionString());
                    FileUploadedListParam info = new FileUploadedListParam();
                    info.FileUploadedList = fileUploadedList;

                    // add UploadedBy information from canned Web Service		
                    foreach (FileParam fileParam in info.FileUploadedList)
                    {
                        // Each file is stamped with the current user's name, and with WebUI when
                        // the user came from the web and API otherwise, before AddFiles stores
                        // them.
                        fileParam.UploadedBy = ((MembershipUser)m_User).UserName;
                        fileParam.UploadedFrom = (m_User.From == UserFrom.Web)? RequestFrom.WebUI : RequestFrom.API;
                    }

                    // Consolidate the return results of the uploaded thread
                    FileUploadedResulSummaryResponse response = ConsolidateUploadedResult(m_FileType, stixFile.AddFiles(info.FileUploadedList));

                    // Verify there are any files added successfully.
                    if ( response.UploadedResultInfoList.Exists(x=>x.UploadedStatus == AddedFileResult.Success) == true ) 
                    {
                        // Three outcomes follow from per-file statuses: some Success and some not
                        // gives PartialContent with a Fail audit, all Success gives OK, none gives
                        // FilesAreUploadedFail; e.g. 3 files with 2 Success and 1 other status
                        // takes the partial path.
                        HttpStatusCode httpStatus = HttpStatusCode.OK;
                        if (response.UploadedResultInfoList.Exists(x=>x.UploadedStatus != AddedFileResult.Success) == true)
                        { // Partial Files are uploaded successfully.
                            // The audit status is Fail while the description uses
                            // SecondTierHandled, so a partial upload is logged as failed but
                            // described differently from a total failure.
                            httpStatus = HttpStatusCode.PartialContent;
                            // The description array holds the leading audit sentence followed by a
                            // detail message built from each file's result message.
                            rsponseHelper = CreateResponseDataWithAuditingLog(
                                OperationStatus.Fail,
                                auditEventID,
                                new string[] {
                                    Get1stSentence4AuditingDescription(m_FileType, OperationStatus.SecondTierHandled, auditEventID),
                                    GetUploadedDetailAuditingMessage(response.UploadedResultMessageList)
                                }, 
                                info: response);

                            // Additionally set HttpStatus to rsponseHelper.Response
                            rsponseHelper.Response.HttpStatus = httpStatus;
                        }
                        else
                        { // All Files are uploaded successfully.
                            // Every file succeeded, so both the audit status and the description
                            // use OK and no error info is attached.
                            rsponseHelper = CreateResponseDataWithAuditingLog(
                                OperationStatus.OK,
                                auditEventID,
                                new string[] {
                                    Get1stSentence4AuditingDescription(m_FileType, OperationStatus.OK, auditEventID),
                                    GetUploadedDetailAuditingMessage(response.UploadedResultMessageList)
                                }, 
                                info: response);
                        }
                    }
                    else
                    { // All Files are failed to added
                        // Also reached when UploadedResultInfoList is empty, because Exists
                        // returns false for an empty list; the consolidated response is still
                        // returned as payload alongside the error.
                        rsponseHelper = CreateResponseDataWithAuditingLog(
                            OperationStatus.Fail,
                            enAuditEventID.STIX_Added,
                            new string[] {
                                Get1stSentence4AuditingDescription(m_FileType, OperationStatus.Fail, auditEventID),
                                GetUploadedDetailAuditingMessage(response.UploadedResultMessageList)
                            }, info: response, 
                            serviceErrorInfo: new RestfulInnerExceptionService(GeneralError.FilesAreUploadedFail));
                    }
                }
                else
                { // Input Arguments error
                    // No files were processed, so the audit description has only its leading
                    // sentence and no per-file detail.
                    rsponseHelper = CreateResponseDataWithAuditingLog(
                        OperationStatus.Fail, 
                        enAuditEventID.STIX_Added,
                        new string[] {
                            Get1stSentence4AuditingDescription(m_FileType, OperationStatus.Fail, auditEventID),
                        }, 
                        info: null,
                        serviceErrorInfo: new RestfulInnerExceptionService(GeneralError.WrongParameterError));
                }
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                // Database errors raised by AddFiles or during validation end here with an audited
                // Fail and no payload.
                m_Logger.ErrorFormat("__{0}__: {1}: SqlException={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, ex.ToString());
                rsponseHelper = CreateResponseDataWithAuditingLog(
                    OperationStatus.Fail, 
                    enAuditEventID.STIX_Added,
                    new string[] {
                        Get1stSentence4AuditingDescription(m_FileType, OperationStatus.Fail, auditEventID),
                    }, 
                    info: null, 
                    serviceErrorInfo: new RestfulInnerExceptionService(GeneralError.SqlException_Fail));
            }
            catch (Exception ex)
            {
                // Any other exception, including one thrown by the casts or consolidation above,
                // gives an audited UnknownInternalError.
                m_Logger.ErrorFormat("__{0}__: {1}: Exception={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, ex.ToString());
                rsponseHelper = CreateResponseDataWithAuditingLog(
                    OperationStatus.Fail, 
                    enAuditEventID.STIX_Added,
                    new string[] {
                        Get1stSentence4AuditingDescription(m_FileType, OperationStatus.Fail, auditEventID),
                    }, 
                    info: null, 
                    serviceErrorInfo: new RestfulInnerExceptionService(GeneralError.UnknownInternalError));
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            // Every path through the try, else and catches has assigned rsponseHelper by this
            // point.
            return rsponseHelper.Response;
        }

        // DELETE: api/stix/deletefiles
        public ResponseEntity DeleteFiles(string httpRequestParam)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);

            // All delete outcomes, including bad parameters, are audited under this single event.
            enAuditEventID auditEventID = enAuditEventID.STIX_Deleted;
            RestfulResponseHelperService rsponseHelper = null;

            // Validate Http Request
            FileHashIDListParam param = null;
            // TryValidateFileDeletedParam from the base class parses the request into the list of
            // hash IDs to delete.
            if (TryValidateFileDeletedParam(httpRequestParam, out param) == true)
            {
                // Request Backend Logic to Delete Files
                STIXFile stixFile = new STIXFile(new WebConnectionStrings("db_CMConnectionString").GetConnectionString());
                try
                {
                    // The hash IDs are copied into a List<string> for DeleteFiles, which returns
                    // one result entry per deletion.
                    List<FileDeletedReponse> response = stixFile.DeleteFiles(param.FileHashIDList.ToList<string>());
                    // The audit status is OK whenever DeleteFiles returns without throwing;
                    // per-file outcomes appear only in the detail message and the payload.
                    rsponseHelper = CreateResponseDataWithAuditingLog(
                        OperationStatus.OK, 
                        auditEventID,
                        new string[] {
                            Get1stSentence4AuditingDescription(m_FileType, OperationStatus.OK, auditEventID),
                            GetDeletedDetailAuditingMessage(response)
                        }, 
                        info: response);
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: SqlException={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, ex.ToString());
                    // The SQL failure is audited with the same event as a success, differing in
                    // status and error code.
                    rsponseHelper = CreateResponseDataWithAuditingLog(
                        OperationStatus.Fail, 
                        auditEventID,
                        new string[] {
                            Get1stSentence4AuditingDescription(m_FileType, OperationStatus.Fail, auditEventID),
                        }, 
                        info: null, 
                        serviceErrorInfo: new RestfulInnerExceptionService(GeneralError.SqlException_Fail));
                }
                catch (Exception ex)
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: Exception={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, ex.ToString());
                    // Any non-SQL exception from DeleteFiles or the audit helpers ends here as
                    // UnknownInternalError.
                    rsponseHelper = CreateResponseDataWithAuditingLog(
                        OperationStatus.Fail, 
                        auditEventID,
                        new string[] {
                            Get1stSentence4AuditingDescription(m_FileType, OperationStatus.Fail, auditEventID),
                        }, 
                        info: null, 
                        serviceErrorInfo: new RestfulInnerExceptionService(GeneralError.UnknownInternalError));
                }
            }
            else
            {
                // Parameter errors are audited too, with only the leading description sentence.
                rsponseHelper = CreateResponseDataWithAuditingLog(
                    OperationStatus.Fail, 
                    auditEventID,
                    new string[] {
                        Get1stSentence4AuditingDescription(m_FileType, OperationStatus.Fail, auditEventID),
                    }, 
                    info: null,
                    serviceErrorInfo: new RestfulInnerExceptionService(GeneralError.WrongParameterError));
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            return rsponseHelper.Response;
        }

        // GET: api/stix/fileextractinginfos
        public ResponseEntity GetFileExtractingInfos(string httpRequestParam)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);

            RestfulResponseHelperService rsponseHelper = new RestfulResponseHelperService();

            // Validate Http Request
            FileHashIDListParam info = null;
            // The request is validated into the same FileHashIDListParam type used by DeleteFiles,
            // but through ModelComponent rather than the base class validator.
            if (new ModelComponent().TryValidate(httpRequestParam, out info) == true)
            {
                // Request Backend Logic to Get Data
                STIXFile stixFile = new STIXFile(new WebConnectionStrings("db_CMConnectionString").GetConnectionString());
                try
                {
                    // One row comes back per pairing of a file hash ID with a UDSO ID, so a file
                    // may appear in several rows or in none.
                    List<FileExtractingInfo> fileInfos = stixFile.GetFileExtractingInfos(info.FileHashIDList.ToList<string>());
                    // One entry is made per requested hash ID, in request order, each starting
                    // with an empty UDSOIDList, so a hash with no rows still appears with an empty
                    // list.
                    List<FileExtractingInfoReponse> response = new List<FileExtractingInfoReponse>();
                    foreach (string fileHashID in info.FileHashIDList)
                    {
                        response.Add(new FileExtractingInfoReponse(){FileHashID = fileHashID, UDSOIDList = new List<string>()});
                    }
                    // Each row is appended to the entry with the same FileHashID; e.g. request
                    // ["h1","h2"] with rows (h1,u1), (h1,u2), (h3,u9) gives h1:[u1,u2], h2:[] and
                    // drops h3.
                    foreach (FileExtractingInfo info2 in fileInfos)
                    {
                        // FindIndex returns the first match, so a hash ID repeated in the request
                        // receives its UDSO IDs only on its first entry; each lookup scans the
                        // whole list.
                        int index = response.FindIndex (x => x.FileHashID == info2.FileHashID);
                        if (index > -1) { response[index].UDSOIDList.Add (info2.UDSOID); }
                    }
                    rsponseHelper.CreateResponseData(info: response);
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: SqlException={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, ex.ToString());
                    rsponseHelper.CreateResponseData(info: null, serviceErrorInfo: new RestfulInnerExceptionService(GeneralError.SqlException_Fail));
                }
                catch (Exception ex)
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: Exception={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, ex.ToString());
                    rsponseHelper.CreateResponseData(info: null, serviceErrorInfo: new RestfulInnerExceptionService(GeneralError.UnknownInternalError));
                }
            }
            else
            {
                // Invalid parameters here give WrongParameterError with no audit entry.
                rsponseHelper.CreateResponseData(info: null, serviceErrorInfo: new RestfulInnerExceptionService(GeneralError.WrongParameterError));
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            return rsponseHelper.Response;
        }

        #endregion
    }
}
