/*
 * Abstract holder of one DataTable that subclasses fill and callers read through the settable
 * table property.
 */
using System.Data;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility
{
    public abstract class Table
    {
        private DataTable m_table;
        /// <summary>
        /// Model Datatable
        /// </summary>
        public DataTable table
        {
            set { m_table = value; }
            get { return m_table; }
        }
    }  
}
