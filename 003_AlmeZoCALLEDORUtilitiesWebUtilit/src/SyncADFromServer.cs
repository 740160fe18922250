/*
 * Copies Active Directory data (users, groups, OU and computer listings, sites, NetBIOS names and
 * server settings) into SQL Server tables through one static connection pool. It also holds the
 * parsing and tree-building helpers that the concrete sync strategies use. Constructing an
 * instance with a pool first runs sp_AD_CleanTables, then reads from sp_AD_CheckTableInUse which
 * table letter is live, and the per-sync tables are then named with the other letter. Most Update
 * methods open a pooled connection, fill rows or build XML, write them through a chunking
 * callback, and log and return false instead of throwing. GetOUAndMachine turns the flat
 * OU/computer listing from a subclass into parent links and nested-set bounds, which
 * UpdateADOuComputer and UpdateADOuTree then store.
 */
using log4net;
using System;
using CALLEDOR.Utilities.Data.SmallObjectUtils;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.DirectoryServices;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Security.Principal;
using System.Xml;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices.Enum;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices
{
	/// <summary>
	/// Abstract base: subclasses implement the directory queries for sites, users from the global
	/// catalog, groups and the OU/computer listing, while this class holds the database writes and
	/// record parsing they share.
	/// </summary>
	public abstract class SyncADFromServer : ISyncActiveDirectoryData
	{
		private static readonly ILog m_log = LogManager.GetLogger(typeof(SyncADFromServer));

		/// <summary>
		/// Shared by all instances; GetUserOperation asks it for the LDAP user filter string.
		/// </summary>
		protected static ConfigurationHandler configHandler = new ConfigurationHandler();

		/// <summary>
		/// Letter returned by sp_AD_CheckTableInUse; it is static, so every instance sees the value
		/// from the latest construction that had a pool.
		/// </summary>
		private static string m_ADTableInUse;

		/// <summary>
		/// The opposite letter of the one in use, appended to table names such as tb_AD_OuTree_ so
		/// that a sync writes into the set that is not live.
		/// </summary>
		private static string m_ADTableToSync;

		/// <summary>
		/// Limits handed to DoActionWhileCounting by the matching Update methods; each callback
		/// writes its rows and clears its local table before the next call.
		/// </summary>
		private const int MAX_ELEMENTS_FOR_SYNC = 5000;

		private const int MAX_ELEMENTS_FOR_SYNC_ADUSER = 5000;

		private const int MAX_ELEMENTS_FOR_SYNC_ADGROUP = 5000;

		private const int MAX_ELEMENTS_FOR_SYNC_ADOUCOMPUTER = 5000;

		private const int MAX_ELEMENTS_FOR_SYNC_ADSITE = 5000;

		private const int MAX_ELEMENTS_FOR_SYNC_ADADOUTREE = 5000;

		/// <summary>
		/// Flag set given at construction; GetUserOperation reads its SSL bit and subclasses read
		/// it through ConnectType.
		/// </summary>
		private ADServiceConnectType connectType;

		/// <summary>
		/// Static: one pool for all instances, replaced whenever a constructor receives a non-null
		/// pool.
		/// </summary>
		private static IConnectionPool connPool { get; set; }

		private SmallObjectHeapList<ADDomainRecord> domainRecords { get; set; }

		protected ADServiceConnectType ConnectType
		{
			get
			{
				return this.connectType;
			}
		}

		private IEnumerable<string> failDomainNames { get; set; }

		/// <summary>
		/// The getter returns an empty list when nothing was set, so callers never get null;
		/// GetUserOperation removes these domains from the NetBIOS map.
		/// </summary>
		public IEnumerable<string> FailDomainNames
		{
			get { return this.failDomainNames ?? new SmallObjectHeapList<string>(); }

			set
			{
				this.failDomainNames = value;
			}
		}

		/// <summary>
		/// Tables are cleaned before the letter lookup, and both steps run only when a pool is
		/// given; a failure in either one propagates out of the constructor. With a null pool, the
		/// static pool and letters keep whatever an earlier instance left.
		/// </summary>
		protected SyncADFromServer(IConnectionPool m_connPool, ADServiceConnectType connectType)
		{
			if (m_connPool != null)
			{
				SyncADFromServer.connPool = m_connPool;
				this.CleanDatabaseTables();
				this.GetTableInUse();
			}

			this.connectType = connectType;
		}

		/// <summary>
		/// Upserts one row per domain-to-NetBIOS pair into the BiosNameMap table of the sync set,
		/// then writes all rows in one call. Any exception is logged and turns into false.
		/// </summary>
		public bool UpdateADBiosName(ADSetting domainRecord, SmallObjectHeapDictionary<string, string> domainNetBiosNameMap)
		{
			SyncADFromServer.m_log.DebugFormat("__AD__: UpdateADBiosName >>> dictionary count= {0} ", domainNetBiosNameMap.Count);

			try
			{
				// Example: in-use letter "A" sends these rows to tb_AD_BiosNameMap_B.
				string tableName = "tb_AD_BiosNameMap_" + SyncADFromServer.m_ADTableToSync;
				using (IAutoConn ada = connPool.GetConnection())
				{
					BaseDatabaseWrapper adBiosNameAdaptor = new BaseDatabaseWrapper(ada, tableName, ADSettingType.AD_ADSERVER, true, " Where 1 =1");
					SyncADFromServer.m_log.Debug("__AD__: Start to update AD BIOS Name to database.");

					foreach (string d in domainNetBiosNameMap.Keys)
					{
						// Key columns used to find an existing row before a new one is added; the
						// values are assigned again afterwards so that a found row gets the
						// current NetBIOS name.
						Dictionary<string, string> dn = new Dictionary<string, string>();
						dn.Add("Domain", d);
						dn.Add("DiosName", domainNetBiosNameMap[d]);

						DataRow da = adBiosNameAdaptor.GetOrAddNewRow(dn);
						da["Domain"] = d;
						da["DiosName"] = domainNetBiosNameMap[d];
					}
					adBiosNameAdaptor.UpdateToDatabase(true);

					SyncADFromServer.m_log.Debug("__AD__: End to update AD BIOS Name to database.");
				}
				return true;
			}
			catch (SqlException ex)
			{
				SyncADFromServer.m_log.ErrorFormat("__AD__: {0}: SQL Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
				return false;
			}
			catch (Exception ex)
			{
				SyncADFromServer.m_log.ErrorFormat("__AD__: {0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
				return false;
			}
		}

		/// <summary>
		/// Writes OU/computer records, such as the first dictionary returned by GetOUAndMachine,
		/// through the chunk callback. Each callback flushes its rows and empties the local table,
		/// so only one chunk is held at a time.
		/// </summary>
		public bool UpdateADOuComputer(ADSetting setting, SmallObjectHeapDictionary<string, ADOuComputerRecord> ouComputerList)
		{
			SyncADFromServer.m_log.DebugFormat("__AD__:  UpdateADOuComputer >>> dictData count= {0} ", ouComputerList.Count);

			try
			{
				string tableName = "tb_AD_OuComputerRelation_" + SyncADFromServer.m_ADTableToSync;
				// String form of the root GUID; a record whose parent equals it is treated as
				// top-level.
				string cmRootGuid = new Guid("00000000000000000000000000000000").ToString();

				using (IAutoConn ada = connPool.GetConnection())
				{
					BaseDatabaseWrapper adAdaptor = new BaseDatabaseWrapper(ada, tableName, ADSettingType.AD_ADSERVER, false, " Where 1 =1");
					SyncADFromServer.m_log.Debug("__AD__: Start to update AD computer list to database.");

					ouComputerList.DoActionWhileCounting(MAX_ELEMENTS_FOR_SYNC_ADOUCOMPUTER, ouComputerCountWithMAX_ELEMENTS_FOR_SYNC_ADOUCOMPUTER =>
					{
						foreach (KeyValuePair<string, ADOuComputerRecord> pair in ouComputerCountWithMAX_ELEMENTS_FOR_SYNC_ADOUCOMPUTER)
						{
							// Records whose Name or DomainName is longer than 64 characters are
							// skipped rather than written.
							if (CheckIfOverflowColumnExist(pair)) continue;

							DataRow adRow = adAdaptor.NewRow();
							adRow["GUID"] = pair.Value.guid;
							adRow["ParentGUID"] = pair.Value.parentGuid;
							adRow["Name"] = pair.Value.name;
							adRow["Type"] = pair.Value.type;
							adRow["DomainName"] = pair.Value.domainName;
							// Top-level records get the literal text "NULL" (not DBNull) for DN
							// and DomainName; below the root, only type "1" records keep their DN.
							if (pair.Value.parentGuid == cmRootGuid)
							{
								adRow["DN"] = "NULL";
								adRow["DomainName"] = "NULL";
							}
							else
							{
								adRow["DN"] = pair.Value.type == "1" ? pair.Value.dn : "NULL";
							}

							// A missing logon time is stored as DBNull.
							if (pair.Value.LastLogonTime.HasValue)
							{
								adRow["LastLogonTime"] = pair.Value.LastLogonTime;
							}
							else
							{
								adRow["LastLogonTime"] = System.DBNull.Value;
							}

							adRow["RootDomain"] = setting.RootDomain;

							// Debug
							SyncADFromServer.m_log.DebugFormat("__AD__: GUID({0}), parentGUID({1}, Name({2}), Type({3})",
								adRow["GUID"], adRow["ParentGUID"], adRow["Name"], adRow["Type"]);
						} // foreach(pair)

						// Part Update
						adAdaptor.UpdateToDatabase(false);
						// Emptying the local table after each flush keeps the next chunk from
						// sending these rows again.
						adAdaptor.ClearTable();
					});
				}
				SyncADFromServer.m_log.Debug("__AD__: End to update AD computer list to database.");
				return true;
			}
			catch (Exception ex)
			{
				SyncADFromServer.m_log.Debug("__AD__: Failed ! \n" + ex.ToString());
				return false;
			}
		}

		/// <summary>
		/// Stores the nested-set bounds built by GetOUAndMachine as one row per tree node, with the
		/// indexes written as strings. Example: a root with one child gives the rows (root 1, 4)
		/// and (child 2, 3).
		/// </summary>
		public bool UpdateADOuTree(ADSetting setting, SmallObjectHeapDictionary<string, ADOuTreeRecord> ouTree)
		{
			SyncADFromServer.m_log.DebugFormat("__AD__: UpdateADOuTree >>> dictData count= {0} ", ouTree.Count);

			try
			{
				string tableName = "tb_AD_OuTree_" + SyncADFromServer.m_ADTableToSync;

				using (IAutoConn ada = connPool.GetConnection())
				{
					BaseDatabaseWrapper adAdaptor = new BaseDatabaseWrapper(ada, tableName, ADSettingType.AD_ADSERVER, false, " Where 1 =1");
					SyncADFromServer.m_log.Debug("__AD__: Start to update AD OU tree to database.");

					ouTree.DoActionWhileCounting(MAX_ELEMENTS_FOR_SYNC_ADADOUTREE, ouTreeCountWithMAX_ELEMENTS_FOR_SYNC_ADADOUTREE =>
					{
						foreach (KeyValuePair<string, ADOuTreeRecord> pair in ouTreeCountWithMAX_ELEMENTS_FOR_SYNC_ADADOUTREE)
						{
							DataRow adRow = adAdaptor.NewRow();
							adRow["Guid"] = pair.Value.guid;
							adRow["LeftIndex"] = pair.Value.leftIndex.ToString();
							adRow["RightIndex"] = pair.Value.rightIndex.ToString();
							adRow["RootDomain"] = setting.RootDomain;
						}

						// Part Update
						adAdaptor.UpdateToDatabase(false);
						adAdaptor.ClearTable();
					});

					SyncADFromServer.m_log.Debug("__AD__: End to update AD OU tree to database.");
				}
				return true;
			}
			catch (Exception ex)
			{
				SyncADFromServer.m_log.Debug("__AD__: Failed ! \n" + ex.ToString());
				return false;
			}
		}

		/// <summary>
		/// Sends sites to sp_AD_InsertSites as XML instead of through a table wrapper: each chunk
		/// becomes a root element holding one "s" element per site, with guid, name, loc, subnet,
		/// ip_s, ip_e and rootdomain attributes.
		/// </summary>
		public bool UpdateADSite(ADSetting setting, SmallObjectHeapList<ADSiteRecord> sites)
		{
			SyncADFromServer.m_log.DebugFormat("__AD__: UpdateADSite >>> lsSites count= {0} ", sites.Count);

			try
			{
				string strXMLADSiteInfo = string.Empty;
				XmlDocument xmlDoc = new XmlDocument();
				XmlNode rootNode = xmlDoc.CreateElement("root");
				xmlDoc.AppendChild(rootNode);

				// The XML document and the result string are captured by the lambda and reused for
				// every chunk.
				sites.DoActionWhileCounting(MAX_ELEMENTS_FOR_SYNC_ADSITE, sitesCountWithMAX_ELEMENTS_FOR_SYNC_ADSITE =>
				{
					foreach (ADSiteRecord site in sitesCountWithMAX_ELEMENTS_FOR_SYNC_ADSITE)
					{
						XmlNode sNode = xmlDoc.CreateElement("s");
						XmlAttribute guidAttr = xmlDoc.CreateAttribute("guid");
						guidAttr.Value = site.siteID;
						XmlAttribute nameAttr = xmlDoc.CreateAttribute("name");
						nameAttr.Value = site.siteName;
						XmlAttribute locAttr = xmlDoc.CreateAttribute("loc");
						locAttr.Value = site.location;
						XmlAttribute subnetAttr = xmlDoc.CreateAttribute("subnet");
						subnetAttr.Value = site.subnet;
						XmlAttribute ipSAttr = xmlDoc.CreateAttribute("ip_s");
						ipSAttr.Value = site.subnetIPv6Start;
						XmlAttribute ipEAttr = xmlDoc.CreateAttribute("ip_e");
						ipEAttr.Value = site.subnetIPv6End;
						XmlAttribute rootDomainAttr = xmlDoc.CreateAttribute("rootdomain");
						rootDomainAttr.Value = setting.RootDomain;

						sNode.Attributes.Append(guidAttr);
						sNode.Attributes.Append(nameAttr);
						sNode.Attributes.Append(locAttr);
						sNode.Attributes.Append(subnetAttr);
						sNode.Attributes.Append(ipSAttr);
						sNode.Attributes.Append(ipEAttr);
						sNode.Attributes.Append(rootDomainAttr);

						rootNode.AppendChild(sNode);
					}

					// Only a root that has children replaces the string; otherwise the parameter
					// carries the string's previous value.
					if (rootNode.FirstChild != null)
					{
						strXMLADSiteInfo = rootNode.OuterXml;
					}

					// A fresh pooled connection is opened for each chunk, and the procedure is
					// given up to 30 seconds.
					using (IAutoConn ada = connPool.GetConnection())
					{
						using (SqlCommand cmd = new SqlCommand("sp_AD_InsertSites", ada.SqlConn))
						{
							cmd.CommandType = CommandType.StoredProcedure;
							cmd.CommandTimeout = 30;
							cmd.Parameters.Add("@xmlSiteInfo", SqlDbType.Xml).Value = strXMLADSiteInfo;
							cmd.ExecuteNonQuery();
						}

						// Clearing the children makes the next chunk send only its own sites.
						rootNode.RemoveAll();
					}
				});

				return true;
			}
			catch (SqlException ex)
			{
				SyncADFromServer.m_log.ErrorFormat("__AD__: {0}: SQL Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
				return false;
			}
			catch (Exception ex)
			{
				SyncADFromServer.m_log.ErrorFormat("__AD__: {0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
				return false;
			}
		}

		/// <summary>
		/// Writes each user to three tables of the sync set: one AllUserTmp row, one ProxyMail row
		/// per address and one UserExtraInfo row. All three tables are flushed together for each
		/// chunk.
		/// </summary>
		public bool UpdateADUser(ADSetting setting, SmallObjectHeapList<ADUserInfo> adUsers, string useRootDomain = null)
		{
			SyncADFromServer.m_log.DebugFormat("__AD__:  UpdateADUser >>> adUsers count= {0} ", adUsers.Count);

			try
			{
				string adUserTableName = "tb_AD_AllUserTmp_" + SyncADFromServer.m_ADTableToSync;
				string proxyMailTableName = "tb_AD_ProxyMail_" + SyncADFromServer.m_ADTableToSync;
				string extraInfoTableName = "tb_AD_UserExtraInfo_" + SyncADFromServer.m_ADTableToSync;
				using (IAutoConn conn = connPool.GetConnection())
				{
					BaseDatabaseWrapper adUserAdaptor = new BaseDatabaseWrapper(conn, adUserTableName, ADSettingType.AD_ADSERVER, false, " Where 1 =1");
					BaseDatabaseWrapper adProxyMailAdaptor = new BaseDatabaseWrapper(conn, proxyMailTableName, ADSettingType.AD_ADSERVER, false, " Where 1 =1");
					BaseDatabaseWrapper adExtraInfoAdaptor = new BaseDatabaseWrapper(conn, extraInfoTableName, ADSettingType.AD_ADSERVER, false, " Where 1 =1");
					SyncADFromServer.m_log.Debug("__AD__: Start to update AD User to database.");

					adUsers.DoActionWhileCounting(MAX_ELEMENTS_FOR_SYNC_ADUSER, adUsersCountWithMAX_ELEMENTS_FOR_SYNC_ADGROUP =>
					{
						foreach (ADUserInfo adUser in adUsersCountWithMAX_ELEMENTS_FOR_SYNC_ADGROUP)
						{
							DataRow adRow = adUserAdaptor.NewRow();
							adRow["DN"] = adUser.DN;
							adRow["ObjGUID"] = adUser.ObjGuid;
							adRow["Domain"] = adUser.Domain;
							adRow["SAMAccountName"] = adUser.AccountName;
							adRow["Type"] = adUser.Type;
							adRow["OuDN"] = adUser.OuDN;
							adRow["Sid"] = adUser.SID;
							// An empty ManagerDN is stored as DBNull.
							if (adUser.ManagerDN == string.Empty)
							{
								adRow["ManagerDN"] = System.DBNull.Value;
							}
							else
							{
								adRow["ManagerDN"] = adUser.ManagerDN;
							}
							adRow["DisplayName"] = adUser.DisplayName;
							adRow["RootDomain"] = adUser.RootDomain;
							adRow["AccountControl"] = adUser.AccountControl;

							foreach (ADProxyMail adProxyMail in adUser.ProxyMail)
							{
								DataRow proxyMailRow = adProxyMailAdaptor.NewRow();
								proxyMailRow["GUID"] = adProxyMail.GUID;
								proxyMailRow["Type"] = (int)adProxyMail.Type;
								proxyMailRow["Mail"] = adProxyMail.Mail;
								// Proxy rows take the caller's useRootDomain when one is given,
								// otherwise the setting's RootDomain; the user and extra-info rows
								// use the user's own RootDomain.
								if (useRootDomain != null)
								{
									proxyMailRow["RootDomain"] = useRootDomain;
								}
								else
								{
									proxyMailRow["RootDomain"] = setting.RootDomain;
								}
							}

							DataRow adExtraInfoRow = adExtraInfoAdaptor.NewRow();
							adExtraInfoRow["Guid"] = adUser.ExtraInfo.GUID;
							// Empty strings from RetrievePropertyValue become DBNull here.
							adExtraInfoRow["UEI_Title"] = !string.IsNullOrEmpty(adUser.ExtraInfo.UEI_Title) ? adUser.ExtraInfo.UEI_Title : (object)System.DBNull.Value;
							adExtraInfoRow["UEI_Dept"] = !string.IsNullOrEmpty(adUser.ExtraInfo.UEI_Dept) ? adUser.ExtraInfo.UEI_Dept : (object)System.DBNull.Value;
							adExtraInfoRow["UEI_Office"] = !string.IsNullOrEmpty(adUser.ExtraInfo.UEI_Office) ? adUser.ExtraInfo.UEI_Office : (object)System.DBNull.Value;
							adExtraInfoRow["UEI_OfficePhoneNO"] = !string.IsNullOrEmpty(adUser.ExtraInfo.UEI_OfficePhoneNO) ? adUser.ExtraInfo.UEI_OfficePhoneNO : (object)System.DBNull.Value;
							adExtraInfoRow["UEI_HomePhoneNO"] = !string.IsNullOrEmpty(adUser.ExtraInfo.UEI_HomePhoneNO) ? adUser.ExtraInfo.UEI_HomePhoneNO : (object)System.DBNull.Value;
							adExtraInfoRow["RootDomain"] = adUser.RootDomain;
						}

						// Part Update
						adUserAdaptor.UpdateToDatabase(false);
						adProxyMailAdaptor.UpdateToDatabase(false);
						adExtraInfoAdaptor.UpdateToDatabase(false);
						adUserAdaptor.ClearTable();
						adProxyMailAdaptor.ClearTable();
						adExtraInfoAdaptor.ClearTable();
					});

					SyncADFromServer.m_log.Debug("__AD__: End to update AD OU tree to database.");
				}
				return true;
			}
			catch (SqlException ex)
			{
				SyncADFromServer.m_log.ErrorFormat("__AD__: {0}: SQL Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
				return false;
			}
			catch (Exception ex)
			{
				SyncADFromServer.m_log.ErrorFormat("__AD__: {0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
				return false;
			}
		}

		/// <summary>
		/// Writes groups to the Group table of the sync set through the chunk callback, storing
		/// each group's members as one ';'-joined string of DNs.
		/// </summary>
		public bool UpdateADGroup(ADSetting setting, IEnumerable<ADGroupObj> adGroups)
		{
			SyncADFromServer.m_log.DebugFormat("__AD__:  UpdateADGroup >>> ", new object[0]);
			string m_MethodName = MethodBase.GetCurrentMethod().Name;

			try
			{
				// Captured by the chunk callback, so it counts groups across all chunks for the
				// final log line.
				int totalADGroupCount = 0;
				string adGroupTableName = "tb_AD_Group_" + SyncADFromServer.m_ADTableToSync;
				using (IAutoConn conn = connPool.GetConnection())
				{
					BaseDatabaseWrapper adAdaptor = new BaseDatabaseWrapper(conn, adGroupTableName, ADSettingType.AD_ADSERVER, false, " Where 1 =1");
					SyncADFromServer.m_log.Debug("__AD__: Start to update AD Group to database.");

					adGroups.DoActionWhileCounting(SyncADFromServer.MAX_ELEMENTS_FOR_SYNC_ADGROUP, adGroupsCountWithMAX_ELEMENTS_FOR_SYNC_ADGROUP =>
					{
						SyncADFromServer.m_log.DebugFormat("[{0}]: Batch updating group to database.", m_MethodName);

						foreach (ADGroupObj adGroup in adGroupsCountWithMAX_ELEMENTS_FOR_SYNC_ADGROUP)
						{
							totalADGroupCount++;

							DataRow adRow = adAdaptor.NewRow();
							adRow["GUID"] = adGroup.GUID;
							adRow["Name"] = adGroup.Name;
							adRow["DN"] = adGroup.DN;
							adRow["Domain"] = adGroup.Domain;
							adRow["Sid"] = adGroup.SID;
							adRow["RootDomain"] = setting.RootDomain;

							// Groups without members leave the Members column unset. Example:
							// members "CN=a,DC=x" and "CN=b,DC=x" are stored as
							// "CN=a,DC=x;CN=b,DC=x".
							if (adGroup.Members != null && adGroup.Members.Count > 0)
							{
								adRow["Members"] = string.Join(";", adGroup.Members.ToArray());
							}
						}

						// Part Update
						adAdaptor.UpdateToDatabase(false);
						adAdaptor.ClearTable();
					});

					SyncADFromServer.m_log.DebugFormat("__AD__:  Total adGroups count= {0} ", totalADGroupCount);
					SyncADFromServer.m_log.Debug("__AD__: End to update AD Group to database.");
				}
				return true;
			}
			catch (SqlException ex)
			{
				SyncADFromServer.m_log.ErrorFormat("__AD__: {0}: SQL Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
				return false;
			}
			catch (Exception ex)
			{
				SyncADFromServer.m_log.ErrorFormat("__AD__: {0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
				return false;
			}
		}

		public bool UpdateADDomainRecord(ADSetting adSetting, SmallObjectHeapList<ADDomainRecord> needToSyncDomain)
		{
			return true;
		}

		/// <summary>
		/// Syncs AD server settings into the tb_ADServiceSetting rows with ServerType = 1. Direct
		/// mode requires the row count to equal the settings count, adds missing rows and sets the
		/// GC and SSL flags; other modes only update existing rows and abort at the first missing
		/// one. An abort marks every setting SyncFailType.Abort and returns false without writing
		/// anything.
		/// </summary>
		public bool UpdateServerSetting(SmallObjectHeapList<ADSetting> adSettings, AdSyncMode adSyncMode)
		{
			SyncADFromServer.m_log.DebugFormat("__AD__:  UpdateServerSetting >>> adSettings count= {0} ", adSettings.Count);

			try
			{
				m_log.Debug("[UpdateServerSetting]: Start to update server setting table.");
				string tableName = "tb_ADServiceSetting";
				using (IAutoConn ada = connPool.GetConnection())
				{
					BaseDatabaseWrapper adServerAdaptor = new BaseDatabaseWrapper(ada, tableName, ADSettingType.AD_ADSERVER, true, "Where ServerType = 1");
					bool isUpdateFail = false;

					SyncADFromServer.m_log.Debug("__AD__: Start to update AD Setting to database.");

					// Example: two rows in the table and three settings passed in Direct mode
					// stops the job, which the log reports as the DB settings having changed.
					if (adSyncMode == AdSyncMode.Direct && adSettings.Count != adServerAdaptor.GetRowCount())
					{
						isUpdateFail = true;
						SyncADFromServer.m_log.Warn("__AD__: The AD settings in DB have been changed, so abort this job.");
					}
					else
					{
						foreach (ADSetting adSetting in adSettings)
						{
							// Rows are matched on ServerURL plus ServerType.
							Dictionary<string, string> dicFindArg = new Dictionary<string, string>();
							dicFindArg.Add("ServerURL", adSetting.Server);
							dicFindArg.Add("ServerType", "1");
							DataRow adServerRow;
							if (adSyncMode == AdSyncMode.Direct)
							{
								adServerRow = adServerAdaptor.GetOrAddNewRow(dicFindArg);
								adServerRow["IsEnableGC"] = adSetting.IsEnableGC ? 1 : 0;
								adServerRow["IsEnableSSL"] = adSetting.IsEnableSSL ? 1 : 0;
							}
							else
							{
								adServerRow = adServerAdaptor.GetRow(dicFindArg);
								if (adServerRow == null)
								{
									isUpdateFail = true;
									SyncADFromServer.m_log.Warn("__AD__: The AD settings in DB have been changed, so abort this job.");
									break;
								}
							}

							// Port, IsHTTPS, ServerType and IsEnable are always written as fixed
							// values, and ServerName and ServerURL both take adSetting.Server.
							adServerRow["ServerName"] = adSetting.Server;
							adServerRow["ServerURL"] = adSetting.Server;
							adServerRow["Port"] = 0;
							adServerRow["IsHTTPS"] = 1;
							adServerRow["Username"] = adSetting.User;
							adServerRow["ServerType"] = 1;
							adServerRow["IsEnable"] = 1;
							adServerRow["IntervalInHours"] = adSetting.IntervalInHours;
							adServerRow["FailType"] = (int)adSetting.FailType;
							adServerRow["RootDomains"] = adSetting.RootDomain;
						}
					}

					if (isUpdateFail)
					{
						foreach (ADSetting adSetting in adSettings)
						{
							adSetting.FailType = SyncFailType.Abort;
						}
						return false;
					}

					// Only Direct mode removes rows through RemoveUnchangedRows, and it does so
					// before the timestamps are set.
					if (adSyncMode == AdSyncMode.Direct)
					{
						adServerAdaptor.RemoveUnchangedRows();
					}

					// Update LastUpdateTime column
					foreach (DataRow updateRow in adServerAdaptor.GetRows())
					{
						// Deleted rows are skipped because writing a field of a deleted DataRow
						// throws.
						if (updateRow.RowState == DataRowState.Deleted)
							continue;

						// Local time of the process running this code, not of the database server.
						updateRow["LastUpdateTime"] = System.DateTime.Now;
					}

					// Part Update
					adServerAdaptor.UpdateToDatabase(true);

					SyncADFromServer.m_log.Debug("__AD__: End to update AD server setting to database.");

				}
				return true;
			}
			catch (SqlException ex)
			{
				SyncADFromServer.m_log.ErrorFormat("__AD__: {0}: SQL Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
				return false;
			}
			catch (Exception ex)
			{
				SyncADFromServer.m_log.ErrorFormat("__AD__: {0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
				return false;
			}
		}

		/// <summary>
		/// Builds a localized message from the failed domain names and stores it in
		/// adSetting.errorMsg; the method always returns true.
		/// </summary>
		public bool UpdateFailDomain(SmallObjectHeapList<string> failDomains, ADSetting adSetting)
		{
			string failDomainMsg = "";
			try
			{
				if (failDomains != null && failDomains.Count > 0)
				{
					// Example: "a.local" and "b.local" become "a.local,b.local", which is passed
					// as the format argument of the looked-up text.
					string failedDomainsInSetting = string.Join(",", failDomains.ToArray());

					SystemConfigurationXmlWrapper sysConfXmlWrapper = new SystemConfigurationXmlWrapper(true);
					string languageCode = sysConfXmlWrapper.GetValueByParameterName("m_strTMS_Language");
					sysConfXmlWrapper.ClearResource();

					StringTableXmlWrapper stringTableXmlWrapper = new StringTableXmlWrapper(languageCode);
					stringTableXmlWrapper.LoadFromFile("StringTable.xml");
					string errMsg = stringTableXmlWrapper.GetDisplayNameByID("ID_AD_SYNC_GET_DOMAIN_FAIL", "SLF_PRODUCT_TVCS", "ADSyncString");
					// A missing string-table entry turns into an empty message.
					if (errMsg == null)
					{
						m_log.WarnFormat("Cannot get the string {0} in table {1} in {2}", "ID_AD_SYNC_GET_DOMAIN_FAIL", "ADSyncString", "StringTable.xml");
						errMsg = string.Empty;
					}
					failDomainMsg = string.Format(errMsg, failedDomainsInSetting);
					stringTableXmlWrapper.ClearResource();
				}
			}
			catch (Exception ex)
			{
				failDomainMsg = "[ADDataDirectWrapper][UpdateFailDomain]: Get String tables failed !!\n" + ex.ToString();
				m_log.Error(failDomainMsg);
			}
			finally
			{
				// Runs in every case: empty text when there are no failed domains, the formatted
				// text on success, or the exception text on failure.
				adSetting.errorMsg = failDomainMsg;
			}

			return true;
		}


		/// <summary>
		/// Records a sync status in two steps on separate connections: a journal row stamped by the
		/// database function, then the m_AdUserSyncState configuration value. The steps do not
		/// share a transaction, so a failure in the second leaves the journal row in place and
		/// returns false.
		/// </summary>
		public bool UpdateToJournal(int status, string remark)
		{
			try
			{
				m_log.Debug("[UpdateToJournal]: Start to update stauts to journal /log.");

				using (IAutoConn ada = connPool.GetConnection())
				{
					using (SqlCommand cmd = new SqlCommand("INSERT INTO tb_AD_UserSyncJournal VALUES (dbo.fn_GetCALLEDORLocalTime(), @STATUS, @REMARK )", ada.SqlConn))
					{
						cmd.CommandType = CommandType.Text;
						cmd.Parameters.Add(new SqlParameter("@STATUS", status));
						cmd.Parameters.Add(new SqlParameter("@REMARK", remark));
						cmd.ExecuteNonQuery();
					}
				}

				using (IAutoConn ada = connPool.GetConnection())
				{
					using (SqlCommand cmd = new SqlCommand("UPDATE tb_SystemConfiguration SET Value = @STATUS WHERE Name='m_AdUserSyncState'", ada.SqlConn))
					{
						cmd.CommandType = CommandType.Text;
						cmd.Parameters.Add(new SqlParameter("@STATUS", status));
						cmd.ExecuteNonQuery();
					}
				}

				return true;
			}
			catch (SqlException ex)
			{
				m_log.ErrorFormat("__AD__: {0}: SQL Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
				return false;
			}
			catch (Exception ex)
			{
				m_log.ErrorFormat("__AD__: {0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
				return false;
			}
		}

		/// <summary>
		/// Delegates to the ADServerWrapper chosen for this instance's connect type and splits its
		/// tuple into the found domains and, through the out parameter, the failed domain names.
		/// </summary>
		public SmallObjectHeapList<ADDomainRecord> GetAllServersInForest(ADSetting setting, out SmallObjectHeapList<string> failDomainNames)
		{
			var domainSyncResult = ADServerWrapper.GetADServerWrapper(setting, this.ConnectType).GetAllDomainsInForest(setting);

			SmallObjectHeapList<ADDomainRecord> result = domainSyncResult.Item1;
			failDomainNames = domainSyncResult.Item2;

			return result;
		}

		public abstract bool GetAndUpdateAllSitesInForest(IEnumerable<ADSetting> settings,
			Func<ADSetting, SmallObjectHeapList<ADSiteRecord>, bool> updateMethod,
			Action<DateTime, int, int, int, string> logMethod);

		public abstract bool GetAndUpdateAllUserFromGC(IEnumerable<ADSetting> settings, bool enabledOnly, SmallObjectHeapDictionary<string, SmallObjectHeapDictionary<string, string>> domainNetBIOSNameDic,
			Func<ADSetting, SmallObjectHeapList<ADUserInfo>, string, bool> updateMethod,
			Action<DateTime, int, int, int, string> logMethod);

		protected abstract IEnumerable<SearchResult> QueryADbyFilterObjAndProtocol(ADSetting setting, string adFilter, string[] properties);

		public abstract IEnumerable<ADGroupObj> GetAllGroupAndMember(ADSetting setting);

		protected abstract SmallObjectHeapSortedDictionary<string, ADOuComputerRecord> QueryOUAndMachineByProtocol(ADSetting setting);

		/// <summary>
		/// Builds parent GUIDs and nested-set bounds in one pass, using a stack that holds the
		/// currently open path. It relies on the sorted dictionary yielding each parent before its
		/// descendants, and on keys containing the DN components joined by ',' with spaces turned
		/// into '@'. Records whose parent cannot be matched are logged and dropped. nestedSetIndex
		/// is the starting counter and comes back as the last value used, so later calls can
		/// continue the same numbering.
		/// </summary>
		public Tuple<bool, SmallObjectHeapDictionary<string, ADOuComputerRecord>, SmallObjectHeapDictionary<string, ADOuTreeRecord>, int> GetOUAndMachine(ADSetting setting, int nestedSetIndex)
		{
			var ouComputerDictionary = new SmallObjectHeapDictionary<string, ADOuComputerRecord>();

			var ouTrees = new SmallObjectHeapDictionary<string, ADOuTreeRecord>();

			try
			{
				SyncADFromServer.m_log.DebugFormat("{0}: Start to QueryOUAndMachine", MethodBase.GetCurrentMethod().Name);
				var allOuComputers = this.QueryOUAndMachineByProtocol(setting);
				SyncADFromServer.m_log.DebugFormat("{0}: End to QueryOUAndMachine", MethodBase.GetCurrentMethod().Name);

				// Each stack entry is an open node whose rightIndex is set when it is popped;
				// entries for records that are not type "1" carry leftIndex -1 and are popped
				// without being stored.
				Stack<ADOuTreeRecord> stack = new Stack<ADOuTreeRecord>();
				ADOuComputerRecord beforeRecord = null;

				foreach (var record in allOuComputers)
				{
					var oldTreeRecord = new ADOuTreeRecord();
					// The first record opens the tree with leftIndex equal to the incoming
					// counter, without incrementing it, and keeps its own parentGuid.
					if (beforeRecord == null)
					{
						beforeRecord = record.Value;
						oldTreeRecord.guid = record.Value.guid;
						oldTreeRecord.leftIndex = nestedSetIndex;
						ouComputerDictionary.Add(record.Value.guid, record.Value);
						stack.Push(oldTreeRecord);
						continue;
					}

					// if record is root, reset.
					if (!string.IsNullOrEmpty(record.Value.parentGuid) && record.Value.parentGuid == "00000000-0000-0000-0000-000000000000")
					{
						SyncADFromServer.m_log.DebugFormat("__AD__: {0}: find the other root, reset ouTrees. dn : {1}", MethodBase.GetCurrentMethod().Name, record.Value.dn);

						// Closes every open node of the previous root, innermost first, so their
						// right bounds come before the new root's left bound; entries with
						// leftIndex not above zero are not stored.
						while (stack.Count > 0)
						{
							var tempTreeRecord = stack.Pop();

							if (tempTreeRecord.leftIndex <= 0) continue;

							tempTreeRecord.rightIndex = ++nestedSetIndex;
							ouTrees.Add(tempTreeRecord.guid, tempTreeRecord);
						}

						beforeRecord = record.Value;
						oldTreeRecord.guid = record.Value.guid;
						// The new root takes the next index after the nodes just closed.
						oldTreeRecord.leftIndex = ++nestedSetIndex;
						ouComputerDictionary.Add(record.Value.guid, record.Value);
						stack.Push(oldTreeRecord);
						continue;
					}

					// Check if record is child of previous record node
					if (record.Value.dnList.Length == beforeRecord.dnList.Length + 1)
					{
						// A direct child must have exactly one more DN component than the previous
						// record, and its key must contain that record's full component path;
						// otherwise the record is dropped.
						if (record.Key.Contains(string.Join(",", beforeRecord.dnList).Replace(' ', '@')))
						{
							// Only type "1" records use up an index, and the child's parentGuid is
							// rewritten to the previous record's GUID.
							oldTreeRecord.leftIndex = record.Value.type == "1" ? ++nestedSetIndex : -1;
							oldTreeRecord.guid = record.Value.guid;
							stack.Push(oldTreeRecord);
							record.Value.parentGuid = beforeRecord.guid;
							ouComputerDictionary.Add(record.Value.guid, record.Value);
							beforeRecord = record.Value;
						}
						else
						{
							SyncADFromServer.m_log.DebugFormat("__AD__: {0}: this obj doesn't has directly parent ,deleted. dn : {1}", MethodBase.GetCurrentMethod().Name, record.Value.dn);
						}
						continue;
					}

					// Check if record is same level as previous record node
					if (record.Value.dnList.Length == beforeRecord.dnList.Length)
					{
						// A sibling has the same depth and contains the previous record's path
						// without its last component; the previous node is closed before this one
						// opens.
						if (record.Key.Contains(string.Join(",", beforeRecord.dnList, 0, beforeRecord.dnList.Length - 1).Replace(' ', '@')))
						{
							var temp = stack.Pop();
							if (temp.leftIndex != -1)
							{
								// Example with an incoming counter of 1: the root gets L=1 and
								// child A gets L=2; sibling B then closes A with R=3 and opens
								// with L=4.
								temp.rightIndex = ++nestedSetIndex;
								ouTrees.Add(temp.guid, temp);
							}

							oldTreeRecord.leftIndex = record.Value.type == "1" ? ++nestedSetIndex : -1;
							oldTreeRecord.guid = record.Value.guid;
							stack.Push(oldTreeRecord);
							record.Value.parentGuid = beforeRecord.parentGuid;// for utilities computer connect by parentGuid
							ouComputerDictionary.Add(record.Value.guid, record.Value);
							beforeRecord = record.Value;
						}
						else
						{
							SyncADFromServer.m_log.DebugFormat("__AD__: {0}: this obj doesn't has directly parent ,deleted. dn : {1}", MethodBase.GetCurrentMethod().Name, record.Value.dn);
						}
						continue;
					}

					// Check if record is child of the parent of previous record node
					if (record.Value.dnList.Length < beforeRecord.dnList.Length)
					{
						// Climbing back up closes one open node per level of difference and moves
						// beforeRecord to its parent each time. Example: a previous depth of 4 and
						// a record depth of 2 closes two nodes.
						int forCount = beforeRecord.dnList.Length - record.Value.dnList.Length;
						for (int i = 0; i < forCount; i++)
						{//drop right child
							var temp = stack.Pop();
							if (temp.leftIndex != -1)
							{
								temp.rightIndex = ++nestedSetIndex;
								ouTrees.Add(temp.guid, temp);
							}

							try
							{
								// A failed lookup is swallowed, which leaves beforeRecord
								// unchanged for the next level.
								beforeRecord = ouComputerDictionary[beforeRecord.parentGuid];
							}
							catch (Exception)
							{
								//the parent may not be a computer or OU, or it may be the root 00000000000000000000000000000000
							}
						}

						// After the climb the record must be a sibling of the record reached, so
						// that node is closed too before the record opens; otherwise the record is
						// dropped.
						if (record.Value.dnList.Length == beforeRecord.dnList.Length && record.Key.Contains(string.Join(",", beforeRecord.dnList, 0, beforeRecord.dnList.Length - 1).Replace(' ', '@')))
						{
							var temp = stack.Pop();
							if (temp.leftIndex != -1)
							{
								temp.rightIndex = ++nestedSetIndex;
								ouTrees.Add(temp.guid, temp);
							}

							oldTreeRecord.leftIndex = record.Value.type == "1" ? ++nestedSetIndex : -1;
							oldTreeRecord.guid = record.Value.guid;
							stack.Push(oldTreeRecord);
							record.Value.parentGuid = beforeRecord.parentGuid;
							ouComputerDictionary.Add(record.Value.guid, record.Value);
							beforeRecord = record.Value;//next record must be beforerecord self not parent!!
						}
						else
						{
							SyncADFromServer.m_log.DebugFormat("__AD__: {0}: this obj doesn't has directly parent ,deleted. dn : {1}", MethodBase.GetCurrentMethod().Name, record.Value.dn);
						}

						continue;
					}

					// Failed to find the valid parent for the record
					SyncADFromServer.m_log.DebugFormat("__AD__: {0}: this obj doesn't has directly parent ,deleted. dn : {1}", MethodBase.GetCurrentMethod().Name, record.Value.dn);
				}

				// Checking if record(s) left in the stack.
				while (stack.Count > 0)
				{
					// Closes whatever is still open after the last record. Continuing the example:
					// B gets R=5 and the root gets R=6.
					var temp = stack.Pop();

					if (temp.leftIndex <= 0) continue;

					temp.rightIndex = ++nestedSetIndex;
					ouTrees.Add(temp.guid, temp);
				}

				return Tuple.Create<bool, SmallObjectHeapDictionary<string, ADOuComputerRecord>, SmallObjectHeapDictionary<string, ADOuTreeRecord>, int>(true, ouComputerDictionary, ouTrees, nestedSetIndex);
			}
			catch (Exception ex)
			{
				SyncADFromServer.m_log.ErrorFormat("{0}: Sync AD Server (PATH = {1}, Username = {2}). Exception = {3}.",
					MethodBase.GetCurrentMethod().Name,
					setting.Server,
					setting.User,
					ex.ToString());

				// On failure, the partly built dictionaries and the counter reached so far are
				// still returned, flagged false.
				return Tuple.Create<bool, SmallObjectHeapDictionary<string, ADOuComputerRecord>, SmallObjectHeapDictionary<string, ADOuTreeRecord>, int>(false, ouComputerDictionary, ouTrees, nestedSetIndex);
			}
		}

		/// <summary>
		/// Returns an empty map when the wrapper call throws, so the caller gets no NetBIOS names
		/// for this setting rather than an exception.
		/// </summary>
		public virtual SmallObjectHeapDictionary<string, string> CollectDomainName2NetBiosName(ADSetting setting)
		{
			var result = new SmallObjectHeapDictionary<string, string>();
			try
			{
				result = ADServerWrapper.GetADServerWrapper(setting, connectType).CollectDomainName2NetBiosName();
			}
			catch (Exception ex)
			{
				SyncADFromServer.m_log.ErrorFormat("{0}: Sync AD Server (PATH = {1}, Username = {2}). Exception = {3}.",
					MethodBase.GetCurrentMethod().Name,
					setting.Server,
					setting.User,
					ex.ToString());
			}

			return result;
		}

		/// <summary>
		/// By default the setting itself becomes the single domain record to sync, with an empty
		/// failed-domain list; subclasses may override this.
		/// </summary>
		public virtual Tuple<SmallObjectHeapList<ADDomainRecord>, SmallObjectHeapList<string>> CheckDomainByAdSetting(ADSetting adSetting)
		{
			return Tuple.Create(new List<ADDomainRecord>
			{
				new ADDomainRecord
				{
					SettingSeqID = adSetting.seqNo,
					Server = adSetting.Server,
					RootDomain = adSetting.RootDomain,
					User = adSetting.User,
					Password = adSetting.Password
				}
			}.ToSmallObjectHeapList(),
		new SmallObjectHeapList<string>());
		}

		/// <summary>
		/// Sets FailType on each original setting. When the sync succeeded, every setting gets
		/// Success. Otherwise a setting gets Partially if any of its comma-separated root domains
		/// equals the RootDomain of a process setting with Status Fail, and Success if none does.
		/// The same objects are returned in a new list.
		/// </summary>
		public virtual SmallObjectHeapList<ADSetting> CheckSyncedResult(bool syncResult, IEnumerable<ADSetting> originalAdSetting, IEnumerable<ADSetting> domainSettingsForSyncProcess)
		{
			var failDomains = domainSettingsForSyncProcess.Where(domain => domain.Status == SyncStatus.Fail);

			foreach (ADSetting setting in originalAdSetting)
			{
				if (syncResult)
				{
					setting.FailType = SyncFailType.Success;
				}
				else
				{
					// Example: RootDomain "a.local,b.local" with a failed process setting for
					// "b.local" gives Partially. Matching is exact and case-sensitive, and the
					// deferred failDomains query runs again for each setting.
					bool SameDomain = setting.RootDomain.Split(',').ToList().Join(failDomains, (rootName) =>
					{
						return rootName;
					}, failDomainName =>
					{
						return failDomainName.RootDomain;
					}, (rootName, failDomainName) => new { }).Count() > 0;

					setting.FailType = SameDomain ? SyncFailType.Partially : SyncFailType.Success;
				}
			}

			return originalAdSetting.ToSmallObjectHeapList();
		}

		/// <summary>
		/// Runs sp_AD_CleanTables; any failure is logged and rethrown, which stops construction
		/// before the table letter is read.
		/// </summary>
		private void CleanDatabaseTables()
		{
			SyncADFromServer.m_log.Info("[ADSyncDirectWrapper]: Start to clean tables");

			try
			{
				using (IAutoConn ada = SyncADFromServer.connPool.GetConnection())
				{
					using (SqlCommand cmd = new SqlCommand("sp_AD_CleanTables", ada.SqlConn))
					{
						cmd.CommandType = CommandType.StoredProcedure;
						cmd.ExecuteNonQuery();
					}
				}
			}
			catch (Exception ex)
			{
				SyncADFromServer.m_log.Error("[ADDataDirectWrapper][CleanDatabaseTables]: Clean tables failed !!\n" + ex.ToString());
				throw ex;
			}
		}

		/// <summary>
		/// Reads the one-character output of sp_AD_CheckTableInUse and sets both static letters;
		/// errors are logged at debug level and rethrown.
		/// </summary>
		protected void GetTableInUse()
		{
			SyncADFromServer.m_log.InfoFormat("[{0}]: Start to get table in use", MethodBase.GetCurrentMethod().Name);

			try
			{
				using (IAutoConn ada = SyncADFromServer.connPool.GetConnection())
				{
					using (SqlCommand cmd = new SqlCommand("sp_AD_CheckTableInUse", ada.SqlConn))
					{
						cmd.CommandType = CommandType.StoredProcedure;

						SqlParameter adTableParam = new SqlParameter("@OUT_TABLE_IN_USE", SqlDbType.Char, 1);
						adTableParam.Direction = ParameterDirection.Output;

						cmd.Parameters.Add(adTableParam);
						cmd.ExecuteNonQuery();

						SyncADFromServer.m_ADTableInUse = adTableParam.Value.ToString();
						// Example: output "A" gives the sync letter "B", and output "B" or any
						// other value gives "A".
						SyncADFromServer.m_ADTableToSync = SyncADFromServer.m_ADTableInUse == "A" ? "B" : "A";
						SyncADFromServer.m_log.InfoFormat("[{0}]: m_ADTableInUse:{1}", MethodBase.GetCurrentMethod().Name, m_ADTableInUse);
					}
				}
			}
			catch (Exception ex)
			{
				SyncADFromServer.m_log.DebugFormat("[{0}]: Get table in use failed !!\n {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
				throw ex;
			}
		}

		/// <summary>
		/// Both limits are checked before the method returns, so a record that is too long in both
		/// fields logs two errors.
		/// </summary>
		private bool CheckIfOverflowColumnExist(KeyValuePair<string, ADOuComputerRecord> pair)
		{
			bool bOverflow = false;

			if (pair.Value.name.Length > 64)
			{
				bOverflow = true;
				SyncADFromServer.m_log.ErrorFormat("__AD__: {0} > 64, Name: {1}", pair.Value.name.Length, pair.Value.name);
			}

			if (pair.Value.domainName.Length > 64)
			{
				bOverflow = true;
				SyncADFromServer.m_log.ErrorFormat("__AD__: {0} > 64, DomainName: {1}", pair.Value.domainName.Length, pair.Value.domainName);
			}

			return bOverflow;
		}

		/// <summary>
		/// Maps one user search result to ADUserInfo. sAMAccountName, a distinguishedName that
		/// resolves to a NetBIOS domain, and objectGUID are required, and the method returns at the
		/// first one that is missing; every other attribute is optional.
		/// </summary>
		private ADUserInfo AnalyzeUserObj(ResultPropertyCollection rprops, IDictionary<string, string> m_dicDomainMap)
		{
			ADUserInfo adUserInfo = new ADUserInfo();

			bool isValid = true;

			if (rprops["sAMAccountName"] != null && rprops["sAMAccountName"].Count > 0)
			{
				adUserInfo.AccountName = rprops["sAMAccountName"][0].ToString();
			}
			else
			{
				isValid = false;
				SyncADFromServer.m_log.Error("[ADUserSync]:No value with sAMAccountName attribute!");
				return adUserInfo;
			}

			if (rprops["distinguishedName"] != null && rprops["distinguishedName"].Count > 0)
			{
				adUserInfo.DN = rprops["distinguishedName"][0].ToString();
				// Domain is the NetBIOS name found in the caller's map, and OuDN is the DN with
				// its first component removed.
				adUserInfo.Domain = this.GetBIOSDomainByDN(adUserInfo.DN, m_dicDomainMap);
				adUserInfo.OuDN = this.GetOuDN(adUserInfo.DN);
				if (string.IsNullOrEmpty(adUserInfo.Domain))
				{
					isValid = false;
					SyncADFromServer.m_log.Error("[ADUserSync]:Can't find NetBIOS Name!");
					SyncADFromServer.m_log.ErrorFormat("[ADUserSync]:Can't find NetBIOS Name! DN:{0}, DC:{1}", adUserInfo.DN, this.GetDomainByDN(adUserInfo.DN));
					return adUserInfo;
				}
			}
			else
			{
				isValid = false;
				SyncADFromServer.m_log.Error("[ADUserSync]:No value with distinguishedName attribute!");
				return adUserInfo;
			}

			if (rprops["objectGUID"] != null && rprops["objectGUID"].Count > 0)
			{
				// objectGUID arrives as bytes; its Guid string is upper-cased, giving 36
				// characters with hyphens.
				Guid tmpGUID = new Guid((byte[])rprops["objectGUID"][0]);
				adUserInfo.ObjGuid = tmpGUID.ToString().ToUpper();
			}
			else
			{
				isValid = false;
				SyncADFromServer.m_log.Error("[ADUserSync]:No value with objectGUID attribute!");
				return adUserInfo;
			}

			if (rprops["manager"] != null && rprops["manager"].Count > 0)
			{
				adUserInfo.ManagerDN = rprops["manager"][0].ToString();
			}

			if (rprops["displayName"] != null && rprops["displayName"].Count > 0)
			{
				adUserInfo.DisplayName = rprops["displayName"][0].ToString();
			}
			else
			{
				SyncADFromServer.m_log.Warn("[ADUserSync]:No value with displayName attribute!");
			}

			// proxyAddresses takes priority over mail: mail is used only when there are no proxy
			// addresses and is stored as an SMTP entry. userPrincipalName is added as a UPN entry
			// whenever it is present.
			if (rprops["proxyAddresses"] != null && rprops["proxyAddresses"].Count > 0)
			{
				if (adUserInfo.ObjGuid != string.Empty)
				{
					this.InsertProxyMail(adUserInfo.ObjGuid, rprops["proxyAddresses"], ref adUserInfo);
				}
				else
				{
					SyncADFromServer.m_log.Error("[ADUserSync]:No objectGUID, so we can't execute InsertProxyMail(...)");
				}
			}
			else if (rprops["mail"] != null && rprops["mail"].Count > 0)
			{
				adUserInfo.ProxyMail.Add(new ADProxyMail { GUID = adUserInfo.ObjGuid, Type = CALLEDOR_AD_PROXY_ADDRESS_TYPE._SMTP, Mail = rprops["mail"][0].ToString() });
			}

			if (rprops["userPrincipalName"] != null && rprops["userPrincipalName"].Count > 0)
			{
				adUserInfo.ProxyMail.Add(new ADProxyMail { GUID = adUserInfo.ObjGuid, Type = CALLEDOR_AD_PROXY_ADDRESS_TYPE._UPN, Mail = rprops["userPrincipalName"][0].ToString() });
			}

			if (rprops["objectSID"] != null && rprops["objectSID"].Count > 0)
			{
				SecurityIdentifier securityIdentifier = new SecurityIdentifier(rprops["objectSID"][0] as byte[], 0);
				adUserInfo.SID = securityIdentifier.ToString();
			}

			if (rprops["userAccountControl"] != null && rprops["userAccountControl"].Count > 0)
			{
				// A null first value becomes 0; any other value must be a boxed int, or the cast
				// throws.
				adUserInfo.AccountControl = rprops["userAccountControl"][0] == null ? 0 : (int)rprops["userAccountControl"][0];
			}
			else
			{
				SyncADFromServer.m_log.Warn("[ADUserSync]:No value with userAccountControl attribute!");
			}

			if (rprops["directReports"] != null && rprops["directReports"].Count > 0)
			{
				adUserInfo.Type = Convert.ToString(1); //is Manager
			}
			else
			{
				adUserInfo.Type = Convert.ToString(2); //isn't Manager
			}

			// Missing extra attributes become empty strings, which UpdateADUser writes as DBNull.
			adUserInfo.ExtraInfo = new ADExtraInfo();
			adUserInfo.ExtraInfo.GUID = adUserInfo.ObjGuid;
			adUserInfo.ExtraInfo.UEI_Title = this.RetrievePropertyValue(rprops["title"]);
			adUserInfo.ExtraInfo.UEI_Dept = this.RetrievePropertyValue(rprops["department"]);
			adUserInfo.ExtraInfo.UEI_Office = this.RetrievePropertyValue(rprops["physicalDeliveryOfficeName"]);
			adUserInfo.ExtraInfo.UEI_OfficePhoneNO = this.RetrievePropertyValue(rprops["telephoneNumber"]);
			adUserInfo.ExtraInfo.UEI_HomePhoneNO = this.RetrievePropertyValue(rprops["homePhone"]);

			adUserInfo.IsValid = isValid;

			return adUserInfo;
		}

		/// <summary>
		/// Example: the DN "CN=u,DC=sales,DC=local" gives "sales.local", which is then looked up in
		/// the map; an absent key or an empty mapped value returns empty, and AnalyzeUserObj
		/// rejects such a user.
		/// </summary>
		private string GetBIOSDomainByDN(string strDN, IDictionary<string, string> m_dicDomainMap)
		{
			string strDomain = this.GetDomainByDN(strDN);

			if (m_dicDomainMap.ContainsKey(strDomain) && m_dicDomainMap[strDomain] != string.Empty)
			{
				return m_dicDomainMap[strDomain];
			}
			else
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Takes everything from the first "DC=" to the end, turns each ",DC=" into a dot and drops
		/// the leading "DC=". The DN must contain "DC=", because a position of -1 makes Substring
		/// throw.
		/// </summary>
		private string GetDomainByDN(string strDN)
		{
			int nPos = strDN.IndexOf("DC=");
			string strDomain = strDN.Substring(nPos, strDN.Length - nPos)
				.Replace(",DC=", ".")
				.Replace("DC=", string.Empty);

			return strDomain;
		}

		/// <summary>
		/// Adds one ADProxyMail for each well-formed address and logs the others; the return value
		/// is always true.
		/// </summary>
		private bool InsertProxyMail(string strGUID, ResultPropertyValueCollection mails, ref ADUserInfo adUserInfo)
		{
			foreach (string strMail in mails)
			{
				CALLEDOR_AD_PROXY_ADDRESS_TYPE addrType = CALLEDOR_AD_PROXY_ADDRESS_TYPE._UNKNOWN;
				string strMailAddress = string.Empty;

				if (this.AnalyzeMailString(strMail, ref strMailAddress, ref addrType))
				{
					adUserInfo.ProxyMail.Add(new ADProxyMail
					{
						GUID = strGUID,
						Type = addrType,
						Mail = strMailAddress
					});
				}
				else
				{
					SyncADFromServer.m_log.WarnFormat("[ADUserSync]: Wrong e-mail format: {0}", strMail);
				}
			}

			return true;
		}

		private bool AnalyzeMailString(string strMailString, ref string strMail, ref CALLEDOR_AD_PROXY_ADDRESS_TYPE addrType)
		{
			int nPos = strMailString.IndexOf(":");
			if (nPos == -1 || nPos == 0 || nPos == strMailString.Length - 1)
			{
				return false;
			}

			string strType = strMailString.Substring(0, nPos);
			strMail = strMailString.Substring(nPos + 1, strMailString.Length - nPos - 1);

			// Prefixes are compared case-sensitively, so "SMTP" and "smtp" map to different types;
			// an unknown prefix is still accepted as _UNKNOWN.
			if (strType == "SMTP")
			{
				addrType = CALLEDOR_AD_PROXY_ADDRESS_TYPE._SMTP;
			}
			else if (strType == "smtp")
			{
				addrType = CALLEDOR_AD_PROXY_ADDRESS_TYPE._smtp;
			}
			else if (strType == "sip")
			{
				addrType = CALLEDOR_AD_PROXY_ADDRESS_TYPE._sip;
			}
			else if (strType == "MS")
			{
				addrType = CALLEDOR_AD_PROXY_ADDRESS_TYPE._MS;
			}
			else if (strType == "CCMAIL")
			{
				addrType = CALLEDOR_AD_PROXY_ADDRESS_TYPE._CCMAIL;
			}
			else if (strType == "NOTES")
			{
				addrType = CALLEDOR_AD_PROXY_ADDRESS_TYPE._NOTES;
			}
			else if (strType == "GWISE")
			{
				addrType = CALLEDOR_AD_PROXY_ADDRESS_TYPE._GWISE;
			}
			else if (strType == "X400")
			{
				addrType = CALLEDOR_AD_PROXY_ADDRESS_TYPE._X400;
			}
			else
			{
				addrType = CALLEDOR_AD_PROXY_ADDRESS_TYPE._UNKNOWN;
			}

			return true;
		}

		/// <summary>
		/// Returns the first value as text, or empty when the collection is null or holds no
		/// values.
		/// </summary>
		private string RetrievePropertyValue(ResultPropertyValueCollection rpvc)
		{
			if (rpvc != null && rpvc.Count > 0)
			{
				return rpvc[0].ToString();
			}
			else
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Drops the first DN component. Example: "CN=Ann,OU=Sales,DC=x" gives "OU=Sales,DC=x".
		/// When no separator is found, -1 + 1 = 0 and the whole DN is returned.
		/// </summary>
		private string GetOuDN(string userDN)
		{
			int nPos = this.FindOuIndex(userDN);
			return userDN.Substring(nPos + 1);
		}

		/// <summary>
		/// Returns the earliest position of ",CN=", ",OU=" or ",DC=", or -1 if none of them occurs.
		/// </summary>
		private int FindOuIndex(string userDN)
		{
			int nPosCN = userDN.IndexOf(",CN=");
			int nPosOU = userDN.IndexOf(",OU=");
			int nPosDC = userDN.IndexOf(",DC=");

			List<int> nIndexList = new List<int>();

			if (nPosCN != -1)
			{
				nIndexList.Add(nPosCN);
			}
			if (nPosOU != -1)
			{
				nIndexList.Add(nPosOU);
			}
			if (nPosDC != -1)
			{
				nIndexList.Add(nPosDC);
			}

			if (nIndexList.Count > 0)
			{
				nIndexList.Sort();
				return nIndexList[0];
			}
			else
			{
				return -1;
			}
		}

		/// <summary>
		/// Maps a group search result and returns null when objectGUID, cn or distinguishedName is
		/// missing. Members and SID are optional, and Domain here is the dotted form taken from the
		/// DN, not a NetBIOS name.
		/// </summary>
		protected ADGroupObj AnalyzeADGroupObj(ResultPropertyCollection rprops)
		{
			string m_MethodName = MethodBase.GetCurrentMethod().Name;

			ADGroupObj adGroupObj = new ADGroupObj();

			if (rprops["objectGUID"] != null && rprops["objectGUID"].Count > 0)
			{
				Guid tmpGUID = new Guid((byte[])rprops["objectGUID"][0]);
				adGroupObj.GUID = tmpGUID.ToString().ToUpper();
			}
			else
			{
				SyncADFromServer.m_log.ErrorFormat(
					"[{0}]:No value with objectGUID attribute!",
			   m_MethodName);
				return null;
			}

			if (rprops["cn"] != null && rprops["cn"].Count > 0)
			{
				adGroupObj.Name = rprops["cn"][0].ToString();
			}
			else
			{
				SyncADFromServer.m_log.ErrorFormat(
				   "[{0}]:No value with cn attribute!",
			   m_MethodName);
				return null;
			}

			if (rprops["distinguishedName"] != null
				&& rprops["distinguishedName"].Count > 0)
			{
				adGroupObj.DN = rprops["distinguishedName"][0].ToString();
				adGroupObj.Domain = this.GetDomainByDN(adGroupObj.DN);
			}
			else
			{
				SyncADFromServer.m_log.ErrorFormat(
				   "[{0}]:No value with distinguishedName attribute!",
			   m_MethodName);
				return null;
			}

			if (rprops["member"] != null && rprops["member"].Count > 0)
			{
				adGroupObj.Members = new List<string>();
				foreach (object member in rprops["member"])
				{
					adGroupObj.Members.Add(member.ToString());
				}
			}
			else
			{
				SyncADFromServer.m_log.DebugFormat(
				   "[{0}]:No value with member attribute!",
			   m_MethodName);
			}

			if (rprops["objectSid"] != null && rprops["objectSid"].Count > 0)
			{
				SecurityIdentifier securityIdentifier =
					new SecurityIdentifier(rprops["objectSid"][0] as byte[], 0);
				adGroupObj.SID = securityIdentifier.ToString();
			}
			else
			{
				SyncADFromServer.m_log.ErrorFormat(
				   "[{0}]:No value with objectSid attribute!",
			   m_MethodName);
			}
			return adGroupObj;
		}

		/// <summary>
		/// Applies length limits to GUID, Name and DN; the first limit exceeded is logged and the
		/// group is rejected. An upper-cased GUID string is exactly 36 characters, so it passes.
		/// </summary>
		protected bool ValidateADGroup(ADGroupObj adGroup)
		{
			string m_MethodName = MethodBase.GetCurrentMethod().Name;

			if (adGroup.GUID.Length > 36)
			{
				SyncADFromServer.m_log.ErrorFormat(
				   "[{0}]: GUID > 36, GUID: {1}",
			   m_MethodName, adGroup.GUID);
				return false;
			}

			if (adGroup.Name.Length > 256)
			{
				SyncADFromServer.m_log.ErrorFormat(
				   "[{0}]: Name > 256, Name: {1}",
			   m_MethodName, adGroup.Name);
				return false;
			}

			if (adGroup.DN.Length > 1024)
			{
				SyncADFromServer.m_log.ErrorFormat(
				   "[{0}]: DN > 1024, DN: {1}",
			   m_MethodName, adGroup.DN);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Same delegation as GetAllServersInForest, but returns the tuple without splitting it.
		/// </summary>
		protected Tuple<SmallObjectHeapList<ADDomainRecord>, SmallObjectHeapList<string>> GetAllDomainsInForest(ADSetting setting)
		{
			return ADServerWrapper.GetADServerWrapper(setting, this.ConnectType).GetAllDomainsInForest(setting);
		}

		/// <summary>
		/// Lazy iterator: nothing runs until the caller enumerates it, not even the filter check or
		/// the directory query. It yields only the users that AnalyzeUserObj marks valid, each
		/// stamped with the setting's RootDomain.
		/// </summary>
		protected IEnumerable<ADUserInfo> GetUserOperation(ADSetting setting, bool enabledOnly, IEnumerable<string> failDomainNames, IDictionary<string, string> domainNetBIOSNameMap = null)
		{
			string m_MethodName = MethodBase.GetCurrentMethod().Name;

			string[] properties = new string[] {
						"sAMAccountName",
						"distinguishedName",
						"manager",
						"directReports",
						"objectGUID",
						"mail",
						"proxyAddresses",
						"title",
						"department",
						"telephoneNumber",
						"homePhone",
						"physicalDeliveryOfficeName",
						"userPrincipalName",
						"displayName",
						"objectSID",
						"userAccountControl"   // for detemine if retrieved user is enabled/disabled after the Enable/Disable checkbox is updated
								  };

			// An empty filter from configuration throws on first enumeration.
			string strADFilter = configHandler.GetADUserFilterString(enabledOnly);
			m_log.InfoFormat("[{0}]: m_strADFilter = {1}", m_MethodName, strADFilter);

			if (string.IsNullOrEmpty(strADFilter))
			{
				string strLog = string.Format("[{0}]: Incorrect AD filter string !!!", m_MethodName);
				m_log.ErrorFormat(strLog);
				throw new Exception(strLog);
			}

			// Always queries the global catalog, and keeps SSL only when this instance's flags
			// include it.
			ADServiceConnectType connectType = ADServiceConnectType.AD_CONNECT_TYPE_GC | ((this.connectType & ADServiceConnectType.AD_CONNECT_TYPE_SSL) == ADServiceConnectType.AD_CONNECT_TYPE_SSL ? ADServiceConnectType.AD_CONNECT_TYPE_SSL : ADServiceConnectType.AD_CONNECT_TYPE_None);
			ADServerWrapper svrWrapper = ADServerWrapper.GetADServerWrapper(setting, connectType);

			int iTotalCount = 0;
			int iInvalidCount = 0;
			int iValidCount = 0;
			// The NetBIOS map minus the domains in FailDomainNames, rebuilt with a
			// case-insensitive comparer so that domain names taken from DNs match regardless of
			// case.
			SmallObjectHeapDictionary<string, string> domainMap = domainNetBIOSNameMap
				.Where(domain => !this.FailDomainNames.Contains(domain.Key))
				.ToSmallObjectDictionary(d => d.Key, d => d.Value, StringComparer.OrdinalIgnoreCase);

			foreach (var domain in domainMap)
			{
				m_log.DebugFormat("m_dicDomainMap dumps, key: {0}, value: {1}", domain.Key, domain.Value);
			}
			m_log.DebugFormat("m_dicDomainMap comparer: {0}, caseInsensitive: {1}", domainMap.Comparer, domainMap.Comparer.Equals("a", "A"));

			SmallObjectHeapList<SearchResult> resultCollection = svrWrapper.QueryADbyFilterObj(strADFilter, properties);

			// A null result yields nothing.
			if (resultCollection != null)
			{
				foreach (System.DirectoryServices.SearchResult searchResult in resultCollection)
				{
					iTotalCount++;
					ADUserInfo adUserInfo = this.AnalyzeUserObj(searchResult.Properties, domainMap);
					adUserInfo.RootDomain = setting.RootDomain;

					if (adUserInfo.IsValid)
					{
						yield return adUserInfo;

						// The valid count is logged only after the consumer asks for the next
						// item.
						m_log.DebugFormat("[{0}]: AD User (Valid,   count={1}/{2}): {3}",
							m_MethodName, ++iValidCount, iTotalCount, adUserInfo.AccountName);
					}
					else
					{
						m_log.WarnFormat("[{0}]: AD User (Invalid, count={1}/{2}): {3}",
							m_MethodName, ++iInvalidCount, iTotalCount, adUserInfo.AccountName);
					}
				}
			}
		}

		/// <summary>
		/// The GC flag takes priority over LDAP, and LDAP alone or no flag gives
		/// SyncFromDomainController. The full original flag set and the pool are passed to the new
		/// instance, so a non-null pool also triggers table cleaning.
		/// </summary>
		public static SyncADFromServer GetADSyncDirectWrapperInstance(ADServiceConnectType connectType, IConnectionPool connPool = null)
		{
			ADServiceConnectType adConnectType = (connectType & ADServiceConnectType.AD_CONNECT_TYPE_GC) == ADServiceConnectType.AD_CONNECT_TYPE_GC ? ADServiceConnectType.AD_CONNECT_TYPE_GC :
																		(connectType & ADServiceConnectType.AD_CONNECT_TYPE_LDAP) == ADServiceConnectType.AD_CONNECT_TYPE_LDAP ? ADServiceConnectType.AD_CONNECT_TYPE_LDAP :
																			 ADServiceConnectType.AD_CONNECT_TYPE_None;

			switch (adConnectType)
			{
				case ADServiceConnectType.AD_CONNECT_TYPE_LDAP:
					return new SyncFromDomainController(connPool, connectType);
				case ADServiceConnectType.AD_CONNECT_TYPE_GC:
					return new SyncFromGlobalCatalog(connPool, connectType);
				case ADServiceConnectType.AD_CONNECT_TYPE_None:
				default:
					return new SyncFromDomainController(connPool, connectType);
			}
		}
	}
}
