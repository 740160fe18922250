/*
 * Runs the stored procedures for STIX files over a SQL Server connection opened in the
 * constructor. It offers a paged list query, an extracting-info lookup, an add and a delete. Each
 * method fills the inherited parameter helpers, runs the procedure and reads output values back
 * from the inherited SQLCommand. That object is shared by every call on the instance, so calls
 * must not overlap. In the query, add and delete methods, the finally blocks clear both parameter
 * collections only after output values are read. The add call sends Title, which the OpenIOC and
 * YARA add calls do not.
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
    public class STIXDatabaseUtility : DatabaseUtility
    {
        /// <summary>
        /// A logger per class, used for debug-level Enter and Leave traces and for the
        /// constructor's error line.
        /// </summary>
        private readonly ILog m_Logger = LogManager.GetLogger(typeof(STIXDatabaseUtility));

        /// <summary>
        /// Opening the connection here means a failed connection fails construction. The error is
        /// logged in full, then throw; rethrows it with its stack trace intact, so the caller never
        /// receives an instance.
        /// </summary>
        public STIXDatabaseUtility(string dbConnectionString) : base(dbConnectionString)
        {
            try
            {
                base.OpenConnection();
            }
            catch (Exception ex)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: Create DatabaseUtility failed = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Returns one page of STIX files. The ref argument receives the number of all matches
        /// before paging and keeps the caller's value if the query throws.
        /// </summary>
        public List<IOCFile> GetFilingCabinet(FilingCabinetParam param, ref int dataTotalCountWithoutPagination)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function",
                                GetType().Name,
                                MethodBase.GetCurrentMethod().Name);

            string strSQLCmd = "sp_IOCs_QuerySTIXFile";

            //
            // Setup parameters for sp_IOCs_QuerySTIXFile
            //
            AddSqlParameter("FileHashIDs", SqlDbType.VarChar, param.FileHashIDs.Length > 0 ? param.FileHashIDs : (object)DBNull.Value);
            // Empty filters go to the procedure as NULL, so an empty string is never sent for
            // either one.
            AddSqlParameter("FuzzyMatchString", SqlDbType.NVarChar, param.FuzzyMatchString.Length > 0 ? param.FuzzyMatchString : (object)DBNull.Value);
            AddSqlParameter("PageNumber", SqlDbType.Int, param.PageNumber);
            AddSqlParameter("PageSize", SqlDbType.Int, param.PageSize);
            // The enums are passed as their integer values, so the procedure's numbering must
            // match the enum members.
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
            // This output is read back by this exact name once the procedure has run, so the name
            // here and in the lookup below must match.
            AddSQLParameter(new SqlParameter
            {
                ParameterName = "@DataTotalCountWithoutPagination",
                SqlDbType = SqlDbType.Int,
                Direction = ParameterDirection.Output
            });

            List<IOCFile> iocFiles;
            try
            {
                iocFiles = ExecuteSqlReaderWithObject<IOCFile>(strSQLCmd, CommandType.StoredProcedure, false);

                // The value is available only after the reader call returns. If the procedure
                // leaves it NULL, the DBNull cannot be unboxed to int and the cast throws.
                dataTotalCountWithoutPagination = (int)SQLCommand.Parameters["@DataTotalCountWithoutPagination"].Value;
                m_Logger.DebugFormat("__{0}__: {1}: dataTotalCountWithoutPagination={2}",
                                    GetType().Name,
                                    MethodBase.GetCurrentMethod().Name,
                                    dataTotalCountWithoutPagination);
            }
            finally
            {
                // Both collections are cleared so the next call on this instance starts with no
                // parameters, whether or not the query or the cast throws.
                ClearSQLParameters();
                SQLCommand.Parameters.Clear();
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function",
                                        GetType().Name,
                                        MethodBase.GetCurrentMethod().Name);

            return iocFiles;
        }

        /// <summary>
        /// Fetches extracting info for the hash IDs through the procedure shared with the OpenIOC
        /// utility. Exceptions are not logged here and reach the caller as thrown.
        /// </summary>
        public List<FileExtractingInfo> GetFileExtractingInfos(string fileHashIDs)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function",
                                GetType().Name,
                                MethodBase.GetCurrentMethod().Name);

            string strSQLCmd = "sp_IOCs_QueryIOCFileExtractingInfo";

            //
            // Setup parameters for sp_IOCs_QueryIOCFileExtractingInfo
            //
            AddSqlParameter("FileHashIDs", SqlDbType.VarChar, fileHashIDs);
            // The OpenIOC utility sends 1 to the same procedure, so FileType 2 is what separates
            // the two callers' lookups.
            AddSqlParameter("FileType", SqlDbType.Int, 2);

            List<FileExtractingInfo> fileExtractingInfos = ExecuteSqlReaderWithObject<FileExtractingInfo>(strSQLCmd, CommandType.StoredProcedure, true);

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

            string strSQLCmd = "sp_IOCs_AddSTIXFile";

            AddedFileResult enumResult;
            try
            {
                //
                // Setup parameters for sp_IOCs_AddSTIXFile
                //
                AddSqlParameter("FileHashID", SqlDbType.VarChar, param.FileHashID);
                AddSqlParameter("FileName", SqlDbType.NVarChar, param.FileName);
                AddSqlParameter("FileContent_BASE64", SqlDbType.VarChar, param.FileContent_BASE64);
                AddSqlParameter("UploadedFrom", SqlDbType.Int, (int)param.UploadedFrom);
                AddSqlParameter("UploadedBy", SqlDbType.NVarChar, param.UploadedBy);
                // Title is sent as it is, so an unset Title arrives as an empty string, not NULL.
                AddSqlParameter("Title", SqlDbType.NVarChar, param.Title);
                AddSQLParameter(new SqlParameter
                {
                    ParameterName = "@Result",
                    SqlDbType = SqlDbType.Int,
                    Direction = ParameterDirection.Output
                });

                ExecuteSqlCommandNonQuery(strSQLCmd, CommandType.StoredProcedure, false);

                // Enum.ToObject turns any integer into an AddedFileResult, including codes the
                // enum does not name. A DBNull result would throw ArgumentException.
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

        /// <summary>
        /// Deletes the STIX file with the given hash ID and returns the status code together with
        /// the file name the procedure reports.
        /// </summary>
        public FileDeletedReponse DeleteFile(string fileHashID)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function",
                                GetType().Name,
                                MethodBase.GetCurrentMethod().Name);

            string strSQLCmd = "sp_IOCs_DeleteSTIXFile";

            FileDeletedReponse returnValue = new FileDeletedReponse();
            try
            {
                //
                // Setup parameters for sp_IOCs_DeleteSTIXFile
                //
                AddSqlParameter("FileHashID", SqlDbType.VarChar, fileHashID);

                AddSQLParameter(new SqlParameter
                {
                    ParameterName = "@Result",
                    SqlDbType = SqlDbType.Int,
                    Direction = ParameterDirection.Output
                });

                // An output string needs an explicit Size in SqlClient. The value 256 matches the
                // FileName length limit on uploads.
                AddSQLParameter(new SqlParameter
                {
                    ParameterName = "@FileName",
                    SqlDbType = SqlDbType.NVarChar,
                    Size = 256,
                    Direction = ParameterDirection.Output
                });

                ExecuteSqlCommandNonQuery(strSQLCmd, CommandType.StoredProcedure, false);

                returnValue.DeletedStatus = (DeletedFileResult)Enum.ToObject(typeof(DeletedFileResult), SQLCommand.Parameters["@Result"].Value);
                // A NULL file name comes back as String.Empty, never null.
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
        /// Passing false tells the inherited Dispose that the call comes from the finalizer,
        /// following the dispose pattern.
        /// </summary>
        ~STIXDatabaseUtility()
        {
            Dispose(false);
        }
    }
}
