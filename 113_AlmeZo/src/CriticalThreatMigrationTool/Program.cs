/*
 * Command-line migration that tags existing CCCA detection rows with filter IDs based on the TMIA
 * engine's APT C&C verdict. Main points the engine at the current directory, starts it, loads the
 * database connection string, logs one sample lookup, and then runs five table updates in a fixed
 * order. Each update fills a DataTable from one log table and asks TMIARetriver.IsAPTCnC about
 * each row's destination. It then adds "F", plus "A" for hits, to CE_FilterID and writes changed
 * rows back through SqlDataAdapter.Update, keyed by the row's original ID. A failed engine start
 * or table update is logged and the run carries on.
 */
using log4net;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using AlmeZo.CALLEDOR.LogProcessor.OfflineBatch;
using AlmeZo.CALLEDOR.Utilities.Configuration;
namespace CriticalThreatMigrationTool
{
    internal class Program
    {
		private static ILog m_log = LogManager.GetLogger(typeof(Program));

		#region Character Type
		/// <summary>
		/// Filled once by InitConnectionString. Every Update method opens its own connection with
		/// it, so it must be loaded before any table update.
		/// </summary>
		private static string m_conn = String.Empty;

		/// <summary>
		/// Builds the string only while m_conn is still empty, so repeated calls reuse the first
		/// result.
		/// </summary>
		private static void InitConnectionString()
		{
			if (m_conn == String.Empty)
			{
				IConnectionString strConn = new SystemConnectionStrings("/WebApp/Login.aspx", "db_CMConnectionString");
				m_conn = strConn.GetConnectionString();
			}
		}

        /// <summary>
        /// Maps a stored destination-format string to its CCCA_DEST number. Null maps to 0, "0"
        /// through "4" map to themselves, and anything else falls back to 0. For example, "3" gives
        /// 3, which IsAPTCnC looks up as an email. "4" gives 4, which IsAPTCnC rejects as invalid,
        /// and "7" gives 0.
        /// </summary>
        private static int convertDestinationType(string strType)
        {
            if ((strType == null) || (strType == "0"))
            {
                return 0;
            }
            else if (strType == "1")
            {
                return 1;
            }
            else if (strType == "2")
            {
                return 2;
            }
            else if (strType == "3")
            {
                return 3;
            }
            else if (strType == "4")
            {
                return 4;
            }
            return 0;
        }

        /// <summary>
        /// Adds one filter letter to a comma-separated list unless it already occurs, using a
        /// case-insensitive substring search rather than a token match. For example, ("", "F")
        /// gives "F", ("F", "A") gives "F,A", and ("F,A", "F") leaves "F,A" unchanged.
        /// </summary>
        private static string appendFilterID(string strOriginal, string strAdd)
        {
            StringComparison comp = StringComparison.OrdinalIgnoreCase;

            if ((strOriginal == null) || (strOriginal == String.Empty))
            {
                return strAdd;
            }

            if (strOriginal.IndexOf(strAdd, comp) >= 0)
            {
                return strOriginal;
            }

            return strOriginal + "," + strAdd;
        }

		/// <summary>
		/// Rows come from tb_LogIP joined to CCCA-detected tb_LogGeneral entries, but only tb_LogIP
		/// is written, keyed by SeqID. Each URL value is looked up as a URL.
		/// </summary>
		private static bool UpdateTDA_TMUFE()
		{
			bool rt = true;

			using (SqlConnection sqlConn1 = new SqlConnection(m_conn))
			{
				try
				{
					SqlDataAdapter adapter = new SqlDataAdapter("SELECT cavIP.SeqID, cavIP.URL as URL, cavIP.CE_FilterID "
					+ " FROM tb_LogIP AS cavIP INNER JOIN tb_LogGeneral AS cav "
					+ "ON cav.MsgLogID = cavIP.MsgLogID AND cav.SLF_Is_CCCA_Detection = 1 AND cav.MsgType = 1739", sqlConn1);

                    // CE_FilterID is bound to the edited column value and SeqID to the row's
                    // original value, so the statement changes only CE_FilterID.
                    adapter.UpdateCommand = new SqlCommand("UPDATE tb_LogIP SET CE_FilterID= @CE_FilterID WHERE SeqID = @SeqID", sqlConn1);
                    adapter.UpdateCommand.Parameters.Add("@CE_FilterID", SqlDbType.VarChar, 64, "CE_FilterID");
                    SqlParameter parameter = adapter.UpdateCommand.Parameters.Add("@SeqID", SqlDbType.BigInt);
                    parameter.SourceColumn = "SeqID";
                    parameter.SourceVersion = DataRowVersion.Original;

                    DataTable table = new DataTable();
                    // The whole result set is loaded into memory before any lookup. Any exception
                    // from Fill, a lookup or Update jumps to the catch, is logged and returns
                    // false; rows already sent by Update stay written.
                    adapter.Fill(table);
                    foreach (DataRow row in table.Rows)
                    {
                        if (row["URL"] != null)
                        {
                            string strDestination = row["URL"].ToString();
                            // A NULL CE_FilterID comes back as DBNull, whose ToString is empty, so
                            // appendFilterID starts the list from the added letter.
                            string strOriginalFilterID = row["CE_FilterID"].ToString();

                            // temp solution
                            int iType = (int)CCCA_DEST.SLF_CCCA_DEST_FORMAT_URL;
                            bool bIsAPTCnC = TMIARetriver.IsAPTCnC(iType, strDestination);

                            Console.WriteLine("Type: {0}, Destination:{1}, APT:{2}", iType, strDestination, bIsAPTCnC);

                            if (bIsAPTCnC)
                            {
                                // Hits get A and then F. For example, an empty value becomes "A"
                                // and then "A,F", while a row already holding "F" becomes "F,A".
                                strOriginalFilterID = appendFilterID(strOriginalFilterID, "A");
                                strOriginalFilterID = appendFilterID(strOriginalFilterID, "F");
                                row["CE_FilterID"] = strOriginalFilterID;
                            }
                            else
                            {
                                strOriginalFilterID = appendFilterID(strOriginalFilterID, "F");
                                row["CE_FilterID"] = strOriginalFilterID;

                            }
                            
                        }
                    }
                    // Runs UpdateCommand once per modified row. Rows whose destination check was
                    // skipped stay unchanged and are not sent.
                    adapter.Update(table);
                }
                catch (Exception ex)
                {
                    m_log.ErrorFormat("Can not update the SLF_URLCorrelationKey. Reason : {0}", ex.Message);
                    rt = false;
                }
            }

            return rt;
		}

		/// <summary>
		/// Unlike the other tables, the existing CE_FilterID is discarded: every row is set to "F",
		/// or to "F,A" when the destination is an APT C&amp;C hit. Destinations are looked up as
		/// IP_DOMAIN_PORT, which cccaDest_to_tmiaType turns into a URL lookup.
		/// </summary>
		private static bool UpdateNCIE()
		{
			bool rt = true;

			using (SqlConnection sqlConn1 = new SqlConnection(m_conn))
			{
				try
				{
					SqlDataAdapter adapter = new SqlDataAdapter("SELECT ID, SLF_DestinationIP, CE_FilterID"
					+ " FROM tb_Network_Content_Inspection_Engine_Log WHERE SLF_Is_CCCA_Detection = 1 ", sqlConn1);

					adapter.UpdateCommand = new SqlCommand("UPDATE tb_Network_Content_Inspection_Engine_Log SET CE_FilterID= @CE_FilterID WHERE ID = @ID", sqlConn1);
					adapter.UpdateCommand.Parameters.Add("@CE_FilterID", SqlDbType.VarChar, 64, "CE_FilterID");
					SqlParameter parameter = adapter.UpdateCommand.Parameters.Add("@ID", SqlDbType.Int);
					parameter.SourceColumn = "ID";
					parameter.SourceVersion = DataRowVersion.Original;

					DataTable table = new DataTable();
					adapter.Fill(table);
					foreach (DataRow row in table.Rows)
					{
						string strOriginalFilterID = "F";   // Default value
						if (row["SLF_DestinationIP"] != null)
						{
							string strDestination = row["SLF_DestinationIP"].ToString();

							// temp solution
							int iType = (int)CCCA_DEST.SLF_CCCA_DEST_FORMAT_IP_DOMAIN_PORT;
							bool bIsAPTCnC = TMIARetriver.IsAPTCnC(iType, strDestination);

							Console.WriteLine("Type: {0}, Destination:{1}, APT:{2}", iType, strDestination, bIsAPTCnC);

							if (bIsAPTCnC)
							{
								strOriginalFilterID = appendFilterID(strOriginalFilterID, "A");
								row["CE_FilterID"] = strOriginalFilterID;
							}
							
						}

						row["CE_FilterID"] = strOriginalFilterID;
					}
					adapter.Update(table);
				}
				catch (Exception ex)
				{
					m_log.ErrorFormat("Can not update the SLF_URLCorrelationKey. Reason : {0}", ex.Message);
					rt = false;
				}
			}

			return rt;
		}

		/// <summary>
		/// Same tagging as UpdateTDA_TMUFE, applied to tb_WebSecurityLog. SLF_ObjectNameURL is used
		/// as a URL lookup, and any existing filter letters are kept.
		/// </summary>
		private static bool UpdateWebSecurity()
		{
			bool rt = true;

			using (SqlConnection sqlConn1 = new SqlConnection(m_conn))
			{
				try
				{
					SqlDataAdapter adapter = new SqlDataAdapter("SELECT ID, CE_FilterID, SLF_ObjectNameURL"
					+ " FROM tb_WebSecurityLog WHERE CLF_MsgLogType = 1733 AND SLF_Is_CCCA_Detection = 1 ", sqlConn1);

					adapter.UpdateCommand = new SqlCommand("UPDATE tb_WebSecurityLog SET CE_FilterID= @CE_FilterID WHERE ID = @ID", sqlConn1);
					adapter.UpdateCommand.Parameters.Add("@CE_FilterID", SqlDbType.VarChar, 64, "CE_FilterID");
					SqlParameter parameter = adapter.UpdateCommand.Parameters.Add("@ID", SqlDbType.Int);
					parameter.SourceColumn = "ID";
					parameter.SourceVersion = DataRowVersion.Original;

					DataTable table = new DataTable();
					adapter.Fill(table);
					foreach (DataRow row in table.Rows)
					{
						if (row["SLF_ObjectNameURL"] != null)
						{
							string strDestination = row["SLF_ObjectNameURL"].ToString();
							string strOriginalFilterID = row["CE_FilterID"].ToString();

							// temp solution
							int iType = (int)CCCA_DEST.SLF_CCCA_DEST_FORMAT_URL;
							bool bIsAPTCnC = TMIARetriver.IsAPTCnC(iType, strDestination);

							Console.WriteLine("Type: {0}, Destination:{1}, APT:{2}", iType, strDestination, bIsAPTCnC);

							if (bIsAPTCnC)
							{
								strOriginalFilterID = appendFilterID(strOriginalFilterID, "A");
								strOriginalFilterID = appendFilterID(strOriginalFilterID, "F");
								row["CE_FilterID"] = strOriginalFilterID;
							}
							else
							{
								strOriginalFilterID = appendFilterID(strOriginalFilterID, "F");
								row["CE_FilterID"] = strOriginalFilterID;

							}

						}
					}
					adapter.Update(table);
				}
				catch (Exception ex)
				{
					m_log.ErrorFormat("Can not update the SLF_URLCorrelationKey. Reason : {0}", ex.Message);
					rt = false;
				}
			}

			return rt;
		}

		/// <summary>
		/// The SQL picks the full-path URL when present and otherwise the CCCA destination. The
		/// lookup type then comes from SLF_CCCA_DetectedPart.
		/// </summary>
		private static bool UpdateSecurity()
		{
			bool rt = true;

			using (SqlConnection sqlConn1 = new SqlConnection(m_conn))
			{
				try
				{
					SqlDataAdapter adapter = new SqlDataAdapter(
						"SELECT ID, " +
						"( CASE WHEN SLF_FullPathURL IS NOT NULL THEN SLF_FullPathURL " +
						"ELSE SLF_CCCA_Destination	END ) AS CnCDestination , " +
						"SLF_CCCA_DetectedPart, CE_FilterID"+
					    " FROM tb_SecurityLog WHERE CLF_MsgLogType = 1705 AND SLF_Is_CCCA_Detection = 1", sqlConn1);

					adapter.UpdateCommand = new SqlCommand("UPDATE tb_SecurityLog SET CE_FilterID= @CE_FilterID WHERE ID = @ID", sqlConn1);
					adapter.UpdateCommand.Parameters.Add("@CE_FilterID", SqlDbType.VarChar, 64, "CE_FilterID");
					SqlParameter parameter = adapter.UpdateCommand.Parameters.Add("@ID", SqlDbType.Int);
					parameter.SourceColumn = "ID";
					parameter.SourceVersion = DataRowVersion.Original;

					DataTable table = new DataTable();
					adapter.Fill(table);
					foreach (DataRow row in table.Rows)
					{
						if (row["CnCDestination"] != null && row["SLF_CCCA_DetectedPart"] != null)
						{
                            string strDestType = "3";

                            // DetectedPart 16 gives type 2, a URL lookup, and every other value
                            // gives type 3, which IsAPTCnC looks up as an email. int.Parse throws
                            // on a non-numeric value, including the empty string from a NULL, and
                            // that ends the whole table in the catch.
                            if (int.Parse(row["SLF_CCCA_DetectedPart"].ToString()) == 16)
                            {
                                strDestType = "2";
                            }

							string strDestination = row["CnCDestination"].ToString();
							string strOriginalFilterID = row["CE_FilterID"].ToString();

                            // Passes through convertDestinationType, so only 2 or 3 reach the
                            // lookup here.
                            int iType = convertDestinationType(strDestType);
                            bool bIsAPTCnC = TMIARetriver.IsAPTCnC(iType, strDestination);

                            Console.WriteLine("Type: {0}, Destination:{1}, APT:{2}", iType, strDestination, bIsAPTCnC);

                            if (bIsAPTCnC)
							{
								strOriginalFilterID = appendFilterID(strOriginalFilterID, "A");
                                strOriginalFilterID = appendFilterID(strOriginalFilterID, "F");
                                row["CE_FilterID"] = strOriginalFilterID;
							}
                            else
                            {
                                strOriginalFilterID = appendFilterID(strOriginalFilterID, "F");
                                row["CE_FilterID"] = strOriginalFilterID;

                            }


						}
					}
					adapter.Update(table);
				}
				catch (Exception ex)
				{
					m_log.ErrorFormat("Can not update the SLF_URLCorrelationKey. Reason : {0}", ex.Message);
					rt = false;
				}
			}

			return rt;
		}

		/// <summary>
		/// Migrates tb_LogGeneral rows, taking the lookup type from the stored
		/// SLF_CCCA_DestinationFormat through convertDestinationType. An unknown format is
		/// therefore looked up as type 0, a URL lookup.
		/// </summary>
		private static bool UpdateCAV()
		{
			bool rt = true;
			
			using (SqlConnection sqlConn1 = new SqlConnection(m_conn))
			{
				try
				{
					SqlDataAdapter adapter = new SqlDataAdapter("SELECT ID, CE_FilterID, SLF_CCCA_Destination, SLF_CCCA_DestinationFormat"
					+ " FROM tb_LogGeneral WHERE MsgType= 1723 AND SLF_Is_CCCA_Detection=1", sqlConn1);

					adapter.UpdateCommand = new SqlCommand("UPDATE tb_LogGeneral SET CE_FilterID= @CE_FilterID WHERE ID = @ID", sqlConn1);
					adapter.UpdateCommand.Parameters.Add("@CE_FilterID", SqlDbType.VarChar, 64, "CE_FilterID");
					SqlParameter parameter = adapter.UpdateCommand.Parameters.Add("@ID", SqlDbType.Int);
					parameter.SourceColumn = "ID";
					parameter.SourceVersion = DataRowVersion.Original;

					DataTable table = new DataTable();
					adapter.Fill(table);
					foreach (DataRow row in table.Rows)
					{
						if (row["SLF_CCCA_Destination"] != null && row["SLF_CCCA_DestinationFormat"] != null)
						{
							string strType = row["SLF_CCCA_DestinationFormat"].ToString();  // OPR_CCCA_HOST, OPR_CCCA_URL  => CCCA_DEST_SELECT_TYPE 
							string strDestination = row["SLF_CCCA_Destination"].ToString();
							string strOriginalFilterID = row["CE_FilterID"].ToString();

							int iType = convertDestinationType(strType);
							bool bIsAPTCnC = TMIARetriver.IsAPTCnC(iType, strDestination);

							Console.WriteLine("Type: {0}, Destination:{1}, APT:{2}", iType, strDestination, bIsAPTCnC);

							if (bIsAPTCnC)
							{
								strOriginalFilterID = appendFilterID(strOriginalFilterID, "A");
								strOriginalFilterID = appendFilterID(strOriginalFilterID, "F");
								row["CE_FilterID"] = strOriginalFilterID;
							}
							else
							{
								strOriginalFilterID = appendFilterID(strOriginalFilterID, "F");
								row["CE_FilterID"] = strOriginalFilterID;

							}

						}
					}
					adapter.Update(table);
				}
				catch (Exception ex)
				{
					m_log.ErrorFormat("Can not update the SLF_URLCorrelationKey. Reason : {0}", ex.Message);
					rt = false;
				}
			}
			
			return rt;
		}

		#endregion

		/// <summary>
		/// The root folder must be set first, because the DB folder, pattern path and engine folder
		/// are all built from it. The DB folder is created before the wrapper receives its path.
		/// Returns false at the first failing step.
		/// </summary>
		private static bool initTMIAEngine(string strRootPath)
		{
			TMIARetriver.SetCALLEDORRootFolder(strRootPath);

			// 0) To create a 'DB' folder when the folder doesn't exist
			if (TMIARetriver.CreatePtnDBFolderIfNeed() == false)
			{
				return false;
			}

			// 1) Create Object
			TMIARetriver.CreateTMIAEngineObjIfNeed();

			// 2) Initial 
			if (TMIARetriver.InitialBeforeExecuting() == false)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Configures log4net from the application configuration before anything else logs.
		/// </summary>
		private static void Main(string[] args)
        {
            log4net.Config.XmlConfigurator.Configure();

			m_log = LogManager.GetLogger(typeof(Program));

			// A failed engine start is only logged and the migration still runs. IsAPTCnC turns
			// any lookup that throws into false.
			if (initTMIAEngine(Directory.GetCurrentDirectory() + @"\") == false)
			{
				m_log.Debug("Initiate TMIA Engine failed, Check ~/ProductData/TMIA/");
            }

            #region 以下為新版CriticalThreat Migration Tool
            // O) connection string
            InitConnectionString();

            string strDestination = "sharezone.dyndns.org:80";

            m_log.DebugFormat("the test data: {0}", strDestination);
            // One sample lookup with type 0 is logged as a check that the engine answers before
            // any table is touched.
            bool bIsAPTCnC = TMIARetriver.IsAPTCnC(0, strDestination);
            m_log.DebugFormat("bIsAPTCnC: {0}", bIsAPTCnC);

            // The five updates run in sequence and their return values are not checked, so one
            // failing table does not stop the rest.
            Console.WriteLine("Start updating CAV...");
            // 1-1 Migrate  CAV table (tb_LogGeneral)
            UpdateCAV();
            Console.WriteLine("Finish updating CAV");

            Console.WriteLine("Start updating TDA TMUFE...");
            // 1-2 Migrate TDA and TMUFE table (tb_LogIP)
            UpdateTDA_TMUFE();
            Console.WriteLine("Finish updating TDA TMUFE.");

            Console.WriteLine("Start updating Security Log...");
            // 1-3 migrate Security Log (tb_SecurityLog)
            UpdateSecurity();
            Console.WriteLine("Finish updating Security Log");

            Console.WriteLine("Start updating Web Security Log...");
            // 1-4 migrate Web Security Log (tb_WebSecurityLog)
            UpdateWebSecurity();
            Console.WriteLine("Finish updating Web Security Log");

            Console.WriteLine("Start updating NCIE Log...");
            // 1-9 migrate NCIE log (tb_Network_Content_Inspection_Engine_Log)
            UpdateNCIE();
            Console.WriteLine("Finish updating NCIE Log");
            #endregion 新版AT CMT end

            Console.WriteLine("Done.");
        }
    }
}
