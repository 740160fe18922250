/*
 * Reads endpoint data for a user from the database. The constructor picks up the signed-in user
 * stored in the ASP.NET session, and both methods use that user unless the caller passes one
 * explicitly. GetEndpointsByGuid lists child endpoint GUIDs under a parent through a library
 * Endpoint object. GetEndpointInfoByGuidList sends a GUID list as XML to a stored procedure and
 * maps the rows to EndpointInfo objects. Both log any exception at error level and rethrow it
 * unchanged.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Web;
using System.Xml;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Bussiness;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services
{
    public class EndpointService
    {
        /// <summary>
        /// Session key under which the current user object is stored.
        /// </summary>
        private const String USER = "TMCMRestfulServiceUser";
        private TMCM.SDK.TMCMDataProvider.NET.Shared.TMCM_UserInfo m_User;
        private readonly ILog m_Logger = LogManager.GetLogger(typeof(EndpointService));   // DevSkim: ignore DS206072

        public EndpointService()
        {
            // Outside a web request, or without session state, User stays null and callers must
            // pass a user to each method.
            if (HttpContext.Current != null && HttpContext.Current.Session != null)
                if (HttpContext.Current.Session[USER] != null)
                    this.User = (TMCM.SDK.TMCMDataProvider.NET.Shared.TMCM_UserInfo)HttpContext.Current.Session[USER];
        }
        private Shared.TMCM_UserInfo User { get { return this.m_User; } set { this.m_User = value; } }

        /// <summary>
        /// Get endpoints by parentGuid.
        /// </summary>
        /// <param name="parentGuid">The guid of parent node.</param>
        /// <param name="user">(Optional) The RESTful api current login user info.</param>
        /// <returns></returns>
        public List<EndpointEntity> GetEndpointsByGuid(string parentGuid, TMCM_UserInfo user = null)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            List<EndpointEntity> endpointList = new List<EndpointEntity>();
            // Created before the try, so a failure while constructing it is not logged by the
            // catch below.
            AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness.Endpoint endpoint = new AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness.Endpoint(ConnectionStringService.GetConnectionString());
            try
            {
                List<AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Shared.EndpointEntity> endpointsFromDB = new List<AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Shared.EndpointEntity>();
                // An explicit user takes precedence over the session user; with neither,
                // ArgumentNullException is thrown, then logged and rethrown by the catch.
                if (user != null)
                {
                    endpointsFromDB = endpoint.GetEndpointsByGuid(user.userGuid, parentGuid);
                }
                else if (User != null)
                {
                    endpointsFromDB = endpoint.GetEndpointsByGuid(User.userGuid, parentGuid);
                }
                else
                {
                    throw new ArgumentNullException("TMCM_UserInfo user", "The parameter is null, which was not supplied");
                }

                // Only the Guid is copied from each database entity into this SDK's own
                // EndpointEntity type; an empty database result gives an empty list.
                foreach (AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Shared.EndpointEntity endpointSchema in endpointsFromDB)
                {
                    endpointList.Add(new EndpointEntity()
                    {
                        Guid = endpointSchema.Guid
                    });
                }
            }
            catch (Exception ex)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: SQL Exception={2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                throw;
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return endpointList;
        }
        /// <summary>
        /// Get endpoints info by guidList.
        /// </summary>
        /// <param name="GuidList">The guid list of endpoint.</param>
        /// <param name="iProductType">The product type.</param>
        /// <param name="iProductPluginID">The product plug-in ID.</param>
        /// <param name="user">(Optional) The RESTful api current login user info.</param>
        /// <returns></returns>
        public List<EndpointInfo> GetEndpointInfoByGuidList(List<EndpointEntity> GuidList, int iProductType, int iProductPluginID, TMCM_UserInfo user = null)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            List<EndpointInfo> endpointList = new List<EndpointInfo>();

            try
            {
                // The GUID list is wrapped in ClientList and serialized with
                // DataContractSerializer, producing the XML passed as the @GuidList parameter.
                AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared.ClientList guidList = new TMCM.SDK.TMCMDataProvider.NET.Shared.ClientList();
                System.Runtime.Serialization.DataContractSerializer serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared.ClientList));
                guidList.Clients = GuidList;
                string xmlGuidList = string.Empty;
                using (StringWriter textWriter = new StringWriter())
                {
                    using (XmlWriter xmlWriter = new XmlTextWriter(textWriter))
                    {
                        serializer.WriteObject(xmlWriter, guidList);
                        // The XML text is taken from the StringWriter's underlying buffer.
                        xmlGuidList = textWriter.GetStringBuilder().ToString();
                    }
                }

                using (AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Data.DatabaseUtility dbMgr = new AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Data.DatabaseUtility(ConnectionStringService.GetConnectionString()))
                {
                    using (DataTable dt = new DataTable())
                    {
                        using (SqlConnection sqlConnection = new SqlConnection(ConnectionStringService.GetConnectionString()))
                        {
                            using (SqlCommand command = new SqlCommand("dbo.sp_TMCMSDK_QueryEndpointInfoByGuidList", sqlConnection))
                            {
                                // Timeout in seconds; a procedure that runs longer ends in a
                                // SqlException, which is logged and rethrown.
                                command.CommandTimeout = 30;
                                command.CommandType = CommandType.StoredProcedure;
                                // char(36) holds a GUID in its hyphenated string form. An explicit
                                // user wins over the session user; with neither, reading
                                // User.userGuid throws NullReferenceException, which is logged and
                                // rethrown.
                                command.Parameters.Add("@UserGuid", SqlDbType.Char, 36).Value = user == null ? User.userGuid : user.userGuid;
                                command.Parameters.Add("@ProductID", SqlDbType.Int).Value = iProductType;
                                command.Parameters.Add("@PluginID", SqlDbType.Int).Value = iProductPluginID;
                                command.Parameters.Add("@GuidList", SqlDbType.Xml).Value = xmlGuidList;

                                using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                                {
                                    // Fill opens the closed connection itself and closes it again
                                    // after reading.
                                    adapter.Fill(dt);
                                }
                                // dbMgr is used here only to turn the filled table into
                                // EndpointInfo objects.
                                endpointList = dbMgr.ConvertToList<TMCM.SDK.TMCMDataProvider.NET.Shared.EndpointInfo>(dt);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: SQL Exception={2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                throw;
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return endpointList;
        }
    }
}
