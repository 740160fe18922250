/*
 * Runs the stored procedures for OpenIOC files over a SQL Server connection that the constructor
 * opens. It offers a paged, filtered list query, an extracting-info lookup, an add and a delete.
 * Each method loads parameters through the inherited AddSqlParameter and AddSQLParameter helpers,
 * runs the procedure, then reads any output values back from the inherited SQLCommand. Those
 * parameters and SQLCommand are state shared by every call on the instance, so calls must not
 * overlap, and output values must be read before the finally blocks clear the parameters. Integer
 * @Result codes come back as AddedFileResult or DeletedFileResult values.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Data;
using System.Data.SqlClient;

using Framework = AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET;

using log4net;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Data;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIIOCsUtility
{
    public class OpenIOCDatabaseUtility : DatabaseUtility
    {
        /// <summary>
        /// Each of the four query methods writes Enter and Leave lines at debug level, so these
        /// traces appear only when debug logging is enabled for this type.
        /// </summary>
        private readonly ILog m_Logger = LogManager.GetLogger(typeof(OpenIOCDatabaseUtility));

        /// <summary>
        /// The connection opens here, before any call, so an unreachable server or bad connection
        /// string fails construction. The exception propagates without being logged, whereas the
        /// STIX and YARA utilities log it first.
        /// </summary>
        public OpenIOCDatabaseUtility(string dbConnectionString) :  base(dbConnectionString)
        {
            base.OpenConnection();
        }

        /// <summary>
        /// Returns one page of matching files and writes the count of all matches, ignoring paging,
        /// into the ref argument. With PageSize 10 and a total of 35, a caller can work out that 4
        /// pages exist. If the query throws, the caller's value is left unchanged.
        /// </summary>
        public List<IOCFile> GetFilingCabinet(FilingCabinetParam param, ref int dataTotalCountWithoutPagination)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function",
                                GetType().Name,
                                MethodBase.GetCurrentMethod().Name);

            string strSQLCmd = "sp_IOCs_QueryOpenIOCFile";

            //
            // Setup parameters for sp_IOCs_QueryOpenIOCFile
            //
            AddSqlParameter("FileHashIDs", SqlDbType.VarChar, param.FileHashIDs.Length > 0 ? param.FileHashIDs : (object)DBNull.Value);
            // Both filters go to the procedure as NULL when empty, so an empty string means no
            // filter. The Length checks need non-null strings, which FilingCabinetParam's
            // String.Empty defaults provide.
            AddSqlParameter("FuzzyMatchString", SqlDbType.NVarChar, param.FuzzyMatchString.Length > 0 ? param.FuzzyMatchString : (object)DBNull.Value);
            AddSqlParameter("PageNumber", SqlDbType.Int, param.PageNumber);
            AddSqlParameter("PageSize", SqlDbType.Int, param.PageSize);
            // The enums are sent as their integer values, so the procedure's numbering must match
            // the member values of IOCFileDataColumn and DataSortingDirection.
            AddSqlParameter("SortingColumn", SqlDbType.Int, (int)param.SortingColumn);
            AddSqlParameter("SortingDirection", SqlDbType.Int, (int)param.SortingDirection);

            m_Logger.DebugFormat("__{0}__: {1}: FileHashIDs='{2}', FuzzyMatchString='{3}', PageNumber={4}, PageSize=={5}, SortingColumn={6}, SortingDirection={7}",
                                GetType().Name,
                                MethodBase.GetCurrentMethod().Name,
                                param.FileHashIDs,
                                param.FuzzyMatchString,
                                param.PageNumber,
                                param.PageSize,
                                (int)param.SortingColumn,
                                (int)param.SortingDirection);
            // This output is looked up again by the exact name "@DataTotalCountWithoutPagination"
            // after execution, so both spellings must stay identical.
            AddSQLParameter(new SqlParameter
            {
                ParameterName = "@DataTotalCountWithoutPagination",
                SqlDbType = SqlDbType.Int,
                Direction = ParameterDirection.Output
            });

            List<IOCFile> iocFiles;
            try
            {
                // The total is read only after this call returns, since SqlClient fills a reader
                // command's output parameters once the reader has been closed.
                iocFiles = ExecuteSqlReaderWithObject<IOCFile>(strSQLCmd, CommandType.StoredProcedure, false);

                // The unboxing cast needs an int. If the procedure leaves the output NULL, the
                // value is DBNull and the cast throws InvalidCastException; the finally block
                // still clears the parameters.
                dataTotalCountWithoutPagination = (int)SQLCommand.Parameters["@DataTotalCountWithoutPagination"].Value;
                m_Logger.DebugFormat("__{0}__: {1}: dataTotalCountWithoutPagination={2}",
                                    GetType().Name,
                                    MethodBase.GetCurrentMethod().Name,
                                    dataTotalCountWithoutPagination);
            }
            finally
            {
                // Cleared even if the query throws, so no parameters are left on the command for
                // the next call.
                ClearSQLParameters();
                SQLCommand.Parameters.Clear();
            }

            if (iocFiles.Count > 0)
            {
                m_Logger.DebugFormat("__{0}__: {1}: Query successfully",
                                GetType().Name,
                                MethodBase.GetCurrentMethod().Name);
            }
            else
            {
                m_Logger.DebugFormat("__{0}__: {1}: No Query result ",
                                GetType().Name,
                                MethodBase.GetCurrentMethod().Name);
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function",
                                        GetType().Name,
                                        MethodBase.GetCurrentMethod().Name);

            return iocFiles;
        }

        /// <summary>
        /// Looks up extracting info through the procedure it shares with the STIX utility. Any
        /// exception is logged in full and rethrown with throw;, which keeps the original stack
        /// trace.
        /// </summary>
        public List<FileExtractingInfo> GetFileExtractingInfos(string fileHashIDs)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function",
                                GetType().Name,
                                MethodBase.GetCurrentMethod().Name);

            List<FileExtractingInfo> fileExtractingInfos = new List<FileExtractingInfo>();
            string strSQLCmd = "sp_IOCs_QueryIOCFileExtractingInfo";

            try
            {
                //
                // Setup parameters for sp_IOCs_QueryIOCFileExtractingInfo
                //
                AddSqlParameter("FileHashIDs", SqlDbType.VarChar, fileHashIDs);
                // This class sends FileType 1, while the STIX utility calls the same procedure
                // with 2, so this number is the only input that separates the two callers'
                // lookups.
                AddSqlParameter("FileType", SqlDbType.Int, 1);

                fileExtractingInfos = ExecuteSqlReaderWithObject<FileExtractingInfo>(strSQLCmd, CommandType.StoredProcedure, true);
            }
            catch (Exception e)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: Exception = {2} ",
                                GetType().Name,
                                MethodBase.GetCurrentMethod().Name,
                                e.ToString());
                throw;
            }

            if (fileExtractingInfos.Count > 0)
            {
                m_Logger.DebugFormat("__{0}__: {1}: Query successfully",
                                GetType().Name,
                                MethodBase.GetCurrentMethod().Name);
            }
            else
            {
                m_Logger.DebugFormat("__{0}__: {1}: No Query result ",
                                GetType().Name,
                                MethodBase.GetCurrentMethod().Name);
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function",
                                        GetType().Name,
                                        MethodBase.GetCurrentMethod().Name);

            return fileExtractingInfos;
        }
                
        public AddedFileResult AddFile(FileParam param)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function",
                                GetType().Name,
                                MethodBase.GetCurrentMethod().Name);

            string strSQLCmd = "sp_IOCs_AddOpenIOCFile";

            AddedFileResult enumResult;
            try
            {
                //
                // Setup parameters for sp_iOCs_AddOpenIOCFile
                //
                AddSqlParameter("FileHashID", SqlDbType.VarChar, param.FileHashID, 64);
                AddSqlParameter("FileName", SqlDbType.NVarChar, param.FileName, 256);
                AddSqlParameter("FileContent_BASE64", SqlDbType.VarChar, param.FileContent_BASE64, -1);
                AddSqlParameter("UploadedFrom", SqlDbType.Int, (int)param.UploadedFrom);
                AddSqlParameter("UploadedBy", SqlDbType.NVarChar, param.UploadedBy, 256);
                // A null or empty ShortDesc is sent as NULL; otherwise at most its first 1024
                // characters are sent. For example, 1500 characters become the first 1024, and 300
                // characters go through whole.
                AddSqlParameter("ShortDesc", SqlDbType.NVarChar, string.IsNullOrEmpty(param.ShortDesc) ? DBNull.Value : (object)param.ShortDesc.Substring(0, param.ShortDesc.Length < 1024 ? param.ShortDesc.Length : 1024), 1024);
                AddSQLParameter(new SqlParameter
                {
                    ParameterName = "@Result",
                    SqlDbType = SqlDbType.Int,
                    Direction = ParameterDirection.Output
                });


                ExecuteSqlCommandNonQuery(strSQLCmd, CommandType.StoredProcedure, false);

                // Enum.ToObject accepts any integer, so a code the enum does not define still
                // comes back as an AddedFileResult value instead of throwing. A DBNull value would
                // throw ArgumentException.
                enumResult = (AddedFileResult)Enum.ToObject(typeof(AddedFileResult), SQLCommand.Parameters["@Result"].Value);
            }
            finally
            {
                ClearSQLParameters();
                SQLCommand.Parameters.Clear();
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function",
                                        GetType().Name,
                                        MethodBase.GetCurrentMethod().Name);

            return enumResult;
        }

        public FileDeletedReponse DeleteFile(string fileHashID)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function",
                                GetType().Name,
                                MethodBase.GetCurrentMethod().Name);

            string strSQLCmd = "sp_IOCs_DeleteOpenIOCFile";

            FileDeletedReponse returnValue = new FileDeletedReponse();
            try
            {
                //
                // Setup parameters for sp_iOCs_DeleteOpenIOCFile
                //
                AddSqlParameter("FileHashID", SqlDbType.VarChar, fileHashID);

                AddSQLParameter(new SqlParameter
                {
                    ParameterName = "@Result",
                    SqlDbType = SqlDbType.Int,
                    Direction = ParameterDirection.Output
                });

                // SqlClient needs an explicit Size for a variable-length output string. The value
                // 256 matches the FileName limit used when adding.
                AddSQLParameter(new SqlParameter
                {
                    ParameterName = "@FileName",
                    SqlDbType = SqlDbType.NVarChar,
                    Size = 256,
                    Direction = ParameterDirection.Output
                });

                ExecuteSqlCommandNonQuery(strSQLCmd, CommandType.StoredProcedure, false);

                returnValue.DeletedStatus = (DeletedFileResult)Enum.ToObject(typeof(DeletedFileResult), SQLCommand.Parameters["@Result"].Value);
                // A NULL name becomes String.Empty, so callers never receive null in FileName.
                returnValue.FileName = (SQLCommand.Parameters["@FileName"].Value == DBNull.Value) ? String.Empty : (string)SQLCommand.Parameters["@FileName"].Value;
            }
            finally
            {
                ClearSQLParameters();
                SQLCommand.Parameters.Clear();
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function",
                                        GetType().Name,
                                        MethodBase.GetCurrentMethod().Name);

            return returnValue;
        }

        /// <summary>
        /// Dispose(false) follows the dispose pattern, telling the inherited Dispose that the call
        /// comes from the finalizer rather than from user code.
        /// </summary>
        ~OpenIOCDatabaseUtility()
        {
            Dispose(false);
        }
    }
}
