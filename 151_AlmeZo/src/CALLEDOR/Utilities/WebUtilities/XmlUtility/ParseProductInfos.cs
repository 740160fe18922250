/*
 * Builds product-to-component rows from the product info table, looking up each component code in
 * the ActiveUpdate component definitions, and bulk-copies the rows into tb_ProductInfos. It also
 * rebuilds tb_ActiveUpdateComponent from those definitions and runs stored procedures that refresh
 * download settings and filter values. The constructor loads the ID-mapping and string-table
 * resources from the App_Data folder under the install path. CreateTableData must run before
 * InsertProductInfos, because the insert does nothing while the built table is empty. The settings
 * and filter helpers log errors and swallow them, while the bulk copies log errors and rethrow
 * them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Reflection;
using log4net;
using AlmeZo.CALLEDOR.Utilities.IPC;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility
{
	/// <summary>
	/// Holds one tb_ScheduleDownload row: its ID as text and its component ID.
	/// </summary>
	public class ScheduleDownloadID
	{
		public string DownloadID { get; set; }
		public int DownloadCompID { get; set; }
		public ScheduleDownloadID() { }
	}

    public class ParseProductInfos
	{		
		#region Local variable
		
		/// <summary>
		/// The logger is named after XmlWrapper, so messages from this class appear under that
		/// logger.
		/// </summary>
		protected static readonly ILog m_log = LogManager.GetLogger(typeof(XmlWrapper));

        private const int SQL_TIMEOUT = 30;
		/// <summary>
		/// This field is static, so each new instance's constructor replaces the value that all
		/// instances share.
		/// </summary>
		private static SystemConfigurationXmlWrapper m_sysCfg = null;		
		private DataTable m_dtProductInfos = null;
        private DataTable m_dtAUComponent  = null;

        private IDMappingWrapper m_idmapWrapper = null;
        private StringTableXmlWrapper m_stringTableWrapper = null;
        
			
		private const string TABLE_PRODUCTINFOS = "tb_ProductInfos";
		private const string TABLE_ACTIVEUPDATECOMPONENT = "tb_ActiveUpdateComponent";
		
		/// <summary>
		/// The rows that CreateTableData walks come from this object's table.
		/// </summary>
		private Table m_productInfoTable = new ProductInfoXml();
		/// <summary>
		/// Its ComponentTable resolves component codes in InsertDataTable and is the source rows
		/// for ReCreateAUComponent.
		/// </summary>
		private CALLEDORActiveUpdateInfo m_activeUpdate = new CALLEDORActiveUpdateInfo();

		private string m_strResourcePath = string.Empty;


        /// <summary>
        /// The values are single bits, and the integer value is what lands in the ComponentType
        /// columns.
        /// </summary>
        private enum EnumComponentType
        {			
			COMP_PATTERN		= 1,
			COMP_SPAM_RULE		= 2,
			COMP_PRODUCT		= 4,
			COMP_ENGINE			= 8,
			COMP_MMP			= 16,
			COMP_PLMPLS	        = 128,			
		}

		#endregion
		
		#region Public method
		/// <summary>
		/// The first GetResourcePath call caches the folder, so both resources come from the same
		/// App_Data path; strLang selects the string-table language.
		/// </summary>
		public ParseProductInfos(string strLang)
		{
			m_idmapWrapper = (IDMappingWrapper)XmlResourceManager.GetIDMappingResource(GetResourcePath() + "IDMapping.xml");
	        m_stringTableWrapper = (StringTableXmlWrapper)XmlResourceManager.GetStringTableResource(GetResourcePath() + "StringTable.xml", strLang);
	 
			m_sysCfg = new SystemConfigurationXmlWrapper(true);
        }

        /// <summary>
        /// Only appends to lsIDs. A NULL or non-numeric SD_ComponentID makes int.Parse throw, and
        /// the exception is logged and rethrown.
        /// </summary>
        private void QueryScheduleDownloadIDs(ref List<ScheduleDownloadID> lsIDs, SqlConnection conn)
        {
            m_log.DebugFormat("__XmlUtility__: >>>> Enter {0} ", MethodBase.GetCurrentMethod().Name);            
            using (SqlCommand cmd = new SqlCommand("", conn))
            {
                try
                {
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.CommandTimeout = SQL_TIMEOUT;
                    cmd.CommandText = @"
                            SELECT ID, SD_ComponentID
                            FROM tb_ScheduleDownload WITH(NOLOCK)";

                    DataTable dt = new DataTable();
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        da.Fill(dt);
                    }
                    
                    if (dt != null && dt.Rows.Count >= 1)
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            ScheduleDownloadID sid = new ScheduleDownloadID();
                            sid.DownloadID = dt.Rows[i]["ID"].ToString();
                            sid.DownloadCompID = int.Parse(dt.Rows[i]["SD_ComponentID"].ToString());
                            lsIDs.Add(sid);                           
                        }
                    }
                }
                catch (SqlException ex)
                {
                    m_log.ErrorFormat("__XmlUtility__: {0}: SQL Exception: {1}",
                            MethodBase.GetCurrentMethod().Name,
                            ex.Message);
                    throw ex;
                }
                catch (Exception ex)
                {
                    m_log.ErrorFormat("__XmlUtility__: {0}: Exception: {1}",
                            MethodBase.GetCurrentMethod().Name,
                            ex.Message);
                    throw ex;
                }
            }
            m_log.DebugFormat("__XmlUtility__: <<<< Leave {0}", MethodBase.GetCurrentMethod().Name);
        }
		
		///Update the product component download setting
		public void UpdateComponentSettings(SqlConnection conn)
		{
            // Runs the procedure twice, first with DownloadOption 0 and then with 1, and then
            // sends one IPC change request per scheduled download. Any exception is logged and
            // swallowed, so the remaining steps are skipped, and the caller sees no error.
            m_log.Debug("UpdateComponentSettings");
			try
			{				
				using (SqlCommand cmd = new SqlCommand("sp_Updates_AutoUpdateComponentSetting", conn))
				{
					cmd.CommandType = System.Data.CommandType.StoredProcedure;
					cmd.Parameters.Add("@DownloadOption",SqlDbType.Bit).Value = 0;
					cmd.ExecuteNonQuery();
				}

                using (SqlCommand cmd = new SqlCommand("sp_Updates_AutoUpdateComponentSetting", conn))
				{
					cmd.CommandType = System.Data.CommandType.StoredProcedure;
					cmd.Parameters.Add("@DownloadOption", SqlDbType.Bit).Value = 1;
					cmd.ExecuteNonQuery();
				}

                List<ScheduleDownloadID> ids = new List<ScheduleDownloadID>();
                QueryScheduleDownloadIDs(ref ids, conn);

                TMCMUpdatesIPC m_UpdateIPC = new TMCMUpdatesIPC(conn.ConnectionString);

                foreach (ScheduleDownloadID id in ids)
                {
                    // The IPC result is only logged; a non-success value does not stop the loop.
                    int nIPCResult = m_UpdateIPC.ScheduleDownloadChangeRequest(id.DownloadID, id.DownloadCompID);

                    m_log.DebugFormat("__XmlUtility__: m_UpdateIPC.ScheduleDownloadChangeRequest() DownloadID:{0}, DownloadCompID:{1} -> nIPCResult = {2}",
                        id.DownloadID, id.DownloadCompID, nIPCResult);
                }
			}
			catch(SqlException sqlEx)
			{			
				m_log.ErrorFormat("{0} SqlException: {1}", MethodBase.GetCurrentMethod().Name, sqlEx.Message);
			}
			catch(Exception ex)			
			{
				m_log.ErrorFormat("{0} Exception: {1}\n{2}", MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace);
			}

		}	
	

	    // added to Update ProductFilterValue Field for tb_ProductInfos 
		public void UpdateProductFilterValue(SqlConnection conn)
		{
			// Errors are logged and not rethrown, so the caller cannot tell that the procedure
			// failed.
			try
			{				
				using (SqlCommand cmd = new SqlCommand("sp_Updates_UpdateProductFilterValueForAllSelection", conn))
				{
					cmd.CommandType = System.Data.CommandType.StoredProcedure;		
					cmd.ExecuteNonQuery();
				}


			}
			catch(SqlException sqlEx)
			{			
				m_log.ErrorFormat("{0} SqlException: {1}", MethodBase.GetCurrentMethod().Name, sqlEx.Message);
			}
			catch(Exception ex)			
			{
				m_log.ErrorFormat("{0} Exception: {1}\n{2}", MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace);
			}
		
			
		}

		public void UpdateFeatureAndTypeFilterValue(SqlConnection conn)
        {
			try
			{				
				using (SqlCommand cmd = new SqlCommand("sp_Updates_UpdateFeatureAndTypeFilterValueForAllSelection", conn))
				{
					cmd.CommandType = System.Data.CommandType.StoredProcedure;		
					cmd.ExecuteNonQuery();
				}


			}
			catch(SqlException sqlEx)
			{			
				m_log.ErrorFormat("{0} SqlException: {1}", MethodBase.GetCurrentMethod().Name, sqlEx.Message);
			}
			catch(Exception ex)			
			{
				m_log.ErrorFormat("{0} Exception: {1}\n{2}", MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace);
			}
        }


		#endregion

		// Get the resource path under the install path (TMS Path)
		private string GetResourcePath()
		{
			// Computed once per instance. If the install path setting is D:\App\, the result is
			// D:\App\WebUI\WebApp\App_Data\.
			if(string.IsNullOrEmpty(m_strResourcePath))
			{
                // This local hides the static m_sysCfg field, so the field is left unchanged.
                SystemConfigurationXmlWrapper m_sysCfg = new SystemConfigurationXmlWrapper();
				m_sysCfg.LoadFromFile("");
				m_strResourcePath = m_sysCfg.GetValueByParameterName("m_strTMS_InstallPath") + "WebUI\\WebApp\\App_Data\\";
			}
			
			return m_strResourcePath;
		}

		private string ConvertProductTypeToProductDisplayName(string ProductType)
		{
			// Looks up the display name in the string table's ProductID table under the
			// SLF_PRODUCT_TVCS category.
			return m_stringTableWrapper.GetDisplayNameByID(ProductType, "SLF_PRODUCT_TVCS", "ProductID");
		}
		

		#region Parse _ProductInfos.xml
        
		// Create Table Data from _ProductInfos.xml
		public void CreateTableData()
		{
			int start = 0;
			uint i= 0;
			foreach(DataRow row in m_productInfoTable.table.Rows)
			{
				// A row with none of the four component columns set becomes a single Product entry
				// whose component code is its ProductID.
				if(row["ScanEngine"].ToString().Trim().Length==0   &&
					row["NonCtxEngine"].ToString().Trim().Length==0 &&
					row["VirusPattern"].ToString().Trim().Length==0 &&
					row["NonCtxPattern"].ToString().Trim().Length==0)
				{
					i = Convert.ToUInt32(row["ProductID"]);
					InsertDataTable(row, "Product", i);
                    continue;
				}

				// ScanEngine and VirusPattern may hold several ';'-separated composite codes,
				// which are expanded bit by bit.
				if (row["ScanEngine"].ToString().Trim().Length > 0)
				{
					// only when scan engine exist
					DealWithCompositeComponentCode(row, "ScanEngine", "Engine");
                }

				if (row["VirusPattern"].ToString().Trim().Length > 0)
				{
					// only when scan pattern exist
					DealWithCompositeComponentCode(row, "VirusPattern", "Pattern");
                }

				if (row["NonCtxEngine"].ToString().Trim().Length > 0)
				{
					// only when Non CTX engine exist
					string nonctxEngineStr = row["NonCtxEngine"].ToString();
					// If there is no 'x', IndexOf returns -1 and the whole string is parsed as
					// hex, so "0x1A" and "1A" both give 26.
					start = nonctxEngineStr.IndexOf('x');
					i = uint.Parse(nonctxEngineStr.Substring(start + 1), NumberStyles.HexNumber);
					InsertDataTable(row, "Engine", i);
                }

				if (row["NonCtxPattern"].ToString().Trim().Length > 0)
				{
					// only when Non CTX pattern exist
					string nonctxPatternStr = row["NonCtxPattern"].ToString();
					start = nonctxPatternStr.IndexOf('x');
					i = uint.Parse(nonctxPatternStr.Substring(start + 1), NumberStyles.HexNumber);
					InsertDataTable(row, "Pattern", i);
				}
			}
		}

		private void DealWithCompositeComponentCode(DataRow productrow, string ComponentColumnName, string ActiveUpdateInfoColumnName)
		{
			// Entries with no 'x' are skipped here, unlike the NonCtx columns, which parse the
			// whole string.
			foreach (string componentCode in productrow[ComponentColumnName].ToString().Split(';'))
			{
				int start = componentCode.IndexOf('x');
				if (-1 != start)
				{
					uint combineCode = uint.Parse(componentCode.Substring(start + 1), NumberStyles.HexNumber);

					// The top four bits form the main code, and each set bit among bits 23 to 0
					// becomes its own component; bits 24 to 27 are ignored. For example,
					// 0x10000005 inserts 0x10000004 and then 0x10000001, from the high bit to the
					// low bit.
					uint mainCode = combineCode & 0xF0000000;

					uint masker = (uint)(1 << 23);
					uint subCode = 0;
					while (masker > 0)
					{
						subCode = masker & combineCode;
						if (subCode > 0)
						{
							InsertDataTable(productrow, ActiveUpdateInfoColumnName, mainCode + subCode);
                        }
						masker >>= 1;
					}
				}
			}
		}

		#endregion

		#region build table ProductInfos/ActiveUpdateComponet from _ProductInfos.xml and ActiveUpdateInfo.xml
		private int TransStringToComType(string strComType)
		{
			switch (strComType)
			{
			case "Pattern":
				return (int)EnumComponentType.COMP_PATTERN;
			case "SpamRule":
				return (int)EnumComponentType.COMP_SPAM_RULE;
			case "Product":
				return (int)EnumComponentType.COMP_PRODUCT;
			case "Engine":
				return (int)EnumComponentType.COMP_ENGINE;
			case "MMP":
				return (int)EnumComponentType.COMP_MMP;
			case "PLMPLS":
				return (int)EnumComponentType.COMP_PLMPLS;
			default:
				// Unknown type strings fall back to COMP_PATTERN (1).
				return (int)EnumComponentType.COMP_PATTERN;	//default
			}
		}

        private void CheckProductInfosTable()
        {
            // Created only once and never cleared, so calling CreateTableData again on the same
            // instance appends a second set of rows.
            if (null == m_dtProductInfos)
            {
                m_dtProductInfos = new DataTable();
                m_dtProductInfos.Columns.Add("ProductType");
                m_dtProductInfos.Columns.Add("ProductID");
                m_dtProductInfos.Columns.Add("ComponentType");
                m_dtProductInfos.Columns.Add("ComponentID");
                m_dtProductInfos.Columns.Add("TargetVersion");
                m_dtProductInfos.Columns.Add("MenuVersion");
                m_dtProductInfos.Columns.Add("ProductLanguage");
                m_dtProductInfos.Columns.Add("ComponentLanguage");
                m_dtProductInfos.Columns.Add("ComponentProductID");
                m_dtProductInfos.Columns.Add("ComponentPlatform");
            }
        }
        
        private void InsertDataTable(DataRow productinfo, string ComponentType, uint ComponentCode)
		{
            // For Pattern with code 5, the filter becomes "( Type = 'Pattern'  OR Type='SpamRule'
            // ) AND Value_Int=5".
            string strQuery = string.Format(" Type = '{0}' ", ComponentType);
            if(ComponentType == "Pattern")
            {
                strQuery = string.Format("{0} OR Type='SpamRule' ", strQuery);      //For Recpattenr
            }
            
            //Query the table of ActiveUpdateInfo to get the component info
            DataRow[] customRows = m_activeUpdate.ComponentTable.Select(
                string.Format("({0}) AND Value_Int={1}", strQuery, ComponentCode));

            // A component needs exactly one match in ActiveUpdateInfo; a Product entry is added
            // even with no match, because it never reads customRows.
            if (1 == customRows.Length || "Product" == ComponentType)
            {
                CheckProductInfosTable();

                try
                {
                    DataRow row = m_dtProductInfos.NewRow();
                    // The product's Type name maps to a numeric ID through the IDMapping
                    // ProductType table, or to -1 if it is absent.
                    row["ProductType"] = m_idmapWrapper.GetIDbyNameFromIDMappingTable(productinfo["Type"].ToString(), "SLF_PRODUCT_TVCS", IDMappingWrapper.IDMAPPINGTABLE_PRODUCTTYPE_TABLE_NAME);
                    row["ProductID"] = productinfo["Type"];

                    if ("Product" == ComponentType)
                    {
                        row["ComponentType"] = TransStringToComType("Product");
                    }
                    else
                    {
                        row["ComponentType"] = TransStringToComType(customRows[0]["Type"].ToString());
                    }
                    row["ComponentID"] = ComponentCode;
                    row["TargetVersion"] = productinfo["TargetVersion"];
                    row["MenuVersion"] = productinfo["MenuVersion"];
                    row["ProductLanguage"] = productinfo["Language_Second"];
                    // Language and Platform are parsed as hex and ProductID as decimal; a parse
                    // failure is logged, and the row is not added because Rows.Add comes after
                    // these steps.
                    row["ComponentLanguage"] = Convert.ToUInt32(productinfo["Language"].ToString(),16);
                    row["ComponentProductID"] = Convert.ToUInt32(productinfo["ProductID"].ToString());
                    row["ComponentPlatform"] =Convert.ToUInt32(productinfo["Platform"].ToString(),16);

                    m_dtProductInfos.Rows.Add(row);

                }
                catch (SqlException sqlEx)
                {
                    m_log.ErrorFormat("{0} SqlException: {1}", MethodBase.GetCurrentMethod().Name, sqlEx.Message);
                }
                catch (Exception ex)
                {
                    m_log.ErrorFormat("{0} Exception: {1}\n{2}", MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace);
                }
            }
            else
            {
                // Both the ambiguous case and the missing case only log, and no row is added.
                if(customRows.Length > 1)
                {
                    m_log.ErrorFormat("{0} ComponetID is not unique",MethodBase.GetCurrentMethod().Name);
                    return;
                }
                else if(0 == customRows.Length)
                {
                    m_log.ErrorFormat("{0} Component can not be founded in ActiveUpdateInfo.xml", MethodBase.GetCurrentMethod().Name);
                }
            }
		}
		#endregion

		#region Save table data to DB

        /// <summary>
        /// Truncate failures are only logged, so the bulk copy that follows still runs, on top of
        /// the existing rows.
        /// </summary>
        private void TruncateTable(string strTableName, SqlConnection conn)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("truncate table " + strTableName, conn))
                {
                    cmd.CommandTimeout = SQL_TIMEOUT;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (SqlException ex1)
            {
                m_log.ErrorFormat("{0}: SQL Exception from truncate {1}: {2}",
                        MethodBase.GetCurrentMethod().Name,
                        strTableName,
                        ex1.Message);
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
            }
        }

        public void InsertProductInfos(SqlConnection conn)
		{			
			// With no built rows, the table is neither truncated nor written, so the old database
			// contents remain.
			if (null != m_dtProductInfos && 0 < m_dtProductInfos.Rows.Count)
			{
				TruncateTable(TABLE_PRODUCTINFOS, conn);
	
				using(SqlBulkCopy sbc = new SqlBulkCopy(conn))
				{
					try
					{		
						// Up to 5000 rows go per batch, with 60 seconds allowed for the whole
						// copy.
						sbc.BatchSize = 5000;
						sbc.BulkCopyTimeout = 60;
						sbc.DestinationTableName = "dbo." + TABLE_PRODUCTINFOS;
					
						sbc.ColumnMappings.Add("ProductType", "ProductType");
						sbc.ColumnMappings.Add("ProductID", "ProductID");
						sbc.ColumnMappings.Add("ComponentType", "ComponentType");
						sbc.ColumnMappings.Add("ComponentID", "ComponentID");
						sbc.ColumnMappings.Add("TargetVersion", "TargetVersion");
						sbc.ColumnMappings.Add("MenuVersion", "MenuVersion");
						sbc.ColumnMappings.Add("ProductLanguage", "ProductLanguage");
						sbc.ColumnMappings.Add("ComponentLanguage", "ComponentLanguage");
						sbc.ColumnMappings.Add("ComponentProductID", "ComponentProductID");
						sbc.ColumnMappings.Add("ComponentPlatform", "ComponentPlatform");

						sbc.WriteToServer(m_dtProductInfos);
						// Any exception is logged and rethrown to the caller.
						sbc.Close();
					}
					catch (SqlException ex1)
					{
						m_log.Error(string.Format("SQL Exception : InsertProductInfosToDB DBResult {0} error. ", ex1));
						throw;
					}
					catch (Exception ex)
					{
						m_log.ErrorFormat(
						"InsertProductInfosToDB: Exception: {0}",
						ex.Message);

						// Re-throw the exception
						throw ex;
                    }
				}
			}
		}

		///Re-Crete tb_ActiveUpdateComponent  
		public void ReCreateAUComponent(SqlConnection conn)
		{				
			// Truncates unconditionally, so an empty ComponentTable leaves
			// tb_ActiveUpdateComponent empty.
			TruncateTable(TABLE_ACTIVEUPDATECOMPONENT, conn);
			
			///Create datatable
			if (0 < m_activeUpdate.ComponentTable.Rows.Count)
			{
                //step1:Create datatable
				if (null == m_dtAUComponent)
				{				
					// Created once per instance and never cleared, so a second call copies the
					// earlier rows again along with the new ones.
					m_dtAUComponent = new DataTable();
					m_dtAUComponent.Columns.Add("StringID");
				    m_dtAUComponent.Columns.Add("ComponentType");
				    m_dtAUComponent.Columns.Add("ComponentID");
				    m_dtAUComponent.Columns.Add("Category");
                }

                //step2:Handle data by row
                foreach (DataRow row in m_activeUpdate.ComponentTable.Rows)
				{						
					DataRow rowTarget = m_dtAUComponent.NewRow();
					
					///Convert
					
					//1st remove 0x
					string componentValue = row["Value"].ToString();
					// The text up to and including 'x' is removed, so "0x00000400" parses as hex
					// 400, which is 1024. A value that is not hex throws out of this method,
					// because the loop is outside the try.
					int start = componentValue.IndexOf('x');
					if ( -1 != start)
					{
						componentValue = componentValue.Substring(start + 1);
					}
					uint component_id = uint.Parse(componentValue, NumberStyles.HexNumber);
					
					//Save the data. So it can be inserted into database later.
					rowTarget["StringID"] = row["StrMapId"];
					rowTarget["ComponentType"] = TransStringToComType(row["Type"].ToString());
					rowTarget["ComponentID"] = component_id;
					rowTarget["Category"] = row["Category"];
					
					m_dtAUComponent.Rows.Add(rowTarget);
                }		


                using (SqlBulkCopy sbc = new SqlBulkCopy(conn))
                {
                    try
                    {
                        sbc.BatchSize = 5000;
                        sbc.BulkCopyTimeout = 60;
                        sbc.DestinationTableName = "dbo." + TABLE_ACTIVEUPDATECOMPONENT;

                        sbc.ColumnMappings.Add("StringID", "StringID");
					    sbc.ColumnMappings.Add("ComponentType", "ComponentType");
					    sbc.ColumnMappings.Add("ComponentID", "ComponentID");
					    sbc.ColumnMappings.Add("Category", "Category");
					
					    sbc.WriteToServer(m_dtAUComponent);
					    sbc.Close();
				    }
				    catch(SqlException ex1)
				    {
					    m_log.Error(string.Format("SQL Exception : ReCreateAUComponent DBResult {0} error. ", ex1));
					    // The database table is already truncated at this point, so a failed copy
					    // leaves it empty or partly filled.
					    throw;
				    }
				    catch(Exception ex)
				    {
					    m_log.ErrorFormat("ReCreateAUComponent: Exception: {0}", ex.Message);
                        throw ex;
                    }
                }

			}
		}
		#endregion
	}
}
