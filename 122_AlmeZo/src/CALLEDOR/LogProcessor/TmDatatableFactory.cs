/*
 * Caches one empty DataTable per bulk-insert destination named in an XML configuration file. The
 * constructor collects the destination attribute of every BulkInsert and BulkInsertWithCondition
 * element. For each new destination it runs a select top 0 query, which fills the table's columns
 * and schema details. GetDataTable hands out clones of these templates, so every batch starts from
 * an empty table with the current schema.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using AlmeZo.CALLEDOR.Utilities.DB;


namespace AlmeZo.CALLEDOR.LogProcessor
{
    public class DataTableMap : Dictionary<string, DataTable>
    {}

    public class DataTableCollection : System.Collections.ObjectModel.Collection<DataTable>
    {}

    /// <summary>
    /// data table factory. helps to generate datatable by name on the fly,
    /// therefore, the schema will reflect the newest schema.
    /// </summary>
    public class TmDataTableFactory : IDataTableFactory
    {
        /// <summary>
        /// the SQL statement to pre-create a data table.
        /// </summary>
        private const string SELECT_TOP_0_FROM_TABLE = "select top 0 * from {0}";
        private IConnectionPool m_connPool;

        /// <summary>
        /// accessbility for DataTableF
        /// </summary>
        public DataTableMap DataTableCollection
        {
            get { return m_DataTableCollection; }
        }
        
        private readonly DataTableMap m_DataTableCollection = new DataTableMap();

        public TmDataTableFactory( string filename, IConnectionPool connPool )
        {
            this.m_connPool = connPool;

            XmlDocument doc = new XmlDocument();
            // With no resolver, external entities and DTDs referenced by the file are not fetched
            // while it loads.
            doc.XmlResolver = null;

            doc.Load( filename );
            getDataTablesFromXml( doc, "//BulkInsert" );
            getDataTablesFromXml( doc, "//BulkInsertWithCondition" );
        }


        private void getDataTablesFromXml( XmlDocument doc, string tagName )
        {
            XmlNodeList bulkInserts = doc.SelectNodes( tagName );
            foreach( XmlNode node in bulkInserts )
            {
                // A node without a destination attribute fails here, outside the try, so the error
                // reaches the constructor's caller without the schema message.
                string destination = node.Attributes["destination"].Value;
                
                try
                {
                    using (IAutoConn conn = m_connPool.GetConnection())
                    {
                        // A destination listed several times is loaded once; a connection is still
                        // taken from the pool for each node.
                        if (!this.m_DataTableCollection.ContainsKey(destination))
                        {
                            this.m_DataTableCollection.Add(destination, getDataTableFromDB(destination, conn.SqlConn));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Wraps the failure with the destination name; one bad table makes the whole
                    // factory fail to construct.
                    throw new Exception("Unable to load table schema: " + destination, ex);
                }
            }
        }

        /// <summary>
        /// get a new data table by tablename
        /// </summary>
        /// <param name="tablename"></param>
        /// <returns></returns>
        public DataTable GetDataTable( string tablename )
        {
            DataTable table = null;
            if (this.m_DataTableCollection.TryGetValue(tablename, out table) == false)
            {
                throw new ArgumentException( "Invalid Table ID" );
            }
            // Clone copies the columns and constraints without rows, so each caller gets its own
            // table and the cached template stays empty.
            return table.Clone();
        }

        // pre-create a template datatable, for import batch messages.
        private DataTable getDataTableFromDB( string tablename, SqlConnection conn )
        {
            String sql = String.Format(SELECT_TOP_0_FROM_TABLE, quoteTableName(tablename));
            DataTable dt = new DataTable( tablename );
            SqlDataAdapter adapter = new SqlDataAdapter( new SqlCommand( sql, conn ) );
            // Fill creates the columns from the empty result. FillSchema then adds key, MaxLength
            // and AllowDBNull information, which the field commands read when they truncate
            // strings and check required columns.
            adapter.Fill( dt );
            adapter.FillSchema( dt, SchemaType.Mapped );
            return dt;
        }

        // quote each part of a (schema-qualified) table name as an identifier.
        private static string quoteTableName( string tablename )
        {
            // Example: "dbo.[tb_Log]" splits into "dbo" and "[tb_Log]", loses its existing
            // brackets, and is quoted back as "[dbo].[tb_Log]". A dot inside brackets is still
            // treated as a separator.
            SqlCommandBuilder builder = new SqlCommandBuilder();
            string[] parts = tablename.Split( '.' );
            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i];
                if (part.Length >= 2 && part.StartsWith( "[" ) && part.EndsWith( "]" ))
                {
                    part = part.Substring( 1, part.Length - 2 );
                }
                parts[i] = builder.QuoteIdentifier( part );
            }
            return String.Join( ".", parts );
        }
    }
}
