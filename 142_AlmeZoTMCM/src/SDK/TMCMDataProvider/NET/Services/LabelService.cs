/*
 * Queries which endpoints or users carry an importance label for a given user. It validates the
 * inputs, calls a stored procedure, and turns each row into a LabelEntity holding its GUID and
 * resource type.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services
{
    public class LabelService
    {
        /// <summary>
        /// The numeric values also define the accepted range of the ResourceType argument: 0, 1 or
        /// 2.
        /// </summary>
        public enum enumResourceType
        {
            ALL = 0,
            EndpointResource = 1,
            UserResource = 2
        }
        private readonly ILog m_Log = LogManager.GetLogger(typeof(LabelService));    // DevSkim: ignore DS206072

        public LabelService()
        {

        }

        /// <summary>
        /// QueryListOfImportanceObject
        /// </summary>
        /// <param name="UserGUID"></param>
        /// <param name="ResourceType"></param>
        /// <returns></returns>
        public List<LabelEntity> GetListOfImportanceObject(string UserGUID, int ResourceType)
        {
            m_Log.DebugFormat("__{0}__: {1}: Enter Function.", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            if (String.IsNullOrEmpty(UserGUID))
            {
                throw new ArgumentException("Input parameters is not correct.", "UserGUID");
            }
            // Enum.IsDefined with the int value admits only 0, 1 and 2; a value such as 3 or -1 is
            // rejected before any database work.
            if (!Enum.IsDefined(typeof(enumResourceType), ResourceType))
            {
                throw new ArgumentException("Input parameters is not correct.", "ResourceType");
            }

            List<LabelEntity> lstLabelEntity = new List<LabelEntity>();
            // The using block disposes the connection even when the query throws.
            SqlConnection conn = new SqlConnection(ConnectionStringService.GetConnectionString());
            using (conn)
            {
                try
                {
                    using (DataTable dt = new DataTable())
                    {
                        using (SqlCommand cmd = new SqlCommand("sp_TMCMSDK_Inventory_QueryImportantLabelScope", conn))
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.Add("@userGUID", SqlDbType.Char).Value = UserGUID;
                            // Fits in TinyInt because validation limited it to 0 through 2.
                            cmd.Parameters.Add("@type", SqlDbType.TinyInt).Value = ResourceType;

                            // Opened explicitly, so Fill leaves it open until the using block
                            // disposes it.
                            conn.Open();

                            using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                            {
                                adapter.Fill(dt);
                            }                            
                        }

                        // No rows gives an empty list, not null; only a debug message marks the
                        // case.
                        if (dt == null || dt.Rows.Count == 0)
                        {
                            m_Log.DebugFormat("__{0}__: {1}: No Record.", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                        }
                        else if (dt != null && dt.Rows.Count >= 1)
                        {
                            LabelEntity labelEntity = null;
                            foreach (DataRow drow in dt.Rows)
                            {
                                labelEntity = new LabelEntity();
                                labelEntity.Guid = drow["GUID"].ToString();
                                // Convert.ToInt32 throws InvalidCastException for DBNull, which
                                // the SqlException handler below does not catch.
                                labelEntity.ResourceType = Convert.ToInt32(drow["ResourceType"]);
                                lstLabelEntity.Add(labelEntity);
                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // Only SqlException is logged here, at debug level, before being rethrown;
                    // other exceptions pass through unlogged.
                    m_Log.DebugFormat("__{0}__: {1}: Cannot query label details. {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                    throw;
                }
                m_Log.DebugFormat("__{0}__: {1}: Leave Function.", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                return lstLabelEntity;
            }
        }


    }
}
