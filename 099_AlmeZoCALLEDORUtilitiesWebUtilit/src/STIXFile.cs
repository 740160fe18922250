/*
 * Stores and queries STIX files. Each public method creates a STIXDatabaseUtility from the stored
 * connection string, delegates to it and disposes it. AddFiles runs each upload through size,
 * schema and title stages gated by FileParam.IsPassValidation, and inserts only the files that
 * pass. IOCsFile does the decoding, validation and hashing, and ParseIOCProfile collects the
 * title.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Reflection;

using log4net;
using System.Linq;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIIOCsUtility
{
    public class STIXFile
    {
        private readonly ILog m_Logger = LogManager.GetLogger(typeof(STIXFile));

        /// <summary>
        /// Set once by the constructor and handed to every STIXDatabaseUtility this class creates.
        /// </summary>
        private string m_DbConnectionString = string.Empty;

        public STIXFile(string dbConnectionString)
        {
            m_DbConnectionString = dbConnectionString;
        }

        /// <summary>
        /// Returns the rows for the filter in param, with the count the utility writes back through
        /// the ref argument copied into TotalIOCCount.
        /// </summary>
        public FilingCabinetResponse GetFilingCabinet(FilingCabinetParam param)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            FilingCabinetResponse response = new FilingCabinetResponse();
            int totalCount = 0;


            using (STIXDatabaseUtility commonDb = new STIXDatabaseUtility(m_DbConnectionString))
            {
                response.FilingCabinet = commonDb.GetFilingCabinet(param, ref totalCount);
                response.TotalIOCCount = totalCount;
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            return response;
        }

        /// <summary>
        /// Reuses the filing-cabinet query with FileHashIDs set to one ID and keeps only the first
        /// row.
        /// </summary>
        public IOCFile GetFile(string fileHashID)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            
            IOCFile file;
            FilingCabinetParam param = new FilingCabinetParam() { FileHashIDs = fileHashID };

            using(STIXDatabaseUtility commonDb = new STIXDatabaseUtility(m_DbConnectionString))
            {
                int totalCount = 0;
                file = commonDb.GetFilingCabinet(param, ref totalCount).FirstOrDefault();
            }

            // A missing file comes back as an empty IOCFile rather than null, so callers must
            // check its fields to detect absence.
            if(file == null)
            {
                file = new IOCFile();
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            return file;
        }

        /// <summary>
        /// Produces one FileUploadedReponse per input file, in input order. The first stage that
        /// fails adds its status and clears IsPassValidation, so later stages skip the file, and
        /// only files passing every check are hashed and inserted. Non-Base64 content is not
        /// reported as a parameter failure here.
        /// </summary>
        public List<FileUploadedReponse> AddFiles(List<FileParam> fileList)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            List<FileUploadedReponse> response = new List<FileUploadedReponse>();
            IOCsFile commonIOCs = new IOCsFile();

            // One database utility is shared by the whole batch and disposed after the last file.
            using(STIXDatabaseUtility commonDb = new STIXDatabaseUtility(m_DbConnectionString))
            {
                foreach (FileParam file in fileList)
                {
                    // Validate file size
                    if (file.IsPassValidation)
                    {
                        // Starts false so that content which cannot be decoded counts as within
                        // the limit and moves on to the next stage.
                        bool exceedsMaximum = false;
                        try
                        {
                            // IsExceedSizeMaximum returns false when the limit is exceeded.
                            exceedsMaximum = !commonIOCs.IsExceedSizeMaximum(Convert.FromBase64String(file.FileContent_BASE64), SystemconfigDictionary.STIXSingleFileSizeMaxSettin, FileSizeUnit.KB);
                        }
                        catch (FormatException)
                        {
                            // Content that is not Base64 fails the schema check below, which
                            // reports it as a schema failure.
                        }

                        if (exceedsMaximum)
                        {
                            m_Logger.DebugFormat("__{0}__: {1}: Validate file size failed. It exceeds the maximum.", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

                            response.Add(new FileUploadedReponse()
                            {
                                FileHashID = file.FileHashID,
                                FileName = file.FileName,
                                UploadedStatus = AddedFileResult.ExceedMaxFileSize
                            });

                            file.IsPassValidation = false;
                        }
                    }
                    else
                    {
                        // Files that arrive with IsPassValidation already false get
                        // ValidateParametersFailed here, and no other stage runs for them.
                        m_Logger.DebugFormat("__{0}__: {1}: Validate paramters failed and pass it.", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

                        response.Add(new FileUploadedReponse()
                        {
                            FileHashID = file.FileHashID,
                            FileName = file.FileName,
                            UploadedStatus = AddedFileResult.ValidateParametersFailed
                        });
                    }

                    // Validate file schema
                    if (file.IsPassValidation)
                    {
                        try
                        {
                            // Decoding and STIX schema validation share one try block, so a false
                            // result and any exception both end as ValidateSchemaFailed; the
                            // exception is logged only at debug level.
                            if (!commonIOCs.IsValidSTIXFile(commonIOCs.GetDecodedFileContent(file.FileContent_BASE64)))
                            {
                                m_Logger.DebugFormat("__{0}__: {1}: Validate file schema failed. It is not a well-formed file.", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

                                response.Add(new FileUploadedReponse()
                                {
                                    FileHashID = file.FileHashID,
                                    FileName = file.FileName,
                                    UploadedStatus = AddedFileResult.ValidateSchemaFailed
                                });

                                file.IsPassValidation = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            m_Logger.DebugFormat("__{0}__: {1}: Validate file schema failed. Some exception occured = {2}.", this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex.ToString());

                            response.Add(new FileUploadedReponse()
                            {
                                FileHashID = file.FileHashID,
                                FileName = file.FileName,
                                UploadedStatus = AddedFileResult.ValidateSchemaFailed
                            });

                            file.IsPassValidation = false;
                        }                        
                    }

                    // Parse file and then get the Title, required data for response to caller
                    if (file.IsPassValidation)
                    {
                        try
                        {
                            m_Logger.DebugFormat("__{0}__: {1}: FileName={2}, UploadedBy={3}, UploadedFrom={4}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, file.FileName, file.UploadedBy, file.UploadedFrom.ToString());

                            Dictionary<string, string> profile = this.ParseIOCProfile(commonIOCs.GetDecodedFileContent(file.FileContent_BASE64));
                            // Title is always a key of the parsed profile, so an exception here
                            // comes from decoding or loading the XML. A document without a
                            // matching title element gives an empty Title and still goes on to the
                            // insert.
                            file.Title = profile["Title"];

                            m_Logger.DebugFormat("__{0}__: {1}: Title={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, file.Title);
                        }
                        catch (Exception ex)
                        {
                            m_Logger.ErrorFormat("__{0}__: {1}: Exception={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex.ToString());
                                
                            response.Add(new FileUploadedReponse()
                            {
                                FileHashID = file.FileHashID,
                                FileName = file.FileName,
                                UploadedStatus = AddedFileResult.PasrseProfileFailed
                            });

                            file.IsPassValidation = false;
                        }
                    }

                    if (file.IsPassValidation)
                    {
                        try
                        {
                            // Responses from earlier stages carry the caller's FileHashID. From
                            // here on the value is computed from the file name and the Base64
                            // content, and AddFile receives it with the file.
                            file.FileHashID = commonIOCs.GetFileHashID(file.FileName, file.FileContent_BASE64);
                            m_Logger.DebugFormat("__{0}__: {1}: FileHashID={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, file.FileHashID);

                            response.Add(new FileUploadedReponse()
                            {
                                FileHashID = file.FileHashID,
                                FileName = file.FileName,
                                UploadedStatus = commonDb.AddFile(file)
                            });
                        }
                        catch (System.Data.SqlClient.SqlException sqlEx)
                        {
                            // SQL errors become InsertDBFailed and any other exception becomes
                            // UnknownError; the flag is not cleared because no stage follows.
                            m_Logger.ErrorFormat("__{0}__: {1}: SQL Exception={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, sqlEx.ToString());

                            response.Add(new FileUploadedReponse()
                            {
                                FileHashID = file.FileHashID,
                                FileName = file.FileName,
                                UploadedStatus = AddedFileResult.InsertDBFailed
                            });
                        }
                        catch (Exception ex)
                        {
                            m_Logger.ErrorFormat("__{0}__: {1}: Exception={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex.ToString());
                                
                            response.Add(new FileUploadedReponse()
                            {
                                FileHashID = file.FileHashID,
                                FileName = file.FileName,
                                UploadedStatus = AddedFileResult.UnknownError
                            });
                        }                            
                    }
                }
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            return response;
        }

        /// <summary>
        /// Makes one DeleteFile call per ID, in list order, on one database utility. Each result's
        /// FileHashID is overwritten with the requested ID so the entries line up with the input,
        /// and repeated IDs give repeated calls and entries.
        /// </summary>
        public List<FileDeletedReponse> DeleteFiles(List<string> fileHashIDList)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            List<FileDeletedReponse> response = new List<FileDeletedReponse>();

            using (STIXDatabaseUtility commonDb = new STIXDatabaseUtility(m_DbConnectionString))
            {
                foreach (string fileHashID in fileHashIDList)
                {
                    FileDeletedReponse deletedResult = commonDb.DeleteFile(fileHashID);
                    deletedResult.FileHashID = fileHashID;

                    response.Add(deletedResult);
                }
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            return response;
        }

        /// <summary>
        /// All IDs go to the database in one comma-joined string, for example ["x", "y", "z"]
        /// becomes "x,y,z"; the result list is whatever the utility returns.
        /// </summary>
        public List<FileExtractingInfo> GetFileExtractingInfos(List<string> fileHashIDList)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            List<FileExtractingInfo> response = new List<FileExtractingInfo>();

            using (STIXDatabaseUtility commonDb = new STIXDatabaseUtility(m_DbConnectionString))
            {
                response = commonDb.GetFileExtractingInfos(string.Join(",", fileHashIDList.ToArray()));
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            return response;
        }

        // Get profile from file content
        public Dictionary<string, string> ParseIOCProfile(StringBuilder fileContent)
        {
            // Seeds Title with an empty string so callers can always read it. LoadXml throws on
            // malformed XML, which AddFiles maps to PasrseProfileFailed.
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            Dictionary<string, string> res = new Dictionary<string, string>();
            res.Add("Title", string.Empty);

            System.Xml.XmlDocument dom = new System.Xml.XmlDocument();
            // With no resolver, external resources referenced by the document are not fetched
            // while it loads.
            dom.XmlResolver = null;
            dom.LoadXml(fileContent.ToString());

            // Matching is on the qualified name, so only elements written with the stix prefix are
            // found, and the same element under another prefix or a default namespace is missed.
            // Every match anywhere in the document is collected, not only a top-level one.
            System.Xml.XmlNodeList nodeList = dom.GetElementsByTagName("stix:Title");
            StringBuilder sb = new StringBuilder();
            foreach (System.Xml.XmlNode node in nodeList)
            {
                sb.Append(node.InnerText);

                m_Logger.DebugFormat("__{0}__: {1}: Title={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, node.InnerText);
            }
            // Matching texts are joined with no separator, so titles "Alpha" and "Beta" give
            // "AlphaBeta"; with no match the title stays empty.
            res["Title"] = sb.ToString();

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            return res;
        }            
    }
}
