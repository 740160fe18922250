/*
 * Looks up a single server GUID in tb_ServerList by a fixed product ID, opening its own connection
 * on each call.
 */
using System.Xml.Xsl;
using System.Xml.Serialization;
using System.Data;
using System.Data.SqlClient;

using log4net;
using EncryptDecrypt = AlmeZo.CALLEDOR.Utilities.WebUtilities.EncryptDecrypt;

namespace AlmeZo.CALLEDOR.Utilities.ACKeyUtility
{
    public class CLPUtility
    {
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(ACKeyUtility));

        /*data member*/
        private string      m_connString = string.Empty;

        public CLPUtility(string connString)
        {
            this.m_connString = connString;
        }
        /// <summary>
        /// Returns the ServerID of the first row whose ProductID is 31100; with no ORDER BY, the
        /// database decides which row comes first among several. With no match it logs and returns
        /// an empty string, so callers must check for empty rather than null.
        /// </summary>
        public string GetSCOGuid()
        {
            using (SqlConnection sqlConn    = new SqlConnection(m_connString))
            {
                sqlConn.Open();
                using (SqlCommand sqlCmd    = new SqlCommand(@"SELECT ServerID FROM tb_ServerList WHERE ProductID = 31100 ", sqlConn))
                {
                    using (SqlDataReader sqlReader  = sqlCmd.ExecuteReader())
                    using (DataTable dt             = new DataTable())
                    {
                        dt.Load(sqlReader);
                        if (dt.Rows.Count > 0)
                        {
                            return dt.Rows[0]["ServerID"].ToString();
                        }

                        m_logger.InfoFormat("There is no SCO entry in tb_ServerList"); 
                        return string.Empty;
                    }
                }
            }
        }
    }
}
