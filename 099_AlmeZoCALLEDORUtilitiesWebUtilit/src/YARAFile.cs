/*
 * Manages stored YARA rule files through YARADatabaseUtility, opening a fresh instance for each
 * call and disposing it when the call ends. Lookups pass filter criteria through, and GetFile
 * narrows the filter to one hash ID and substitutes an empty IOCFile when nothing matches.
 * AddFiles runs each upload through staged checks before inserting it: the caller's flag, Base64
 * decoding, the size limit, hashing, and the YARA tool check from IOCsFile. DeleteFiles issues one
 * delete per requested ID and returns the results in request order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using log4net;
using System.Reflection;
using System.Data.SqlClient;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIIOCsUtility
{
    /// <summary>
    /// YARA File is the rule file format which customized by user and then manage by CALLEDOR
    /// </summary>
    public class YARAFile
    {
        ILog m_Logger = LogManager.GetLogger(typeof(YARAFile));

        /// <summary>
        /// Kept for the object's lifetime and handed to every YARADatabaseUtility it opens.
        /// </summary>
        private string m_DbConnectionString = string.Empty;

        /// <summary>
        /// The construct of <see cref="YARAFile"/>
        /// </summary>
        /// <param name="dbConnectionString"></param>
        public YARAFile(string dbConnectionString)
        {
            m_DbConnectionString = dbConnectionString;
        }

        /// <summary>
        /// Returns the file depository from filtering criteria
        /// </summary>
        /// <param name="param">The criteria to get the file depository</param>
        /// <returns>Returns file depository and total IOC count</returns>
        public FilingCabinetResponse GetFilingCabinet(FilingCabinetParam param)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            FilingCabinetResponse response = new FilingCabinetResponse();

            // Filled through ref by the utility alongside the returned list.
            int totalIocCount = 0;

            using (YARADatabaseUtility yDbUtility = new YARADatabaseUtility(m_DbConnectionString))
            {
                response.FilingCabinet = yDbUtility.GetFilingCabinet(param, ref totalIocCount);
                response.TotalIOCCount = totalIocCount;
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            return response;
        }

        /// <summary>
        /// Returns the file depository with specified file
        /// </summary>
        /// <param name="fileHashID">The specified file hashing id</param>
        /// <returns>Returns the file depository with specified file</returns>
        public IOCFile GetFile(string fileHashID)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            IOCFile theFileReturn;

            // Only FileHashIDs is set, so the filter's other criteria keep their defaults.
            FilingCabinetParam param = new FilingCabinetParam { FileHashIDs = fileHashID };

            using (YARADatabaseUtility yDbUtility = new YARADatabaseUtility(m_DbConnectionString))
            {
                int totalIocCount = 0;
                // When several records match, the first is kept; the total count is filled but
                // discarded.
                theFileReturn = (yDbUtility.GetFilingCabinet(param, ref totalIocCount)).FirstOrDefault();
            }

            if (theFileReturn == null)
            {
                // Callers get an empty object rather than null for an unknown ID, so they must
                // inspect its contents to detect a miss.
                theFileReturn = new IOCFile();
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            return theFileReturn;
        }

        /// <summary>
        /// Add the files into file depository
        /// </summary>
        /// <param name="fileList">The files which are going to add</param>
        /// <returns></returns>
        public List<FileUploadedReponse> AddFiles(List<FileParam> fileList)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            List<FileUploadedReponse> returnUploadedDetails = new List<FileUploadedReponse>();

            // One IOCsFile serves every file in the batch.
            IOCsFile IOCsUtility = new IOCsFile();

            using (YARADatabaseUtility yDbUtility = new YARADatabaseUtility(m_DbConnectionString))
            {
            

                // Each stage tests IsPassValidation. A stage that rejects a file adds one response
                // and clears the flag, so later stages skip the file and it is reported only once.
                // The caller's FileParam objects are changed in place.
                foreach (FileParam file in fileList)
                {
                    // The flag arrives already set by the caller; a file that arrives unset is
                    // reported as a parameter failure without further checks.
                    if (file.IsPassValidation)
                    {

                        byte[] decodedContent = null;
                        try
                        {
                            // The content is decoded here to check it and measure its size; the
                            // YARA check decodes it again through GetDecodedFileContent.
                            decodedContent = Convert.FromBase64String(file.FileContent_BASE64);
                        }
                        catch (FormatException exception)
                        {
                            m_Logger.DebugFormat("__{0}__: {1}: Decode file content failed. Exception={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, exception.ToString());
                            returnUploadedDetails.Add(new FileUploadedReponse { FileHashID = file.FileHashID, FileName = file.FileName, UploadedStatus = AddedFileResult.ValidateParametersFailed });

                            // Update the flag
                            file.IsPassValidation = false;
                        }

                        // IsExceedSizeMaximum returns false when the limit is exceeded, so this
                        // branch handles too-large files. Content that is not valid Base64 is
                        // recorded above as a parameter failure and skips the later checks.
                        if (file.IsPassValidation && !IOCsUtility.IsExceedSizeMaximum(decodedContent, SystemconfigDictionary.YARASingleFileSizeMaxSetting, FileSizeUnit.KB))
                        {
                            m_Logger.DebugFormat("__{0}__: {1}: Validate file size failed. It exceeds the maximum.", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
                            returnUploadedDetails.Add(new FileUploadedReponse { FileHashID = file.FileHashID, FileName = file.FileName, UploadedStatus = AddedFileResult.ExceedMaxFileSize });

                            // Update the flag
                            file.IsPassValidation = false;
                        }

                        string fileHashIDComputed = null;
                        if (file.IsPassValidation)
                        {
                            fileHashIDComputed = IOCsUtility.GetFileHashID(file.FileName, file.FileContent_BASE64);
                        }
                        if (file.IsPassValidation)
                        {
                            try
                            {
                                m_Logger.DebugFormat("__{0}__: {1}: Validate file format. file.FileName={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, file.FileName);
                                // The tool check receives the computed hash plus the upload's
                                // extension as the file name. Example: "rules.yar" with hash
                                // "ab12…" is passed as "ab12….yar" and lands as "ab12…" followed
                                // by the timestamp.
                                if (!IOCsUtility.IsValidYARAFile(fileHashIDComputed + System.IO.Path.GetExtension(file.FileName), IOCsUtility.GetDecodedFileContent(file.FileContent_BASE64)))
                                {
                                    m_Logger.DebugFormat("__{0}__: {1}: Validate file format failed. It is illegal file.", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
                                    returnUploadedDetails.Add(new FileUploadedReponse { FileHashID = file.FileHashID, FileName = file.FileName, UploadedStatus = AddedFileResult.ValidateSchemaFailed });

                                    // Update the flag
                                    file.IsPassValidation = false;
                                }
                            }
                            catch (Exception exception)
                            {

                                // Any exception from the tool check, including the missing-tool
                                // FileNotFoundException, is reported as ValidateSchemaFailed and
                                // the batch continues.
                                m_Logger.DebugFormat("__{0}__: {1}: Validate file schema failed. Some exception occured = {2}.", this.GetType().Name, MethodBase.GetCurrentMethod().Name, exception.ToString());
                                returnUploadedDetails.Add(new FileUploadedReponse { FileHashID = file.FileHashID, FileName = file.FileName, UploadedStatus = AddedFileResult.ValidateSchemaFailed });
                                // Update the flag
                                file.IsPassValidation = false;
                            }
                        }

                        if (file.IsPassValidation)
                        {
                            try
                            {

                                // Accepted files get their FileHashID replaced by the computed one
                                // before insertion. Responses for accepted files therefore carry
                                // the computed ID, while rejected files echo the caller-supplied
                                // ID.
                                file.FileHashID = fileHashIDComputed;
                                m_Logger.DebugFormat("__{0}__: {1}: FileHashID={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, file.FileHashID);

                                // The status reported is whatever AddFile returns, not a fixed
                                // success value.
                                returnUploadedDetails.Add(new FileUploadedReponse { FileHashID = file.FileHashID, FileName = file.FileName, UploadedStatus = yDbUtility.AddFile(file) });
                            }
                            catch (SqlException se)
                            {
                                // Database and other errors are recorded for this file only, and
                                // the loop moves on to the next file.
                                m_Logger.ErrorFormat("__{0}__: {1}: SQL Exception={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, se.ToString());
                                returnUploadedDetails.Add(new FileUploadedReponse { FileHashID = file.FileHashID, FileName = file.FileName, UploadedStatus = AddedFileResult.InsertDBFailed });
                            }
                            catch (Exception exception)
                            {
                                m_Logger.ErrorFormat("__{0}__: {1}: Exception={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, exception.ToString());
                                returnUploadedDetails.Add(new FileUploadedReponse { FileHashID = file.FileHashID, FileName = file.FileName, UploadedStatus = AddedFileResult.UnknownError });
                            }
                        }
                    }
                    else
                    {
                        m_Logger.DebugFormat("__{0}__: {1}: Validate paramters failed and pass it.", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
                        returnUploadedDetails.Add(new FileUploadedReponse { FileHashID = file.FileHashID, FileName = file.FileName, UploadedStatus = AddedFileResult.ValidateParametersFailed });
                    }
                }
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            return returnUploadedDetails;
        }

        /// <summary>
        /// Delete the files from file depository
        /// </summary>
        /// <param name="fileHashIDList">The hashing IDs of files</param>
        /// <returns></returns>
        public List<FileDeletedReponse> DeleteFiles(List<string> fileHashIDList)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            List<FileDeletedReponse> returnDeletedDetails = new List<FileDeletedReponse>();

            using (YARADatabaseUtility yDbUtility = new YARADatabaseUtility(m_DbConnectionString))
            {
                // Duplicate IDs are deleted separately and each gets its own entry, in input
                // order.
                foreach (string fileHashID in fileHashIDList)
                {
                    FileDeletedReponse r = yDbUtility.DeleteFile(fileHashID);
                    // The requested ID replaces whatever ID the utility put in its response, so
                    // each entry matches its request.
                    r.FileHashID = fileHashID;

                    returnDeletedDetails.Add(r);
                }
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            return returnDeletedDetails;
        }


    }
}
