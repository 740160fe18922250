/*
 * Loads threat-intelligence CSV files from fixed folders under ProductData\TI into SQL Server,
 * then moves each handled file into the Backup folder. Import first handles every file in the
 * Archive folder. It registers each file name as a data source through a stored procedure, and if
 * no rows for that source are in tb_ThreatIntelligenceInfo yet, it bulk-copies the file there with
 * Type 0, the source ID and one timestamp. Next, if the TI folder holds any files, it prunes old
 * backups, empties tb_ThreatIntelligenceInfoTmp and bulk-copies each CSV into it with Type 1 and
 * data source 0. SetConnectionPool must be called first, because every database step uses the
 * static pool.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using LumenWorks.Framework.IO.Csv;
using AlmeZo.CALLEDOR.Utilities.DB;

namespace AlmeZo.CALLEDOR.LogProcessor.OfflineBatch
{
    public class ThreatIntelligenceInfo
    {
        /// <summary>
        /// Relative paths, so they resolve against the process's current directory, not the
        /// assembly location.
        /// </summary>
        private static readonly string m_strArchivedDataFolderPath = ".\\ProductData\\TI\\Archive";
        private static readonly string m_strDataFolderPath = ".\\ProductData\\TI";
        /// <summary>
        /// Backup sits inside the TI folder; BackupCommaSeparatedValues builds each destination by
        /// replacing the TI prefix of a path with this one.
        /// </summary>
        private static readonly string m_strBackupFolderPath = ".\\ProductData\\TI\\Backup";

        private static readonly string m_strTargetTableName = "tb_ThreatIntelligenceInfo";
        private static readonly string m_strTypeColumnName = "Type";
        private static readonly string m_strDataSourceColumnName = "DataSource";
        private static readonly string m_strLastUpdateTimeColumnName = "LastUpdateTime";
        private static readonly string m_strTempTableName = "tb_ThreatIntelligenceInfoTmp";

        /// <summary>
        /// ImportArchive treats data-source IDs at or below this value as not registered. The same
        /// value 0 is written as DataSource for rows from the TI folder.
        /// </summary>
        private static readonly int m_iInvalidDataSourceID = 0;
        /// <summary>
        /// Counts distinct creation days, not files, kept in the backup folder.
        /// </summary>
        private static readonly int m_iMaxBackupCount = 30;

        /// <summary>
        /// Shared by all instances; stays null until SetConnectionPool runs.
        /// </summary>
        private static IConnectionPool m_cpConnPool;

        public static void SetConnectionPool(TmConnectionPool tcpConnPool)
        {
            m_cpConnPool = tcpConnPool;
            Logger.Instance.Info("ThreatIntelligenceInfo: Set connection pool.");
        }

        /// <summary>
        /// Maps CSV header names to target column names for the bulk copy. The lookup is
        /// case-sensitive, so a header that differs in case is mapped to a column of its own name
        /// instead.
        /// </summary>
        private Dictionary<string, string> m_dictColumnMapping = new Dictionary<string, string>();

        public ThreatIntelligenceInfo()
        {
            m_dictColumnMapping.Add("THREAT NAME", "DetectionName");
            m_dictColumnMapping.Add("OVERALL RISK RATING", "OverallRiskRating");
            m_dictColumnMapping.Add("DAMAGE POTENTIAL", "DamagePotential");
            m_dictColumnMapping.Add("DISTRIBUTION POTENTIAL", "DistributionPotential");
            m_dictColumnMapping.Add("INFORMATION EXPOSURE", "InformationExposureRating");
            m_dictColumnMapping.Add("REPORTED INFECTION", "ReportedInfection");
        }

        /// <summary>
        /// import threat intelligence info.
        /// </summary>
        public bool Import()
        {
            // Each file's result is folded in with &=, which does not short-circuit. So every file
            // is still tried after one fails, and the method returns false if any single file
            // failed.
            bool blnOk = true;

            // start merge csv archive cycles
            string[] strArchivedFilePaths = Directory.GetFiles(m_strArchivedDataFolderPath);
            // Directory.GetFiles lists only files directly in the folder, not in subfolders. A
            // missing folder makes it throw, and nothing in this method catches that.
            foreach (string strArchivedFilePath in strArchivedFilePaths)
            {
                blnOk &= ImportArchive(strArchivedFilePath);
            }
            // end merge csv archive cycles

            // start import csv cycles
            string[] strFilePaths = Directory.GetFiles(m_strDataFolderPath);
            // With no files in TI, the backup folder and temp table are left untouched, so the
            // temp table keeps its previous contents.
            if (strFilePaths.Length > 0)
            {
                // Pruning runs before this run's files are moved into Backup, so they are not
                // counted yet.
                PurgeBackupFolder();
                TruncateTable();

                //must import csv from recently to old
                List<string> lsFilePaths = new List<string>(strFilePaths);
                // Sorted by full path and then reversed, so files are imported in descending name
                // order, for example b.csv before a.csv.
                lsFilePaths.Sort();
                lsFilePaths.Reverse();
                foreach (string strFilePath in lsFilePaths)
                {
                    blnOk &= Import(strFilePath);
                }
            }
            // end import csv cycles

            return blnOk;
        }

        /// <summary>
        ///  purge the oldest files if the number of file count grater than backup max count.
        /// </summary>
        private void PurgeBackupFolder()
        {
            // Groups files by the calendar day of their creation time and keeps only the 30 newest
            // days. With files on 32 distinct days, iPurgeAmount is 2 and every file of the two
            // oldest days is deleted. Only files directly in Backup are counted. Any error stops
            // the purge at that point and is logged, not thrown.
            Logger.Instance.DebugFormat("Start to purge backup folder - {0}", m_strBackupFolderPath);
            try
            {
                Dictionary<DateTime, List<string>> dictGroupByDateFiles = new Dictionary<DateTime, List<string>>();

                // start group the backup files by creation date
                DirectoryInfo directoryInfo = new DirectoryInfo(m_strBackupFolderPath);
                FileInfo[] fileInfos = directoryInfo.GetFiles();
                foreach (FileInfo fileInfo in fileInfos)
                {
                    DateTime dtDate = fileInfo.CreationTime.Date;
                    if (dictGroupByDateFiles.ContainsKey(dtDate))
                    {
                        dictGroupByDateFiles[dtDate].Add(fileInfo.Name);
                    }
                    else
                    {
                        Logger.Instance.DebugFormat("File creation date = {0}", dtDate.ToString("yyyy/MM/dd"));
                        List<string> lsFileNames = new List<string>();
                        lsFileNames.Add(fileInfo.Name);
                        dictGroupByDateFiles.Add(dtDate, lsFileNames);
                    }
                }
                // end group the backup files by creation date

                if (dictGroupByDateFiles.Count > m_iMaxBackupCount)
                {
                    // start purge the oldest backup files
                    int iPurgeAmount = dictGroupByDateFiles.Count - m_iMaxBackupCount;
                    // DateTime keys sort oldest first, so the first iPurgeAmount keys are the days
                    // to delete.
                    List<DateTime> keys = new List<DateTime>(dictGroupByDateFiles.Keys);
                    keys.Sort();
                    for (int i = 0; i < iPurgeAmount; i++)
                    {
                        foreach (string strFileName in dictGroupByDateFiles[keys[i]])
                        {
                            string strFilePath = Path.Combine(m_strBackupFolderPath, strFileName);
                            File.Delete(strFilePath);
                            Logger.Instance.DebugFormat("File - {0} is purged!", strFilePath);
                        }
                    }
                    // end purge the oldest backup files
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("Exception occurs! Ignore it.", ex);
            }
            Logger.Instance.DebugFormat("End to purge backup folder - {0}", m_strBackupFolderPath);
        }

        /// <summary>
        /// truncate temp table.
        /// </summary>
        private void TruncateTable()
        {
            // Empties the temp table so it holds only this run's files. Errors are not caught
            // here, so they end Import() with an exception before any TI file is read.
            Logger.Instance.DebugFormat("Start to truncate table - {0}", m_strTempTableName);
            using (IAutoConn autoConn = m_cpConnPool.GetConnection())
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.Connection = autoConn.SqlConn;
                    cmd.CommandText = string.Format("TRUNCATE TABLE {0}", m_strTempTableName);
                    cmd.ExecuteNonQuery();
                }
            }
            Logger.Instance.DebugFormat("End to truncate table - {0}", m_strTempTableName);
        }

        private bool ImportArchive(string strFilePath)
        {
            // Returns false when the file could not be registered or when any step throws. Not
            // registered means an ID at or below 0, including the -1 InsertDataSource returns when
            // the procedure yields no row. In both cases the file stays in Archive and is tried
            // again on the next Import call.
            Logger.Instance.Info("ImportArchive(string) ==>");
            bool blnOk = true;
            try
            {
                string strDataSourceName = Path.GetFileName(strFilePath);
                int iDataSourceID = InsertDataSource(strDataSourceName);
                Logger.Instance.DebugFormat("Data file name = {0}, ID = {1}", strDataSourceName, iDataSourceID);
                // Rows already carrying this ID in the target table mean the file was imported
                // before. It is then only moved to Backup and counted as success.
                if (IsImported(iDataSourceID))
                {
                    Logger.Instance.WarnFormat("Data file - {0} is imported! Just backup it.", strDataSourceName);
                    BackupCommaSeparatedValues(strFilePath);
                }
                else if (iDataSourceID > m_iInvalidDataSourceID)
                {
                    Logger.Instance.DebugFormat("Start to import data from file - {0}", strFilePath);
                    DataTable dtSource = ReadCommaSeparatedValues(strFilePath);
                    dtSource.TableName = m_strTargetTableName;
                    Logger.Instance.DebugFormat("Total column count = {0}, row count = {1}", dtSource.Columns.Count, dtSource.Rows.Count);

                    foreach (DataColumn column in dtSource.Columns)
                    {
                        // Columns loaded from a data reader can come back read-only, which would
                        // make the cell rewrites below throw.
                        column.ReadOnly = false;
                    }
                    dtSource.Columns.Add(m_strTypeColumnName, Type.GetType("System.Int16"));
                    dtSource.Columns.Add(m_strDataSourceColumnName, Type.GetType("System.Int32"));
                    dtSource.Columns.Add(m_strLastUpdateTimeColumnName, Type.GetType("System.DateTime"));

                    DateTime dtNow = DateTime.Now;
                    foreach (DataRow dr in dtSource.Rows)
                    {
                        dr.BeginEdit();
                        foreach (DataColumn column in dtSource.Columns)
                        {
                            if (column.ColumnName != m_strTypeColumnName &&
                                column.ColumnName != m_strDataSourceColumnName &&
                                column.ColumnName != m_strLastUpdateTimeColumnName)
                            {
                                // Blank cells and the text NULL, in any case, become the text "0".
                                // The three added columns are skipped because they are filled just
                                // below.
                                if (dr[column].ToString().ToUpper() == "NULL" || dr[column].ToString() == "")
                                    dr[column] = 0.ToString();
                            }
                        }
                        dr[m_strTypeColumnName] = 0;
                        dr[m_strDataSourceColumnName] = iDataSourceID;
                        // All rows of one file share the same timestamp, taken once before the
                        // loop.
                        dr[m_strLastUpdateTimeColumnName] = dtNow;
                    }
                    // Ends the row edits opened by BeginEdit before the table is handed to the
                    // bulk copy.
                    dtSource.AcceptChanges();

                    WriteToDatabase(dtSource);
                    // Reached only after the bulk copy returns, so a failed copy leaves the file
                    // in Archive.
                    BackupCommaSeparatedValues(strFilePath);
                    Logger.Instance.DebugFormat("End to import data from file - {0}", strFilePath);
                }
                else
                {
                    blnOk = false;
                }
            }
            catch (Exception ex)
            {
                blnOk = false;
                Logger.Instance.Error("Exception occurs!", ex);
                Logger.Instance.ErrorFormat("Fail to import data from file - {0}", strFilePath);
            }
            Logger.Instance.Info("ImportArchive(string) <==");
            return blnOk;
        }

        /// <summary>
        /// import csv file to target table
        /// </summary>
        /// <param name="strFilePath">full path of csv file</param>
        private bool Import(string strFilePath)
        {
            Logger.Instance.Info("Import(string) ==>");
            bool blnOk = true;
            // The extension is compared in lower case, so .CSV is accepted. Other files are
            // logged, left in the TI folder and do not make the result false.
            string strExtension = Path.GetExtension(strFilePath).ToLower();
            if (strExtension == ".csv")
            {
                try
                {
                    Logger.Instance.DebugFormat("Start to import data from file - {0}", strFilePath);
                    DataTable dtSource = ReadCommaSeparatedValues(strFilePath);
                    // Rows go to the temp table, not the target table, and get no LastUpdateTime
                    // column.
                    dtSource.TableName = m_strTempTableName;
                    Logger.Instance.DebugFormat("Total column count = {0}, row count = {1}", dtSource.Columns.Count, dtSource.Rows.Count);

                    foreach (DataColumn column in dtSource.Columns)
                    {
                        column.ReadOnly = false;
                    }
                    dtSource.Columns.Add(m_strTypeColumnName, Type.GetType("System.Int16"));
                    dtSource.Columns.Add(m_strDataSourceColumnName, Type.GetType("System.Int32"));

                    foreach (DataRow dr in dtSource.Rows)
                    {
                        dr.BeginEdit();
                        foreach (DataColumn column in dtSource.Columns)
                        {
                            if (column.ColumnName != m_strTypeColumnName &&
                                column.ColumnName != m_strDataSourceColumnName)
                            {
                                if (dr[column].ToString().ToUpper() == "NULL" || dr[column].ToString() == "")
                                    dr[column] = 0.ToString();
                            }
                        }
                        // Type 1 with data source 0 marks rows from the TI folder, against Type 0
                        // with a registered ID for archive rows.
                        dr[m_strTypeColumnName] = 1;
                        dr[m_strDataSourceColumnName] = 0;
                    }
                    dtSource.AcceptChanges();

                    WriteToDatabase(dtSource);
                    BackupCommaSeparatedValues(strFilePath);
                    Logger.Instance.DebugFormat("End to import data from file - {0}", strFilePath);
                }
                catch (Exception ex)
                {
                    blnOk = false;
                    Logger.Instance.Error("Exception occurs!", ex);
                    Logger.Instance.ErrorFormat("Fail to import data from file - {0}", strFilePath);
                    // A file that fails to import is moved to the backup folder, so it is not retried.
                    BackupCommaSeparatedValues(strFilePath);
                }
            }
            else
            {
                Logger.Instance.WarnFormat("Unsupported file format - {0}", strFilePath);
            }
            Logger.Instance.Info("Import(string) <==");
            return blnOk;
        }

        private int InsertDataSource(string strDataSourceName)
        {
            // Stays -1 when the procedure returns no rows. The ID column must hold an int or the
            // cast throws, and ImportArchive catches that.
            int iID = -1;
            DataTable dtSource = new DataTable();
            using (IAutoConn autoConn = m_cpConnPool.GetConnection())
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.CommandText = "sp_ThreatIntelligence_InsertDataSource";
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Connection = autoConn.SqlConn;
                    cmd.Parameters.Add("@DataSourceName", SqlDbType.NVarChar, 254).Value = strDataSourceName;
                    SqlDataAdapter dAdapter = new SqlDataAdapter(cmd);
                    dAdapter.Fill(dtSource);
                }
            }
            if (dtSource.Rows.Count > 0)
            {
                iID = (int)dtSource.Rows[0]["ID"];
            }
            return iID;
        }
        private bool IsImported(int iDataSourceID)
        {
            bool blnImported = false;
            using (IAutoConn autoConn = m_cpConnPool.GetConnection())
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    // Table and column names come from the constants; only the ID is passed as a
                    // parameter. The batch returns 1 or 0, which ExecuteScalar hands back as an
                    // int. NOLOCK reads without waiting on locks held by other writers.
                    cmd.CommandText = string.Format("IF EXISTS(SELECT * FROM {0} WITH(NOLOCK) WHERE {1} = @iDataSource) SELECT 1 ELSE SELECT 0", m_strTargetTableName, m_strDataSourceColumnName);
                    cmd.CommandType = CommandType.Text;
                    cmd.Connection = autoConn.SqlConn;
                    cmd.Parameters.Add("@iDataSource", SqlDbType.Int).Value = iDataSourceID;
                    int iResult = (int)cmd.ExecuteScalar();
                    if (iResult == 1)
                    {
                        blnImported = true;
                    }
                }
            }
            return blnImported;
        }

        /// <summary>
        /// read plain text comma separated value.
        /// </summary>
        /// <param name="strFilePath">the source file path to be read.</param>
        /// <returns>the data table contents.</returns>
        private DataTable ReadCommaSeparatedValues(string strFilePath)
        {
            DataTable dtSource = new DataTable();
            // Header names become the DataTable column names that WriteToDatabase matches against
            // the mapping dictionary.
            using (CsvReader csvSource = new CsvReader(new StreamReader(strFilePath), true)) // true means it has header
            {
                dtSource.Load(csvSource);
            }
            return dtSource;
        }

        /// <summary>
        /// inserttodatabase.
        /// </summary>
        /// <param name="dtSource">source data table.</param>
        private void WriteToDatabase(DataTable dtSource)
        {
            // The destination is the table name set on dtSource, so the same method writes to
            // either the target or the temp table. Every column gets an explicit mapping,
            // including the ones added during import. Names not in the dictionary map to a column
            // of the same name, which must exist in the destination or the copy fails.
            using (IAutoConn autoConn = m_cpConnPool.GetConnection())
            {
                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(autoConn.SqlConn))
                {
                    // Seconds; raised from the SqlBulkCopy default of 30 so large files can
                    // finish.
                    bulkCopy.BulkCopyTimeout = 300;
                    bulkCopy.DestinationTableName = dtSource.TableName;

                    //start mapping the source columns with target table name
                    foreach (DataColumn column in dtSource.Columns)
                    {
                        if (m_dictColumnMapping.ContainsKey(column.ColumnName))
                        {
                            Logger.Instance.DebugFormat("ColumnMappings.Add({0}, {1})", column.ColumnName, m_dictColumnMapping[column.ColumnName]);
                            bulkCopy.ColumnMappings.Add(column.ColumnName, m_dictColumnMapping[column.ColumnName]);
                        }
                        else
                        {
                            Logger.Instance.DebugFormat("ColumnMappings.Add({0}, {1})", column.ColumnName, column.ColumnName);
                            bulkCopy.ColumnMappings.Add(column.ColumnName, column.ColumnName);
                        }
                    }
                    // end mapping the source columns with target table name
                    bulkCopy.WriteToServer(dtSource);
                }
            }
        }

        /// <summary>
        /// move the file into the backup folder.
        /// </summary>
        /// <param name="strFilePath">string variable, the plain text comma separated value, which is fully qualified file path.</param>
        private void BackupCommaSeparatedValues(string strFilePath)
        {
            try
            {
                string strDestFilePath = strFilePath.Replace(m_strDataFolderPath, m_strBackupFolderPath);
                Directory.CreateDirectory(Path.GetDirectoryName(strDestFilePath));
                // File.Move throws if the destination exists, so an older copy of the same name is
                // deleted first; deleting a missing file is not an error.
                File.Delete(strDestFilePath);
                File.Move(strFilePath, strDestFilePath);
            }
            catch (Exception ex)
            {
                // If the move fails, the file stays where it was and is picked up again on the
                // next Import call.
                Logger.Instance.Error("Exception occurs! Ignore it.", ex);
            }
        }
    }
}
