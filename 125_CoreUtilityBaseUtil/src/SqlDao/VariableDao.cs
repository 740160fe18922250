using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Core.Common.CommonDefinition.Error;
using log4net;

namespace Core.Utility.BaseUtil.SqlDao
{
    /// <summary>
    /// SQL DAO for iES variable table.
    /// </summary>
    public class VariableDao : MSSqlDao
    {
        private readonly ILog m_log = Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");

        /* define SP */
        private const string SP_VARIABLE_GET_VARIABLE = @"OSCE_iES.sp_Variable_GetVariable";
        private const string SP_VARIABLE_SET_VALUE = @"OSCE_iES.sp_Variable_SetValue";

        /* define column name */
        private const string COL_KEY = @"Key";
        private const string COL_VALUE = @"Value";

        /// <summary>
        /// Get all (key-value) pairs in variable table.
        /// </summary>
        /// <param name="variable">Variable dict.</param>
        /// <returns>CMEF error code.</returns>
        public CMEFErrorCode GetAllVariable(out Dictionary<string, string> variable)
        {
            m_log.Debug(">>");

            // Keys are stored upper-cased, so lookups in this dictionary must use upper-case keys.
            variable = new Dictionary<string, string>();

            CMEFErrorCode _err;
            
            DataTable dt;
            // An empty key adds no @Key parameter, which is how all rows are requested.
            if (CMEFErrorResult.IsSucceed(_err = _GetAllVariable("", out dt)))
            {
                using (dt)
                {
                    m_log.Debug(String.Format(" [dt.Rows.Count]={0}", dt.Rows.Count));

                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            // Dictionary.Add throws on a duplicate, so two keys that differ only
                            // in case make the whole read fail.
                            ParseVariable(row, ref variable);
                        }
                    }
                    else
                    {
                        return CMEFErrorCode.Empty;
                    }
                }
            }
            // A failed query is not thrown here; the failing code is returned with an empty
            // dictionary.
            return _err;
        }

        /// <summary>
        /// Get value in variable table by key.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        /// <returns>CMEF error code.</returns>
        public CMEFErrorCode GetValueByKey(string key, out string value)
        {
            m_log.Debug(">>");

            // On failure or no rows the value stays an empty string, so check the returned code
            // rather than the value.
            value = "";

            CMEFErrorCode _err;

            DataTable dt;
            // A null or empty key sends no @Key, so all rows come back and the first one's value
            // is returned.
            if (CMEFErrorResult.IsSucceed(_err = _GetAllVariable(key, out dt)))
            {
                using (dt)
                {
                    m_log.Debug(String.Format(" [dt.Rows.Count]={0}", dt.Rows.Count));

                    if (dt.Rows.Count > 0)
                    {
                        // Only the first row is used; a DBNull value throws on this cast.
                        value = (string)dt.Rows[0][COL_VALUE];
                    }
                    else
                    {
                        return CMEFErrorCode.Empty;
                    }
                }
            }
            return _err;
        }

        /// <summary>
        /// Set variable (key-value) pair in variable table.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        /// <returns>CMEF error code.</returns>
        public CMEFErrorCode SetValueByKey(string key, string value)
        {
            m_log.Debug(String.Format(">> [key]={0}, [value]={1}", key, value));
            return _SetValueByKey(key, value);
        }

        /// <summary>
        /// Get all (key-value) pairs in variable table, or only the pair of the given key.
        /// </summary>
        /// <param name="key">Key; empty for all pairs.</param>
        /// <param name="dt">Queried result from database.</param>
        /// <returns>CMEF error code.</returns>
        private CMEFErrorCode _GetAllVariable(string key, out DataTable dt)
        {
            Queue paraQueue = new Queue();

            // The key is case-sensitive as passed here, unlike GetAllVariable, which upper-cases
            // the keys it returns.
            if (!String.IsNullOrEmpty(key))
            {
                paraQueue.Enqueue(new Object[] { "@Key", SqlDbType.NVarChar, key });
            }

            return ExecuteReader(SP_VARIABLE_GET_VARIABLE, true, paraQueue, out dt);
        }

        /// <summary>
        /// Set variable (key-value) pair in variable table.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="value">Corresponding value.</param>
        /// <returns>CMEF error code.</returns>
        private CMEFErrorCode _SetValueByKey(string key, string value)
        {
            Queue paraQueue = new Queue();

            // A null or empty key or value sends no parameter, so the stored procedure default
            // applies; an empty string cannot be stored explicitly.
            if (!String.IsNullOrEmpty(key))
            {
                paraQueue.Enqueue(new Object[] { "@Key", SqlDbType.NVarChar, key });
            }

            if (!String.IsNullOrEmpty(value))
            {
                paraQueue.Enqueue(new Object[] { "@Value", SqlDbType.NVarChar, value });
            }

            return ExecuteNonQuery(SP_VARIABLE_SET_VALUE, true, paraQueue);
        }

        /// <summary>
        /// Parse variable info from queried result.
        /// </summary>
        /// <param name="row">Single row from the data table queried from database.</param>
        /// <param name="variableDict">Variable dict.</param>
        private void ParseVariable(DataRow row, ref Dictionary<string, string> variableDict)
        {
            variableDict.Add(((string)row[COL_KEY]).ToUpper(), (string)row[COL_VALUE]);
        }
    }
}
