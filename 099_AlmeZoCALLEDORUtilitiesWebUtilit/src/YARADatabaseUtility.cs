/*
 * Runs the stored procedures for YARA files over a SQL Server connection the constructor opens: a
 * paged list query, an add and a delete. Each method loads the inherited parameter helpers, runs
 * the procedure, then reads output values from the inherited SQLCommand. Those are state shared by
 * every call on the instance, so calls must not overlap. Each finally block clears both parameter
 * collections after outputs are read. The add call sends neither Title nor ShortDesc, and this
 * class has no extracting-info lookup.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;


using Framework = AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET;

using log4net;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Data;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIIOCsUtility
{
    public class YARADatabaseUtility : DatabaseUtility
    {
        /// <summary>
        /// A logger per class, used for debug-level Enter and Leave traces and for the
        /// constructor's error line.
        /// </summary>
        private readonly ILog m_Logger = LogManager.GetLogger(typeof(YARADatabaseUtility));

        /// <summary>
        /// A connection failure here fails construction. It is logged in full and rethrown with
        /// throw;, which keeps the original stack trace, so the caller never receives an instance.
        /// </summary>
        public YARADatabaseUtility(string dbConnectionString) : base(dbConnectionString)
        {
            try
            {
                base.OpenConnection();
            }
            catch (Exception ex)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: Create DatabaseUtility failed = {2}",
                                        GetType().Name,
                                        MethodBase.GetCurrentMethod().Name,
                                        ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Returns one page of YARA files and writes the count of all matches, ignoring paging,
        /// into the ref argument. A total of 0 still returns the list the reader produced, and the
        /// caller's value stays unchanged if the query throws.
        /// </summary>
        public List<IOCFile> GetFilingCabinet(FilingCabinetParam param, ref int dataTotalCountWithoutPagination)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function",
                                GetType().Name,
                                MethodBase.GetCurrentMethod().Name);

            string strSQLCmd = "sp_IOCs_QueryYARAFile";

            //
            // Setup parameters for sp_IOCs_QueryYARAFile
            //
            AddSqlParameter("FileHashIDs", SqlDbType.VarChar, param.FileHashIDs.Length > 0 ? param.FileHashIDs : (object)DBNull.Value);
            // Empty filter strings are sent as NULL, so the procedure sees no filter rather than
            // an empty one.
            AddSqlParameter("FuzzyMatchString", SqlDbType.NVarChar, param.FuzzyMatchString.Length > 0 ? param.FuzzyMatchString : (object)DBNull.Value);
            AddSqlParameter("PageNumber", SqlDbType.Int, param.PageNumber);
            AddSqlParameter("PageSize", SqlDbType.Int, param.PageSize);
            // The sort column and direction are passed as their enum integer values, so the
            // procedure's numbering must match the enum members.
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
            // The total comes back through this output, which is read by the same name after
            // execution; the two spellings must stay identical.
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

                // This is read only after the reader call has returned. A NULL output would be
                // DBNull, and the unboxing cast would throw InvalidCastException before the
                // finally block clears the parameters.
                dataTotalCountWithoutPagination = (int)SQLCommand.Parameters["@DataTotalCountWithoutPagination"].Value;
                m_Logger.DebugFormat("__{0}__: {1}: dataTotalCountWithoutPagination={2}",
                                    GetType().Name,
                                    MethodBase.GetCurrentMethod().Name,
                                    dataTotalCountWithoutPagination);
            }
            finally
            {
                // Both the helper's list and the command's own collection are cleared, whether or
                // not the query or the cast throws; leaving either one would carry these
                // parameters into the next call on this instance.
                ClearSQLParameters();
                SQLCommand.Parameters.Clear();
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function",
                                        GetType().Name,
                                        MethodBase.GetCurrentMethod().Name);

            return iocFiles;
        }

        public AddedFileResult AddFile(FileParam param)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function",
                                GetType().Name,
                                MethodBase.GetCurrentMethod().Name);

            string strSQLCmd = "sp_IOCs_AddYARAFile";

            AddedFileResult enumResult;
            try
            {
                //
                // Setup parameters for sp_IOCs_AddYARAFile
                //
                AddSqlParameter("FileHashID", SqlDbType.VarChar, param.FileHashID);
                AddSqlParameter("FileName", SqlDbType.NVarChar, param.FileName);
                // The file content travels as its Base64 text in a VarChar parameter, not as
                // binary.
                AddSqlParameter("FileContent_BASE64", SqlDbType.VarChar, param.FileContent_BASE64);
                AddSqlParameter("UploadedFrom", SqlDbType.Int, (int)param.UploadedFrom);
                AddSqlParameter("UploadedBy", SqlDbType.NVarChar, param.UploadedBy);
                AddSQLParameter(new SqlParameter
                {
                    ParameterName = "@Result",
                    SqlDbType = SqlDbType.Int,
                    Direction = ParameterDirection.Output
                });

                ExecuteSqlCommandNonQuery(strSQLCmd, CommandType.StoredProcedure, false);

                // Enum.ToObject maps any integer code, defined in AddedFileResult or not, without
                // throwing. A DBNull value would throw ArgumentException.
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
        /// Deletes the YARA file with the given hash ID and returns the status code with the file
        /// name reported by the procedure.
        /// </summary>
        public FileDeletedReponse DeleteFile(string fileHashID)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function",
                                GetType().Name,
                                MethodBase.GetCurrentMethod().Name);

            string strSQLCmd = "sp_IOCs_DeleteYARAFile";

            FileDeletedReponse returnValue = new FileDeletedReponse();
            try
            {
                //
                // Setup parameters for sp_IOCs_DeleteYARAFile
                //
                AddSqlParameter("FileHashID", SqlDbType.VarChar, fileHashID);

                AddSQLParameter(new SqlParameter
                {
                    ParameterName = "@Result",
                    SqlDbType = SqlDbType.Int,
                    Direction = ParameterDirection.Output
                });

                // SqlClient needs a Size on variable-length output strings. The value 256 matches
                // the FileName limit on uploads.
                AddSQLParameter(new SqlParameter
                {
                    ParameterName = "@FileName",
                    SqlDbType = SqlDbType.NVarChar,
                    Size = 256,
                    Direction = ParameterDirection.Output
                });

                ExecuteSqlCommandNonQuery(strSQLCmd, CommandType.StoredProcedure, false);

                returnValue.DeletedStatus = (DeletedFileResult)Enum.ToObject(typeof(DeletedFileResult), SQLCommand.Parameters["@Result"].Value);
                // A NULL name is turned into String.Empty, so FileName is never null.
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
        /// Calls Dispose(false) as the dispose pattern does from a finalizer, marking that the call
        /// does not come from user code.
        /// </summary>
        ~YARADatabaseUtility()
        {
            Dispose(false);
        }
    }
}
