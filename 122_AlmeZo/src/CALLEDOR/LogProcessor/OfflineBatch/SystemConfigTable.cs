/*
 * Mirrors configuration values into the tb_SystemConfiguration table and keeps the server's UTC
 * offset there. Init must run first: it loads the configuration XML and stores a connection string
 * taken from a pooled connection, both of which the update methods need. UpdateSystemConfigureToDB
 * empties the table and reinserts every P element of the TVCS_SYSTEM_CONFIGURATION message.
 * UpdateUTCTimeOffsetInSystemConfigure upserts the offset row through its own connection and
 * caches the offset in minutes for getCMTimeOffset.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Xml.XPath;
using System.IO;
using log4net;
using AlmeZo.CALLEDOR.Utilities.DB;

namespace AlmeZo.CALLEDOR.LogProcessor.OfflineBatch
{
    public class SystemConfigTable
    {
        private static ILog m_log = LogManager.GetLogger(typeof(SystemConfigTable));

        /// <summary>
        /// Offset from UTC in minutes; it stays 0 until UpdateUTCTimeOffsetInSystemConfigure
        /// succeeds.
        /// </summary>
        private static int m_nTimeOffset = 0;
        private static XPathDocument m_xSysConf = null;

        private static String m_ConnString;
        public static int getCMTimeOffset()
        {
            return m_nTimeOffset;
        }
        /// <summary>
        /// A null file name throws before anything is loaded. The pooled connection is used only to
        /// read its connection string and is released by the using block.
        /// </summary>
        public static void Init(TmConnectionPool connPool, String sysConfXmlFile)
        {
            if (sysConfXmlFile == null)
            {
                throw new ArgumentNullException();
            }
            using (StreamReader sr = new FileInfo(sysConfXmlFile).OpenText())
            {
                m_xSysConf = new XPathDocument(sr);
            }
            using (IAutoConn aConn = connPool.GetConnection())
            {
                m_ConnString = aConn.SqlConn.ConnectionString;
            }
        }

        /// <summary>
        /// Runs on the caller's connection, which must be open. The table is truncated first and
        /// then each name/value pair is inserted; a row that fails is logged and skipped, so the
        /// table can end up with fewer rows than the XML has.
        /// </summary>
        public static void UpdateSystemConfigureToDB(SqlConnection conn)
        {
            if (conn == null)
            {
                throw new ArgumentNullException();
            }

            truncateOldRecords(conn);

            // because setting value in xml is not limited, using text might be safer
            using (SqlCommand cmd = new SqlCommand())
            {
                // there might be records written into the db, truncating is a must
                cmd.CommandText = "insert into tb_SystemConfiguration (name, value) values (@name, @value)";

                cmd.Connection = conn;

                cmd.Parameters.Add(new SqlParameter("@name", SqlDbType.VarChar));
                cmd.Parameters.Add(new SqlParameter("@value", SqlDbType.VarChar));

                XPathNodeIterator iter = m_xSysConf.CreateNavigator().Select("/Document/MSG[@Type='TVCS_SYSTEM_CONFIGURATION']/P");

                while (iter.MoveNext())
                {
                    try
                    {
                        // GetAttribute returns an empty string for a missing attribute, so such a
                        // row is inserted with an empty name or value.
                        String strKey = iter.Current.GetAttribute("Name", "");
                        String strValue = iter.Current.GetAttribute("Value", "");

                        cmd.Parameters["@name"].Value = strKey;
                        cmd.Parameters["@value"].Value = strValue;
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        m_log.WarnFormat("Unable to write {0} to DB", iter.Current.OuterXml);
                        m_log.Warn("Reason: ", ex);
                    }
                }
            }
        }

        private static void truncateOldRecords(SqlConnection conn)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                // truncate old records before inserting new one
                cmd.CommandText = "truncate table tb_SystemConfiguration";

                cmd.Connection = conn;

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts one row on the caller's open connection; a failure is logged and not thrown, so
        /// the caller cannot tell whether the row was written.
        /// </summary>
        public static void InsertIntoSystemConfigTable( SqlConnection conn, String strKey, String strValue)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.CommandText = "insert into tb_SystemConfiguration (name, value) values (@name, @value)";

                cmd.Connection = conn;

                cmd.Parameters.Add(new SqlParameter("@name", SqlDbType.VarChar));
                cmd.Parameters.Add(new SqlParameter("@value", SqlDbType.VarChar));

                try
                {
                    cmd.Parameters["@name"].Value = strKey;
                    cmd.Parameters["@value"].Value = strValue;
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    m_log.Warn("Reason: ", ex);
                }
            }
        }


        /// <summary>
        /// Writes the current local offset from UTC, in seconds as text, inserting the row when it
        /// is absent and updating it otherwise, and returns true only if the statement ran. Needs
        /// the connection string set by Init; a failure to open the connection is thrown, not
        /// caught.
        /// </summary>
        public static bool UpdateUTCTimeOffsetInSystemConfigure()
        {
            bool ret = false;
            // Clears cached culture and time zone data so a time zone change made while the
            // process runs is picked up.
            System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();

            TimeSpan tsTimeOffset = System.TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);

            using (SqlConnection conn = new SqlConnection(m_ConnString))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.CommandText = "IF NOT EXISTS (SELECT * FROM tb_SystemConfiguration WITH(NOLOCK) WHERE name = 'm_CALLEDORServerUTCTimeOffset') INSERT INTO tb_SystemConfiguration(name, value) values ('m_CALLEDORServerUTCTimeOffset', @value) ELSE UPDATE tb_SystemConfiguration SET value = @value WHERE name = 'm_CALLEDORServerUTCTimeOffset'";
                    conn.Open();
                    cmd.Connection = conn;
                    cmd.Parameters.Add(new SqlParameter("@value", SqlDbType.VarChar));
                    
                    try
                    {
                        cmd.Parameters["@value"].Value = tsTimeOffset.TotalSeconds.ToString();
                        m_log.DebugFormat(" Update SQL UTC Time Offset : {0}", tsTimeOffset.TotalSeconds.ToString());
                        cmd.ExecuteNonQuery();
                        ret = true;
                        // Stored in minutes using integer division; e.g. an offset of +5:30 is
                        // 19800 seconds and gives 330, and -3:30 is -12600 seconds and gives -210.
                        m_nTimeOffset = Convert.ToInt32(tsTimeOffset.TotalSeconds) / 60;
                    }
                    catch (Exception ex)
                    {
                        m_log.Warn("Reason: ", ex);
                    }
                }
            }


            return ret;
        }
    }
}
