/*
 * Copies localization data from two XML documents, an id map and a string table, into the
 * L10nCALLEDOR SQL table. L10nTable.Update walks each TableMapping/Item entry. An entry with a
 * string table name goes through StringTableWalker, which raises an event for each String element;
 * StringTableUpdater handles that event with an update-or-insert. An entry with only an id map
 * name is read into IdMapping and fed to IdMappingUpdater, which inserts missing rows. Each
 * updater reuses one parameterized SqlCommand on the caller's connection, which must already be
 * open because nothing here opens it.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Xml.XPath;
using System.Data;

namespace AlmeZo.CALLEDOR.sCloudProcessor.OfflineBatch
{
	/// <summary>
	/// update table l10nCALLEDOR to new format
	/// </summary>
	public class L10nTable
	{
		/// <summary>
		/// Both XML files are fully loaded into memory here, and the readers are closed before the
		/// constructor returns.
		/// </summary>
		public L10nTable(string idmapFilename, string stringTableFilename)
		{
			if(idmapFilename  == null || stringTableFilename == null)
			{
				throw new ArgumentNullException();
			}

			using (StreamReader reader1 = new StreamReader(idmapFilename))
			{
				using (StreamReader reader2 = new StreamReader(stringTableFilename))
				{
					m_xIdMap = new XPathDocument(reader1);
					m_xStrTbl = new XPathDocument(reader2);				
				}
			}
		}

		public void Update(SqlConnection conn)
		{
			if(conn == null)
			{
				throw new ArgumentNullException();
			}

			XPathNodeIterator iter = m_xIdMap.CreateNavigator().Select("//TableMapping/Item");
			if(iter == null)
			{
				return;
			}
			
			while(iter.MoveNext())
			{
				try
				{
					// A missing attribute reads as an empty string, so a missing Category makes
					// int.Parse throw. The catch below logs that and moves on, so one bad item
					// does not stop the rest.
					int category = int.Parse(iter.Current.GetAttribute("Category", ""));
					string idMapName = iter.Current.GetAttribute("IdMapName", "");
					string stringTableName = iter.Current.GetAttribute("StrTableName", "");
					// StrTableName wins when both names are set; the id map is then used only to
					// fill the idmap column of inserted rows.
					if(stringTableName.Length > 0)
					{
						updateStringTable(conn, category, idMapName, stringTableName);
					}
					else if(idMapName.Length > 0)
					{
						updateIdMappingTable(conn, category, idMapName);
					}
					else
					{
						throw new FormatException("Wrong definition: IdMapName and StrTableName are both empty.");
					}
				}
				catch(Exception e)
				{
					// The catch sits inside the loop, so iter.Current is still the item that
					// failed.
					Logger.Instance.WarnFormat("Unable to update L10nCalledor for {0}", iter.Current.OuterXml);
					Logger.Instance.Warn(e);
				}
			}
		}
		/// <summary>
		/// 根据IdMap的内容，更新L10nTmcm表的idmap/category/symbolic项
		/// </summary>
		private void updateIdMappingTable(SqlConnection conn, int category, string idMapName)
		{
			using (IdMappingUpdater updater = new IdMappingUpdater(category, conn))
			{
				foreach (KeyValuePair<string, int> kvp in new IdMapping(idMapName, m_xIdMap))
				{
					string symbolicName = kvp.Key;
					int idmap = kvp.Value;
					updater.Update(idmap, symbolicName);
				}
			}

		}

		/// <summary>
		/// 根据string table的内容，更新L10nTmcm表的displayname项
		/// </summary>
		private void updateStringTable(SqlConnection conn, int category, string idMapName, string strTblName)
		{
			// Without an id map name the dictionary is empty, so every row this inserts gets a
			// NULL idmap.
			using (StringTableUpdater updater = new StringTableUpdater((idMapName.Length > 0) ? new IdMapping(idMapName, m_xIdMap) : new Dictionary<string, int>(), 
																		category, conn))
			{
				StringTableWalker walker = new StringTableWalker(strTblName, m_xStrTbl);
				// The handler must be attached before Go, or the walk raises nothing. An exception
				// from the handler ends Go early, and Update logs it.
				walker.OnStringItemFound += updater.OnStringItemFound;
				walker.Go();
			}
		}

		/// <summary>
		/// IdMapping.xml source
		/// </summary>
		private readonly XPathDocument m_xIdMap;
		
		/// <summary>
		/// StringTable.xml source
		/// </summary>
		private readonly XPathDocument m_xStrTbl;
	}

	/// <summary>
	/// L10nCalledor tabl updater that work with IdMapping.xml
	/// </summary>
	class IdMappingUpdater : IDisposable
	{
		public IdMappingUpdater(int category, SqlConnection conn)
		{
			m_cmd = new SqlCommand();
			
			// insert if not exists
			m_cmd.Connection = conn;
			m_cmd.CommandType = CommandType.Text;
			// A row is added only when no row has the same category, idmap and symbolic, so
			// rerunning adds no duplicates and never changes existing rows.
			m_cmd.CommandText = "if not exists(select top 1 * from L10nCALLEDOR where category=@cat and idmap=@idmap and symbolic=@sym) " + 
								"insert into L10nCALLEDOR (category, idmap, symbolic) values (@cat, @idmap, @sym)";
			m_cmd.Parameters.Add(new SqlParameter("@cat", category));
			m_cmd.Parameters.Add(new SqlParameter("@idmap", SqlDbType.Int));
			m_cmd.Parameters.Add(new SqlParameter("@sym", SqlDbType.VarChar));
		}

		/// <summary>
		/// Category was fixed in the constructor; only idmap and symbolic change between calls.
		/// </summary>
		public void Update(int idmap, string symbolicName)
		{
			m_cmd.Parameters["@idmap"].Value = idmap;
			m_cmd.Parameters["@sym"].Value = symbolicName;
			m_cmd.ExecuteNonQuery();
		}

		public void Dispose()
		{
			m_cmd.Dispose();
		}

		private readonly SqlCommand m_cmd;
	}

	/// <summary>
	/// L10nCalledor table updater that work with StringTable.xml
	/// </summary>
	internal class StringTableUpdater: IDisposable
	{
		public StringTableUpdater(Dictionary<string, int> idMap, int category, SqlConnection conn)
		{
			if(idMap == null || conn == null)
			{
				throw new ArgumentNullException();
			}
			
			m_idMap = idMap;
			m_cmd = initSqlCommand(category, conn);
		}

		static private SqlCommand initSqlCommand(int category, SqlConnection conn)
		{
			// Rows are matched on symbolic, category and lang, not idmap. For example, an existing
			// row (cat 2, sym "X", lang "en") gets only its displayname replaced, and its idmap
			// stays as it was.
			SqlCommand cmd = new SqlCommand("if exists (select top 1 id from L10nCALLEDOR where symbolic=@sym and category=@cat and lang=@lang) " +
											"update L10nCALLEDOR set displayname=@displayname where symbolic=@sym and category=@cat and lang=@lang " + 
											"else " + 
											"insert into L10nCALLEDOR (category, idmap, symbolic, displayname, lang) " + 
											"values (@cat, @idmap, @sym, @displayname, @lang)", conn);
			cmd.Parameters.Add(new SqlParameter("@cat", SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@idmap", SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@lang", SqlDbType.VarChar));
			cmd.Parameters.Add(new SqlParameter("@displayname", SqlDbType.NVarChar));
			cmd.Parameters.Add(new SqlParameter("@sym", SqlDbType.VarChar));
			
			// Category is set once for the updater's lifetime; the other parameters are filled per
			// string item.
			cmd.Parameters["@cat"].Value = category;

			return cmd;
		}

		public void OnStringItemFound(string idName, string lang, string displayName)
		{
			try
			{
				// An id that is absent from the map gets a NULL idmap, which only matters when the
				// row is inserted.
				if(m_idMap.ContainsKey(idName))
				{
					m_cmd.Parameters["@idmap"].Value = m_idMap[idName];
				}
				else
				{
					m_cmd.Parameters["@idmap"].Value = DBNull.Value;
				}
				m_cmd.Parameters["@sym"].Value = idName;
				m_cmd.Parameters["@lang"].Value = lang;
				m_cmd.Parameters["@displayname"].Value = displayName;
				m_cmd.ExecuteNonQuery();
			}
			catch(Exception e)
			{
				// Wraps the failure with the item's values and rethrows, which ends the walk of
				// the current table.
				throw new Exception(string.Format("Unable to update L10n string table: id:{0}, lang:{1}, displayname:{2}", idName, lang, displayName), e);
			}
		}
		public void Dispose()
		{
			m_cmd.Dispose();
		}

		private readonly Dictionary<string, int> m_idMap;
		private readonly SqlCommand m_cmd;
	}

	/// <summary>
	/// Maps each MapItem's Name to its integer ID for one named IDMappingTable under Category
	/// SLF_PRODUCT_TVCS.
	/// </summary>
	class IdMapping: Dictionary<string, int>
	{
		public IdMapping(string tableName, XPathDocument xIdMap)
		{
			if(tableName == null || xIdMap == null)
			{
				throw new ArgumentNullException();
			}

			string xpath = string.Format("//Category[@Type='SLF_PRODUCT_TVCS']/IDMappingTable[@Name='{0}']/MapItem", tableName);
			XPathNodeIterator iter = xIdMap.CreateNavigator().Select(xpath);
			if(iter == null)
			{
				return;
			}
			
			while(iter.MoveNext())
			{
				string symbolicName = iter.Current.GetAttribute("Name", "");
				int idmap = int.Parse(iter.Current.GetAttribute("ID", ""));
				
				// The first entry wins: MapItems named "A" with IDs 3 and then 5 give A = 3. A
				// missing ID attribute makes int.Parse throw.
				if(!this.ContainsKey(symbolicName))
				{
					this.Add(symbolicName, idmap);
				}
			}
		}
	}
	/// <summary>
	/// event to handle string item in string table
	/// </summary>
	delegate void StringItemHandler(string idName, string lang, string displayName);

	/// <summary>
	/// a class that walk thtough a string table and raise event for each string item found.
	/// </summary>
	class StringTableWalker
	{
		public event StringItemHandler OnStringItemFound;	
		/// <summary>
		/// Only stores its inputs; the search runs in Go.
		/// </summary>
		public StringTableWalker(string tableName, XPathDocument xStrTbl)
		{
			if(tableName == null || xStrTbl == null)
			{
				throw new ArgumentNullException();
			}
			m_tableName = tableName;
			m_xStrTbl = xStrTbl;
		}

		public void Go()
		{
			string xpath = string.Format("//Category[@Type='SLF_PRODUCT_TVCS']/StringTable[@Name='{0}']", m_tableName);
			XPathNodeIterator iter = m_xStrTbl.CreateNavigator().Select(xpath);
			if(iter == null)
			{
				return;
			}
			
			while (iter.MoveNext())
			{
				// Find <Language Type="xxx"> contains the term
				XPathNavigator langNav = iter.Current.SelectSingleNode("../..");
				if(langNav.LocalName.Equals("Language"))
				{
					string lang = langNav.GetAttribute("Type", "");
					// Only direct String children are read; missing ID or DisplayName attributes
					// arrive as empty strings.
					XPathNodeIterator stringIter = iter.Current.SelectChildren("String", "");
					if(stringIter == null)
					{
						continue;
					}
					
					while(stringIter.MoveNext())
					{
						string idName = stringIter.Current.GetAttribute("ID", "");
						string displayName = stringIter.Current.GetAttribute("DisplayName", "");

						raiseStringItemFoundEvent(idName, lang, displayName);
					}
				}
			}		
		}
		private void raiseStringItemFoundEvent(string idName, string lang, string displayName)
		{
			// With no subscriber, found items are silently dropped.
			if(OnStringItemFound != null)
			{
				OnStringItemFound(idName, lang, displayName);
			}
		}

		private string m_tableName;
		private XPathDocument m_xStrTbl;
	}

}
