/*
 * Copies the typed elements of one decoded Message into the matching columns of a DataRow. Callers
 * set ColumnKeyMap (element ID to column name), SkipKeys and Logger before calling FillIn. The map
 * lookup runs only when both the map and the skip list are set. Unmapped IDs are dropped, with a
 * warning unless they are in the skip list.
 */
using System.Collections.Generic;
using System.Data;
using AlmeZo.CALLEDOR.MCP;

namespace RegLogUtility
{
    class BlobParser
    {
        private Logger m_log;

        private Dictionary<int, string> m_dictMap;
        public Dictionary<int, string> ColumnKeyMap
        {
            set
            {
                this.m_dictMap = value;
            }
        }

        private List<int> m_SkipKeys;
        public List<int> SkipKeys
        {
            set
            {
                this.m_SkipKeys = value;
            }
        }

        public Logger Logger
        {
            set
            {
                this.m_log = value;
            }
        }

        /// <summary>
        /// Writes each element of msg, in order, to its mapped column of dr; iRowId appears only in
        /// the unknown-key warning. Array types and empty strings leave the column with whatever
        /// value it already held.
        /// </summary>
        public void FillIn(Message msg, int iRowId, ref DataRow dr)
        {
            string strColumnName = string.Empty;

            foreach (MsgElement elem in msg.Elements)
            {
                if (m_dictMap != null && m_SkipKeys != null)
                {
                    if (!m_dictMap.ContainsKey(elem.ID))
                    {
                        // Unmapped IDs on the skip list are passed over quietly; any other
                        // unmapped ID is logged and then passed over.
                        if (m_SkipKeys.IndexOf(elem.ID) != -1) 
                            continue;

                        m_log.WarnFormat(Logger.OutputType.ConsoleAndText, "\t[ROWID={0}]: An unknown key: {1}", iRowId, elem.ID);
                        continue;
                    }
                    strColumnName = m_dictMap[elem.ID];
                }

                switch (elem.DataType)
                {
                    // Array Of Int16
                    case DataType.DATATYPE_INT16_ARRAY:
                    case DataType.DATATYPE_UINT16_ARRAY:
                        // not supported yet
                        break;

                    case DataType.DATATYPE_STR_ANSI:
                    case DataType.DATATYPE_STR_UNICODE:
                        string strValue = elem.GetString();
                        if (strValue.Length <= 0) continue;
                        // Strings longer than the column's MaxLength are cut to fit: a 60-char
                        // value for a column with MaxLength 50 keeps its first 50 chars. A
                        // MaxLength of -1 (unlimited) skips the cut.
                        if (dr.Table.Columns[strColumnName].MaxLength > 0 && strValue.Length > dr.Table.Columns[strColumnName].MaxLength)
                        {
                            strValue = strValue.Remove(dr.Table.Columns[strColumnName].MaxLength);
                        }
                        dr[strColumnName] = strValue;
                        break;

                    case DataType.DATATYPE_INT16:
                        dr[strColumnName] = elem.GetInt16();
                        break;

                    case DataType.DATATYPE_UINT16:
                        dr[strColumnName] = elem.GetUint16();
                        break;

                    case DataType.DATATYPE_UINT32:
                        dr[strColumnName] = elem.GetUint32();
                        break;

                    // Any other element type is logged by name, and its column is left as it is.
                    default:
                        m_log.WarnFormat(Logger.OutputType.ConsoleAndText, "Unknown Dataype: {0}", elem.DataType.ToString());
                        break;
                }
            }
        }
    }
}
