/*
 * Stores and queries OpenIOC files. Each public method opens its own OpenIOCDatabaseUtility from
 * the connection string held by the instance, hands the query, insert or delete to it, and
 * disposes it before returning. Uploads pass through a chain of checks in AddFiles, where the
 * FileParam.IsPassValidation flag gates each stage. IOCsFile supplies the decoding, size, schema
 * and hash helpers, and ParseIOCProfile pulls the short description out of the XML before the row
 * is inserted.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Reflection;

using log4net;
using System.Linq;
using System.Xml;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIIOCsUtility
{
    /// <summary>
    /// The only state is the connection string, and each method creates and disposes its own
    /// database utility, so repeated calls on one instance are independent.
    /// </summary>
    public class OpenIOCFile
    {
        private readonly ILog m_Logger = LogManager.GetLogger(typeof(OpenIOCFile));

        /// <summary>
        /// Set once by the constructor and passed to every OpenIOCDatabaseUtility this class
        /// creates.
        /// </summary>
        private string m_DbConnectionString = string.Empty;

        public OpenIOCFile(string dbConnectionString)
        {
            m_DbConnectionString = dbConnectionString;
        }

        /// <summary>
        /// Returns the rows the database utility yields for the filter in param, and copies the
        /// count written back through the ref argument into TotalIOCCount, so the caller gets both.
        /// </summary>
        public FilingCabinetResponse GetFilingCabinet(FilingCabinetParam param)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            FilingCabinetResponse response = new FilingCabinetResponse();
            int totalCount = 0;
            
            using(OpenIOCDatabaseUtility commonDb = new OpenIOCDatabaseUtility(m_DbConnectionString))
            {
                response.FilingCabinet = commonDb.GetFilingCabinet(param, ref totalCount);
                response.TotalIOCCount = totalCount;
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            return response;
        }

        /// <summary>
        /// Looks up one file by reusing the filing-cabinet query with FileHashIDs set to the single
        /// ID and keeping the first row; the count that comes back is discarded.
        /// </summary>
        public IOCFile GetFile(string fileHashID)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            
            IOCFile file;
            FilingCabinetParam param = new FilingCabinetParam() { FileHashIDs = fileHashID };

            using(OpenIOCDatabaseUtility commonDb = new OpenIOCDatabaseUtility(m_DbConnectionString))
            {
                int totalCount = 0;
                file = commonDb.GetFilingCabinet(param, ref totalCount).FirstOrDefault();
            }

            // When no row matches, an empty IOCFile is returned instead of null, so callers must
            // inspect its fields rather than test for null to detect a missing file.
            if(file == null)
            {
                file = new IOCFile();
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            return file;
        }

        /// <summary>
        /// Validates and stores each uploaded file in input order and produces one
        /// FileUploadedReponse per input file. The first stage that fails adds its status and
        /// clears IsPassValidation, so the later stages skip that file. The stages run in this
        /// order: parameters (including non-Base64 content), size, schema, profile parsing, and
        /// then the insert. A failing file never stops the rest of the batch.
        /// </summary>
        public List<FileUploadedReponse> AddFiles(List<FileParam> fileList)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            List<FileUploadedReponse> response = new List<FileUploadedReponse>();
            // One helper instance serves every file in the batch for decoding, size and schema
            // checks and hash computation.
            IOCsFile commonIOCs = new IOCsFile();

            // A single database utility serves the whole batch and is disposed after the last
            // file.
            using(OpenIOCDatabaseUtility commonDb = new OpenIOCDatabaseUtility(m_DbConnectionString))
            {
                foreach (FileParam file in fileList)
                {
                    // Content that is not valid Base64 is marked failed here and reported below
                    // as a parameter failure, so the rest of the batch continues.
                    if (file.IsPassValidation)
                    {
                        try
                        {
                            Convert.FromBase64String(file.FileContent_BASE64);
                        }
                        catch (FormatException)
                        {
                            file.IsPassValidation = false;
                        }
                    }

                    // Validate file size
                    if (file.IsPassValidation)
                    {
                        // A false result from IsExceedSizeMaximum is treated as over the limit.
                        // The limit passed is the configured OpenIOC single-file setting together
                        // with FileSizeUnit.KB (1024).
                        if (!commonIOCs.IsExceedSizeMaximum(Convert.FromBase64String(file.FileContent_BASE64), SystemconfigDictionary.OpenIOCSingleFileSizeMaxSetting, FileSizeUnit.KB))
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
                        // Reached when the FileParam arrived already failing validation or its
                        // content was not Base64; such a file gets ValidateParametersFailed and no
                        // further stage runs for it.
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
                            // Decoding and schema validation sit in one try block, so a false
                            // result and any exception both end as ValidateSchemaFailed.
                            if (!commonIOCs.IsValidOpenIOCFile(commonIOCs.GetDecodedFileContent(file.FileContent_BASE64)))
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
                            m_Logger.ErrorFormat("__{0}__: {1}: Exception={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex.ToString());

                            response.Add(new FileUploadedReponse()
                            {
                                FileHashID = file.FileHashID,
                                FileName = file.FileName,
                                UploadedStatus = AddedFileResult.ValidateSchemaFailed
                            });

                            file.IsPassValidation = false;
                        }                        
                    }

                    // Parse file and then get the Short Description, required data for response to caller
                    if (file.IsPassValidation)
                    {
                        try
                        {
                            m_Logger.DebugFormat("__{0}__: {1}: FileName={2}, UploadedBy={3}, UploadedFrom={4}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, file.FileName, file.UploadedBy, file.UploadedFrom.ToString());

                            Dictionary<string, string> profile = this.ParseIOCProfile(commonIOCs.GetDecodedFileContent(file.FileContent_BASE64));
                            // The key is always present because ParseIOCProfile seeds it, so an
                            // exception here comes from decoding or loading the XML. A document
                            // whose root matches neither OpenIOC form yields an empty ShortDesc
                            // and still goes on to the insert.
                            file.ShortDesc = profile["ShortDescription"];

                            m_Logger.DebugFormat("__{0}__: {1}: ShortDesc={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, file.ShortDesc);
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
                            // Until this point FileHashID in each response is the value the caller
                            // sent. Here it is replaced by a value computed from the file name and
                            // the Base64 content, and the file passed to AddFile carries that
                            // value.
                            file.FileHashID = commonIOCs.GetFileHashID(file.FileName, file.FileContent_BASE64);
                            m_Logger.DebugFormat("__{0}__: {1}: FileHashID={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, file.FileHashID);

                            // The status is whatever AddFile returns; only thrown exceptions are
                            // mapped to statuses in this block.
                            response.Add(new FileUploadedReponse()
                            {
                                FileHashID = file.FileHashID,
                                FileName = file.FileName,
                                UploadedStatus = commonDb.AddFile(file)
                            });
                        }
                        catch (System.Data.SqlClient.SqlException sqlEx)
                        {
                            // SQL errors map to InsertDBFailed and any other exception to
                            // UnknownError; IsPassValidation is left alone because no stage
                            // follows.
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
        /// Calls DeleteFile once per ID, in list order, on one database utility. Each result's
        /// FileHashID is overwritten with the requested ID so the entries line up with the input. A
        /// repeated ID gives a repeated call and entry, and an empty list returns an empty response
        /// without touching the database.
        /// </summary>
        public List<FileDeletedReponse> DeleteFiles(List<string> fileHashIDList)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            List<FileDeletedReponse> response = new List<FileDeletedReponse>();

            using (OpenIOCDatabaseUtility commonDb = new OpenIOCDatabaseUtility(m_DbConnectionString))
            {
                foreach (string fileHashID in fileHashIDList)
                {
                    m_Logger.DebugFormat("__{0}__: {1}: Delete File. fileHashID={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, fileHashID);

                    FileDeletedReponse deletedResult = commonDb.DeleteFile(fileHashID);
                    deletedResult.FileHashID = fileHashID;

                    response.Add(deletedResult);
                }
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            return response;
        }

        /// <summary>
        /// Sends all IDs in one call as a comma-joined string, so ["a1", "b2"] becomes "a1,b2" and
        /// an empty list becomes an empty string; the result is whatever list the utility returns.
        /// </summary>
        public List<FileExtractingInfo> GetFileExtractingInfos(List<string> fileHashIDList)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            List<FileExtractingInfo> response = new List<FileExtractingInfo>();

            using (OpenIOCDatabaseUtility commonDb = new OpenIOCDatabaseUtility(m_DbConnectionString))
            {
                response = commonDb.GetFileExtractingInfos(string.Join(",", fileHashIDList.ToArray()));
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            return response;
        }

        // Get profile from file content
        public Dictionary<string, string> ParseIOCProfile(StringBuilder fileContent)
        {
            // Seeds four keys with empty strings so callers can index any of them without a
            // missing-key error; only ShortDescription is read from the document. Malformed XML
            // makes LoadXml throw, which AddFiles reports as PasrseProfileFailed.
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            Dictionary<string, string> res = new Dictionary<string, string>();
            res.Add("Author", string.Empty);
            res.Add("AuthoredTime", string.Empty);
            res.Add("ShortDescription", string.Empty);
            res.Add("Description", string.Empty);

            XmlDocument iocFile = new XmlDocument();
            // With no resolver, DTDs and other external resources referenced by the document are
            // not fetched while it loads.
            iocFile.XmlResolver = null;
            // These prefixes exist only in this manager, so a file matches whatever prefix it
            // uses, as long as its namespace URI equals one of these two.
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(iocFile.NameTable);
            nsmgr.AddNamespace("openioc10", "http://schemas.mandiant.com/2010/ioc");
            nsmgr.AddNamespace("openioc11", "http://openioc.org/schemas/OpenIOC_1.1");
            iocFile.LoadXml(fileContent.ToString());

            // The 1.0 form is tested first and the 1.1 form only if it is absent. Each query
            // starts at the document node, so it matches only when that element is the root. In
            // 1.0 the short description is a direct child of ioc, while in 1.1 it sits under
            // metadata; if it is missing, the empty seed value stays.
            if (iocFile.SelectSingleNode("openioc10:ioc", nsmgr) != null)
            {
                m_Logger.DebugFormat("__{0}__: {1}: Find ioc element in OpenIOC 1.0 file. root={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, iocFile.DocumentElement.Name);

                XmlNode shortDesc = iocFile.SelectSingleNode("openioc10:ioc/openioc10:short_description", nsmgr);
                if (shortDesc != null)
                {
                    res["ShortDescription"] = shortDesc.InnerText;
                }
            }
            else if (iocFile.SelectSingleNode("openioc11:OpenIOC", nsmgr) != null)
            {
                m_Logger.DebugFormat("__{0}__: {1}: Find ioc element in OpenIOC 1.1 file. root={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, iocFile.DocumentElement.Name);

                XmlNode shortDesc = iocFile.SelectSingleNode("openioc11:OpenIOC/openioc11:metadata/openioc11:short_description", nsmgr);
                if (shortDesc != null)
                {
                    res["ShortDescription"] = shortDesc.InnerText;
                }
            }

            m_Logger.DebugFormat("__{0}__: {1}: ShortDescription={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, res["ShortDescription"]);

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            return res;
        }
    }
}
