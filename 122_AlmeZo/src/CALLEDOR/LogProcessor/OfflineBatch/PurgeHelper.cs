/*
 * Deletes aged files under the product install folder for an offline batch job. The install path
 * comes from the system configuration XML and is kept in a static field shared by every instance;
 * the first purge call that finds it empty loads it. PurgeSODataCSVFiles reads a purge policy row
 * from the database through a small reflection-based mapper that fills entity properties from
 * reader columns. It then removes old imported CSV files and runs the report folder purge. Query
 * state (connection, command, reader, parameter list) lives in instance fields, so an instance
 * runs one query at a time and must close its reader before starting the next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;

using AlmeZo.CALLEDOR.LogProcessor;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.LogProcessor.OfflineBatch
{
    //PurgeHelper is to process the purging jobs, the main purpose is to delete(purge) the outdated files on the disk.
    public class PurgeHelper
    {
        private readonly ILog m_Logger = LogManager.GetLogger(typeof(PurgeHelper));
        /// <summary>
        /// Applied as the CommandTimeout of every command built by InitSqlCommand.
        /// </summary>
        private readonly int SQL_TIMEOUT = 30;//Second

        /// <summary>
        /// Assigned by GetSOPurgeSettings from the connection pool before its query and closed in
        /// its finally block; ExecuteSqlReader runs on whatever connection is held here.
        /// </summary>
        private SqlConnection m_Connection;
        /// <summary>
        /// Replaced by each ExecuteSqlReader call, and CloseSqlReader uses both command and reader,
        /// so a second query must not start while a reader from this instance is still open.
        /// </summary>
        private SqlCommand m_Command;
        private SqlDataReader m_Reader;
        /// <summary>
        /// Parameters accumulate for one query and are cleared before the next parameterised
        /// query is built.
        /// </summary>
        private List<SqlParameter> m_Parameters = new List<SqlParameter>();
        /// <summary>
        /// Static, so a path loaded by one instance is reused by all later instances; an empty
        /// value means it has not been loaded yet.
        /// </summary>
        private static string m_InstallPath = string.Empty;
        /// <summary>
        /// Static lock object, so PurgeSODataCSVFiles runs one call at a time across all instances
        /// in the process.
        /// </summary>
        private static object m_Key = new object();

        #region private methods
        /// <summary>
        /// Reads the install path from the system configuration XML into the shared static field; a
        /// failure propagates to the calling purge method, which logs it and returns false.
        /// </summary>
        private void GetInstallPath()
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            try
            {
                SystemConfigurationXmlWrapper xmlUtil = new SystemConfigurationXmlWrapper(true);
                m_InstallPath = xmlUtil.GetValueByParameterName("m_strTMS_InstallPath");
                m_Logger.DebugFormat("__{0}__: {1}: installPath = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, m_InstallPath);
            }
            catch (Exception)
            {
                throw;
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Builds a fresh command on the given connection and attaches the parameters; a
        /// SqlParameter can belong to only one command's parameter collection, which is one reason
        /// the accumulated list is cleared and rebuilt before each query.
        /// </summary>
        private void InitSqlCommand(string command, SqlParameter[] parameters, CommandType type, SqlConnection connection)
        {
            m_Command = new SqlCommand(command, connection);
            m_Command.CommandType = type;
            m_Command.CommandTimeout = SQL_TIMEOUT;
            m_Command.Parameters.AddRange(parameters);
        }

        private void AddSQLParameter(SqlParameter parameter)
        {
            m_Parameters.Add(parameter);
        }

        private void AddParameter(string parameterName, SqlDbType dbType, object value)
        {
            AddSQLParameter(new SqlParameter
            {
                ParameterName = "@" + parameterName,
                SqlDbType = dbType,
                Value = value
            });
        }

        /// <summary>
        /// Runs the query with the parameters accumulated in m_Parameters on m_Connection and
        /// leaves the open reader in m_Reader. m_Connection must already be assigned, and the
        /// caller must consume the reader and then call CloseSqlReader.
        /// </summary>
        private void ExecuteSqlReader(string sqlCommand, CommandType type)
        {
            try
            {
                InitSqlCommand(sqlCommand, m_Parameters.ToArray(), type, m_Connection);
                m_Logger.DebugFormat("__{0}__: {1}: Command Type = {2} , SQL Command = {3}, Parameters = {4}"
                    , GetType().Name
                    , MethodBase.GetCurrentMethod().Name
                    , m_Command.CommandType
                    , m_Command.CommandText
                    , m_Command.Parameters.Count);
                m_Reader = m_Command.ExecuteReader();
            }
            catch (Exception)
            {
                throw;
            }
        }

        //Get the data by entity definition with reflection, T present an entity definition corresponding to DB fields
        private List<T> ExecuteSqlReaderWithObject<T>(string sqlCommand, CommandType type) where T : new()
        {
            m_Logger.DebugFormat("__{0}__: {1}: SQL Command = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, sqlCommand);

            Type entityType = typeof(T);
            m_Logger.DebugFormat("__{0}__: {1}: entityType.FullName = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, entityType.FullName);

            List<T> result = new List<T>();

            // Maps upper-cased column names to properties so the lookup in the read loop ignores
            // case. A property with a non-blank DisplayName is keyed by that name instead of its
            // own; e.g. EnabledAutoPurge is keyed as LPP_ENABLEDAUTOPURGE, which matches the
            // selected column LPP_EnabledAutoPurge. If two properties produce the same key, the
            // later one wins.
            Hashtable refFields = new Hashtable();
            PropertyInfo[] properties = entityType.GetProperties();
            m_Logger.DebugFormat("__{0}__: {1}: properties.Length = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, properties.Length);

            PropertyInfo property;
            foreach (var p in properties)
            {
                m_Logger.DebugFormat("__{0}__: {1}: Property Info = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, p.Name);
                if (Attribute.IsDefined(p, typeof(DisplayNameAttribute)))
                {
                    DisplayNameAttribute dna = (DisplayNameAttribute)Attribute.GetCustomAttribute(p, typeof(DisplayNameAttribute));
                    if (dna != null && !string.IsNullOrWhiteSpace(dna.DisplayName))
                    {
                        m_Logger.DebugFormat("__{0}__: {1}: Display Name = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, dna.DisplayName);
                        refFields[dna.DisplayName.ToUpper()] = p;
                    }
                    else
                    {
                        refFields[p.Name.ToUpper()] = p;
                    }
                }
                else
                {
                    refFields[p.Name.ToUpper()] = p;
                }
            }
            try
            {
                ExecuteSqlReader(sqlCommand, type);

                // A query that returns no rows yields an empty list rather than an error.
                if (m_Reader.HasRows)
                {
                    while (m_Reader.Read())
                    {
                        T item = new T();
                        for (int i = 0; i < m_Reader.FieldCount; i++)
                        {
                            // Columns with no matching property, or whose property has no setter,
                            // are skipped; properties with no matching column keep the value set
                            // by the parameterless constructor.
                            property = (PropertyInfo)refFields[m_Reader.GetName(i).ToUpper()];
                            if (property != null && property.CanWrite)
                            {
                                var value = m_Reader.GetValue(i);
                                // A database NULL is passed to the setter as null rather than as
                                // the DBNull object.
                                property.SetValue(item, value == DBNull.Value ? null : value, null);
                            }
                        }
                        result.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: SQL Exception={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, ex.ToString());
                throw;
            }
            finally
            {
                // Runs on both success and failure, so the reader is closed before
                // GetSOPurgeSettings closes the connection.
                CloseSqlReader();
            }


            return result;
        }

        /// <summary>
        /// Cancelling the command first lets Close return without reading through any rows the
        /// caller did not consume.
        /// </summary>
        private void CloseSqlReader()
        {
            m_Command.Cancel();
            m_Reader.Close();
        }

        #endregion

        #region Customized Classes
        //The entity definition represent the database field
        [Description("The settings for Log Maintain on UI")]
        [DisplayName("tb_LogPurgePolicy")]
        public class LogPurgePolicy
        {
            /// <summary>
            /// The mapper reads only property-level DisplayName attributes, so these names must
            /// equal the selected column names; the property names themselves do not have to match.
            /// </summary>
            [DisplayName("LPP_EnabledAutoPurge")]
            public bool EnabledAutoPurge { get; set; }

            [DisplayName("LPP_DaysToKeepLogs")]
            public int DaysToKeepLogs { get; set; }
        }



        /// <summary>
        /// Carries one CSV file's full path and creation time from QuerySODataCSVInfoOnPurging to
        /// the deleting loop.
        /// </summary>
        public class SODataCSVInfo
        {
            public string FullName { get; set; }

            public DateTime CreatedTime { get; set; }
        }
        #endregion

        public string InstallPath
        {
            get { return m_InstallPath; }
        }

        /// <summary>
        /// Recursively deletes each subfolder of OutputReports whose last write time is more than 7
        /// days ago; e.g. a folder last written 7.5 days ago gives TotalDays 7.5 and is deleted,
        /// while one written exactly 7 days ago is kept. Files directly in OutputReports are not
        /// touched. Any exception stops the loop and returns false, leaving earlier deletions in
        /// place.
        /// </summary>
        public bool PurgeReportTemplateFiles()
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            bool result = false;

            try
            {
                // Taken once so every folder is measured against the same instant.
                DateTime currentTime = DateTime.Now;

                if (string.IsNullOrEmpty(InstallPath))
                {
                    GetInstallPath();
                }

                DirectoryInfo di = new DirectoryInfo(Path.Combine(InstallPath, @"WebUI\exports\OutputReports\"));
                
                foreach (var dirInfo in di.GetDirectories())
                {
                    if ((currentTime - dirInfo.LastWriteTime).TotalDays > 7)
                    {
                        m_Logger.DebugFormat("__{0}__: {1}: Purge Folder:{2}", GetType().Name, MethodBase.GetCurrentMethod().Name, dirInfo.Name);
                        dirInfo.Delete(true);  //delete the folder
                    }
                }

                result = true;
            }
            catch (Exception ex)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: Purge Failed = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, ex.ToString());
            }  

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            return result;
        }

        /// <summary>
        /// Holds the static lock while it reads the policy, deletes CSV files older than the
        /// policy's retention and then purges the report folders. The return value is the report
        /// purge result, so a successful CSV deletion alone does not make it true. A failure in the
        /// policy query or the CSV deletion skips the report purge and returns false.
        /// </summary>
        public bool PurgeSODataCSVFiles()
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            bool result = false;

            try
            {
                if (string.IsNullOrEmpty(InstallPath))
                {
                    GetInstallPath();
                }

                lock (m_Key)
                {

                    LogPurgePolicy policy = GetSOPurgeSettings();
                    m_Logger.DebugFormat("__{0}__: {1}: Purge or not = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, policy.EnabledAutoPurge.ToString());
                    m_Logger.DebugFormat("__{0}__: {1}: The days to keep it = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, policy.DaysToKeepLogs.ToString());

                    // With auto purge off, or with no policy row (the default entity has false),
                    // no CSV file is deleted, but report folders are still purged.
                    if (policy.EnabledAutoPurge)
                    {
                        DateTime currentTime = DateTime.Now;

                        // The deadline is now minus the retention in days; e.g. DaysToKeepLogs 30
                        // deletes CSV files created more than 30 days ago. A single failed delete
                        // ends the loop.
                        foreach (var file in QuerySODataCSVInfoOnPurging(currentTime.AddDays(Convert.ToDouble(policy.DaysToKeepLogs * -1))))
                        {
                            m_Logger.DebugFormat("__{0}__: {1}: file = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, file.FullName);
                            File.Delete(file.FullName);
                        }
                    }

                    result = PurgeReportTemplateFiles();
                }
            }
            catch (Exception ex)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: Purge Failed = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, ex.ToString());
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            return result;
        }

        /// <summary>
        /// Lists top-level .csv files in the ImportSO temp folder that were created strictly before
        /// the deadline; subfolders are not searched. ToList materializes the list, so the caller
        /// deletes files only after the directory has been fully read.
        /// </summary>
        private List<SODataCSVInfo> QuerySODataCSVInfoOnPurging(DateTime deadline)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            m_Logger.DebugFormat("__{0}__: {1}: The deadline is = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, deadline.ToString("yyyy/MM/dd HH:mm:ss"));

            DirectoryInfo dirInfo = new DirectoryInfo(Path.Combine(InstallPath, @"WebUI\WebApp\App_Data\temp\ImportSO\"));

            var result = dirInfo.EnumerateFiles("*.csv", SearchOption.TopDirectoryOnly)
                .Where(file => file.CreationTime < deadline)
                .Select(file => new SODataCSVInfo { CreatedTime = file.CreationTime, FullName = file.FullName });

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            return result.ToList();
        }

        /// <summary>
        /// Opens a pooled connection, queries the policy row for message log type 100 and closes
        /// the connection in finally. With no row it returns a new LogPurgePolicy, whose defaults
        /// are auto purge off and zero days; with several rows it uses the first one read.
        /// </summary>
        private LogPurgePolicy GetSOPurgeSettings()
        {
            LogPurgePolicy result = new LogPurgePolicy();

            string sqlCommand = "SELECT LPP_EnabledAutoPurge ,LPP_DaysToKeepLogs FROM tb_LogPurgePolicy WITH (NOLOCK) WHERE CLF_MsgLogType = @" + "type";   //100 means SuspiciousObject

            int type = 100;

            try
            {
                m_Connection = ConnectionPoolSingleton.Instance().ConnPool.GetConnection().SqlConn;

                // Cleared so parameters from an earlier query on this instance are not sent again.
                m_Parameters.Clear();
                AddParameter("type", SqlDbType.Int, type);

                var list = ExecuteSqlReaderWithObject<LogPurgePolicy>(sqlCommand, CommandType.Text);

                if (list.Count > 0)
                {
                    result = list.FirstOrDefault();
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                m_Connection.Close();
            }

            
            return result;
        }

        //For ADSync Agent,the tools download expired should be deleted by OfflineBatchService  
        public bool PurgeADSyncAgentTool()
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            bool ret = true;
            try
            {
                if (string.IsNullOrEmpty(InstallPath))
                {
                    GetInstallPath();
                }
                SystemConfigurationXmlWrapper xmlUtil = new SystemConfigurationXmlWrapper(true);
                string FileNamePrefix = xmlUtil.GetValueByParameterName("m_strADSyncFileNamePrefix");
                string webUIDownFolder = InstallPath + @"WebUI\download\"; 

                DirectoryInfo webUIDownDir = new DirectoryInfo(webUIDownFolder);
                if (webUIDownDir.Exists)
                {
                    DateTime currentTime = DateTime.Now;
                    foreach (FileInfo f in webUIDownDir.GetFiles(FileNamePrefix  + "_*"))
                    {
                        // E.g. a file created 59 minutes ago is kept and one created 61 minutes
                        // ago is deleted.
                        if (f.CreationTime.AddHours(1) < currentTime)
                        {
                            f.Delete();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ret = false;
                m_Logger.ErrorFormat("__{0}__: {1}: Purge Failed = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, ex.ToString());
            }           

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            return ret;
        }
    }
}
