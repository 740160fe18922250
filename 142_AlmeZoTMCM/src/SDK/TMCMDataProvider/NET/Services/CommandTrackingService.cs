/*
 * Reads and writes command tracking records. It converts between the SDK-side
 * CommandTrackingEntity and the utility-layer entity, then calls the utility CommandTracking data
 * class or a stored procedure, using the connection string from ConnectionStringService. Add and
 * Update clone the caller's entity into the instance property CommandTracking, convert it down
 * with one Transform overload and send it. They then convert the returned record back with the
 * other overload and hand out a fresh clone. The logged-on user is read from the web session at
 * construction and fills in a missing access user on add; if a user name is still blank during
 * down-conversion, the local system account, loaded once per instance, supplies it. Add and Update
 * log and rethrow failures, while the item update by receiver and the lookup by ID log them and
 * report false or null instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Xml;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using UtilityShared = AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness;
using log4net;
using System.Web;
using CALLEDOR_UserInfo = AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared.TMCM_UserInfo; // one user class under both names

namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services
{
    /// <summary>
    /// Provides a mechanism to query and update command tracking entities
    /// </summary>
    public class CommandTrackingService
    {
        #region Variable

        //Logger to log every action
        private readonly ILog m_Logger = log4net.LogManager.GetLogger(typeof(CommandTrackingService));

        //Store the command tracking entity
        private CommandTrackingEntity m_SDKCommandTracking = new CommandTrackingEntity();

        //Mark the old session name
        private const string USER = "CALLEDORRestfulServiceUser";

        //Store the user infomation
        private readonly CALLEDOR_UserInfo m_User;

        //Local system account
        private UtilityShared.LocalAccountEntity m_SystemAccount = null;

        #endregion

        #region Constructor
        /// <summary>
        /// Default constructor
        /// </summary>
        public CommandTrackingService()
        {
            // The session is only read while a web request is in progress; outside one, or when
            // nothing is stored under the USER key, m_User stays null and AddCommandTracking then
            // needs the caller to supply AccessUser.username.
            if (HttpContext.Current != null
                && HttpContext.Current.Session[USER] != null)
            {
                // The session object is cast directly, so it must be a TMCM_UserInfo (aliased here
                // as CALLEDOR_UserInfo); an object of any other type makes the constructor throw
                // InvalidCastException.
                m_User = (CALLEDOR_UserInfo)HttpContext.Current.Session[USER];
            }
        }
        #endregion

        #region Property

        /// <summary>
        /// Store the user information if user logon
        /// </summary>
        private CALLEDOR_UserInfo User
        {
            get { return m_User; }
        }

        /// <summary>
        /// Store the Local system account information
        /// </summary>
        private UtilityShared.LocalAccountEntity SystemAccount
        {
            get
            {
                // Lazy load: the first read queries the database through GetLocalSystemAccount and
                // caches the account for the life of this instance. If that query throws, the
                // field stays null, so the next read queries again.
                if (m_SystemAccount == null)
                {
                    m_SystemAccount = GetLocalSystemAccount();
                }
                return m_SystemAccount;
            }
            set { m_SystemAccount = value; }
        }

        /// <summary>
        /// Command tracking store in SDK layer
        /// </summary>
        private CommandTrackingEntity CommandTracking
        {
            get { return m_SDKCommandTracking; }
            set { m_SDKCommandTracking = value; }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Get system local account
        /// </summary>
        /// <returns>Local system account</returns>
        private UtilityShared.LocalAccountEntity GetLocalSystemAccount()
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);

            UtilityShared.LocalAccountEntity sysaccount = new UtilityShared.LocalAccountEntity();

            Account CALLEDORAccount = new Account(ConnectionStringService.GetConnectionString());
            try
            {
                // A failure is logged as an SQL exception and rethrown unchanged, so it surfaces
                // through the SystemAccount getter into the down-conversion that needed the
                // fallback user name.
                sysaccount = CALLEDORAccount.GetLocalSystemAccount();
            }
            catch (Exception e)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: SQL Exception={2}", GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, e.ToString());
                throw;
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);

            return sysaccount;
        }

        /// <summary>
        /// Transform Command entity from SDK layer to Utility layer
        /// </summary>
        /// <param name="sdkCommandTracking">Command tracking in SDK layer</param>
        /// <returns>Command tracking in Utility layer</returns>
        private UtilityShared.CommandTrackingEntity Transform(AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared.CommandTrackingEntity sdkCommandTracking)
        {
            // Down-conversion used before every write: it copies the ID, message ID and
            // parameters, chooses the access user name, and rebuilds each item, giving every item
            // the parent's MessageID.
            UtilityShared.CommandTrackingEntity calledorEntity = new UtilityShared.CommandTrackingEntity();
            calledorEntity.CommandTrackingID = sdkCommandTracking.CommandTrackingID;
            // A null or empty user name falls back to the local system account's UserName. Only
            // this branch reads SystemAccount, so the database lookup happens only when the name
            // is blank.
            if (!string.IsNullOrEmpty(sdkCommandTracking.AccessUser.username))
            {
                calledorEntity.UserAccessID = sdkCommandTracking.AccessUser.username;
            }
            else
            {
                calledorEntity.UserAccessID = this.SystemAccount.UserName;
            }
            calledorEntity.MessageID = sdkCommandTracking.MessageID;
            calledorEntity.Parameters = sdkCommandTracking.Parameters;
            foreach (AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared.CommandItemTrackingEntity item in sdkCommandTracking.Items)
            {
                // Status crosses by integer value, so both enums must keep matching numbers: an
                // SDK status numbered 2 becomes whichever utility status is numbered 2.
                // Enum.ToObject does not reject a number with no named member, so such a value
                // passes through unnamed.
                UtilityShared.CommandItemTrackingEntity cmditem = new UtilityShared.CommandItemTrackingEntity() 
                    { ItemID = item.ItemID
                    , ReceiverID = item.EntityID
                    , MessageID = sdkCommandTracking.MessageID
                    , Status = (UtilityShared.CommandItemTrackingStatus)Enum.ToObject(typeof(UtilityShared.CommandItemTrackingStatus), (int)item.Status)
                    , ErrorDescription = item.ErrorDescription
                };
                calledorEntity.Items.Add(cmditem);
            }

            return calledorEntity;
        }

        /// <summary>
        /// Transform Command entity from Utility layer to SDK layer
        /// </summary>
        /// <param name="calledorCommandTracking">Command tracking in Utility layer</param>
        /// <returns>Command tracking in SDK layer</returns>
        private CommandTrackingEntity Transform(UtilityShared.CommandTrackingEntity calledorCommandTracking)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);

            // Up-conversion applied to every record the data layer returns, so callers get the
            // stored values rather than their own input.
            CommandTrackingEntity sdkEntity = new CommandTrackingEntity();
            sdkEntity.CommandTrackingID = calledorCommandTracking.CommandTrackingID;
            //if there is a connect user, displays its account
            sdkEntity.AccessUser = CommandTracking.AccessUser;
            // The result takes the AccessUser held in CommandTracking, so user details other than
            // the name come from the entity last stored on this instance; only the user name is
            // replaced, with the stored UserAccessID.
            sdkEntity.AccessUser.username = calledorCommandTracking.UserAccessID;
            sdkEntity.MessageID = calledorCommandTracking.MessageID;
            sdkEntity.Parameters = calledorCommandTracking.Parameters;
            foreach (UtilityShared.CommandItemTrackingEntity item in calledorCommandTracking.Items)
            {
                // Item status is mapped back by integer value, mirroring the down-conversion; the
                // utility item's MessageID is not carried into the SDK item.
                AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared.CommandItemTrackingEntity sdkItem = new CommandItemTrackingEntity()
                {
                    ItemID = item.ItemID,
                    EntityID = item.ReceiverID,
                    Status = (CommandItemTrackingStatus)Enum.ToObject(typeof(CommandItemTrackingStatus), (int)item.Status),
                    ErrorDescription = item.ErrorDescription
                };
                sdkEntity.Items.Add(sdkItem);
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);

            return sdkEntity;
        }

        /// <summary>
        /// Get Command Tracking with command tracking ID
        /// </summary>
        /// <param name="id">Commadn Tracking ID</param>
        /// <returns>Command tracking</returns>
        private CommandTrackingEntity GetCommandTracking(string id)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);

            AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness.CommandTracking conn = new AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness.CommandTracking(ConnectionStringService.GetConnectionString());
            try
            {
                // The fetched record is converted up and kept in CommandTracking. The same object
                // is returned, not a clone, so a caller changing it also changes the instance's
                // state.
                CommandTracking = Transform(conn.GetCommandTrackingByCommandTrackingID(id));
            }
            catch (Exception e)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: SQL Exception={2}", GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, e.ToString());
                throw;
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);

            return CommandTracking;

        }

        #endregion

        #region Public Members


        #region Command Tracking


        /// <summary>
        /// Adds a new command tracking record for certain command.
        /// </summary>
        /// <param name="commandTracking">CommandTrackingEntity object</param>
        /// <returns>CopmmandTrackingEntity object</returns>
        public CommandTrackingEntity AddCommandTracking(CommandTrackingEntity commandTracking)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);

            // Clone is used to work around the pass-by-value issue
            CommandTracking = commandTracking.CloneEntity();

            // The caller's entity was cloned above, so filling in AccessUser here never changes
            // the caller's object. A blank user name is replaced by the session user; with no
            // session user the call fails with ArgumentNullException before any database access.
            if (string.IsNullOrEmpty(CommandTracking.AccessUser.username))
            {
                if (User != null)
                {
                    CommandTracking.AccessUser = User;
                }
                else
                {
                    // Could not retrive account from session.
                    throw new ArgumentNullException("string commandTracking.AccessUser.username", "The parameter is null, which was not supplied");
                }
            }
           
            AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness.CommandTracking conn = new AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness.CommandTracking(ConnectionStringService.GetConnectionString());
            try
            {
                // Round trip: down-convert, create the record, then up-convert what the data layer
                // returned. The instance then holds the stored version, not the caller's input.
                CommandTracking = Transform(conn.CreateNewCommandTracking(Transform(CommandTracking)));
            }
            catch (Exception e)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: SQL Exception={2}", GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, e.ToString());
                throw;
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            // A clone is returned so the caller cannot alter the entity cached in CommandTracking.
            return CommandTracking.CloneEntity();
        }

        /// <summary>
        /// Updates command tracking record
        /// </summary>
        /// <param name="commandTracking">CommandTrackingEntity object</param>
        /// <returns>CopmmandTrackingEntity object</returns>
        public CommandTrackingEntity UpdateCommandTracking(CommandTrackingEntity commandTracking)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);

            //check command tracking id 
            if (string.IsNullOrEmpty(commandTracking.CommandTrackingID))
            {
                // Unlike add, update checks its input before cloning: the ID must be non-empty,
                // Items must be non-null and each item needs a non-empty ItemID. A rejected call
                // therefore leaves CommandTracking as it was and reaches no database.
                throw new ArgumentNullException("string commandTracking.CommandTrackingID", "The parameter is null or empty, which was not supplied");
            }
            //check command tracking item's input parameter
            if (commandTracking.Items == null)
            {
                throw new ArgumentNullException("List<CommandItemTrackingEntity> commandTracking.Items", "The parameter is null, which was not supplied");
            }
            foreach (CommandItemTrackingEntity item in commandTracking.Items)
            {
                if (string.IsNullOrEmpty(item.ItemID))
                {
                    throw new ArgumentNullException("string commandTracking.Items.ItemID", "The parameter is null or empty, which was not supplied");
                }
            }

            // Clone is used to work around the pass-by-value issue
            CommandTracking = commandTracking.CloneEntity();

            AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness.CommandTracking conn = new AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness.CommandTracking(ConnectionStringService.GetConnectionString());
            try
            {
                // Same round trip as add: down-convert, update, then up-convert the returned
                // record into CommandTracking.
                CommandTracking = Transform(conn.UpdateCommandTracking(Transform(CommandTracking)));
            }
            catch (Exception e)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: SQL Exception={2}", GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, e.ToString());
                throw;
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            return CommandTracking.CloneEntity();
        }

        #region "	new added -- Update Command Tracking by EntityID Issue 091214 "

        /// <summary> 
        /// Updates command item tracking record by receiver ID 
        /// </summary> 
        /// <param name="commandTrackingID">Command Tracking ID</param> 
        /// <param name="commandItemTracingEntityList">CommandItemTrackingEntity</param> 
        /// <returns></returns> 
        public bool UpdateCommendItemTrackingByEntityID(string commandTrackingID, List<CommandItemTrackingEntity> commandItemTracingEntityList)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            // Starts true and becomes false on any exception. Every failure in the block,
            // including the input checks and a null list, is caught and shows only through this
            // return value and the log.
            bool bret = true;
            try
            {
                string sXML = String.Empty;
                XmlDocument xmldoc = new XmlDocument();
                // All items go to the stored procedure in one call, as a CITS root holding one CIT
                // element per receiver, each with ReceiverID, Status and Description attributes.
                xmldoc.LoadXml("<CITS></CITS>");
                //check command tracking item's input parameter
                foreach (CommandItemTrackingEntity item in commandItemTracingEntityList)
                {
                    if (string.IsNullOrEmpty(item.EntityID))
                    {
                        throw new ArgumentNullException("string commandTracking.Items.ItemID", "The parameter is null or empty, which was not supplied");
                    }
                    // An element already built for this receiver is reused, so a duplicate
                    // EntityID updates it instead of adding another. For items A with status 1, B
                    // with 2, then A with 3, the batch holds B then A, with A at status 3, because
                    // the last values win and AppendChild moves an existing child to the end.
                    XmlNode node = xmldoc.SelectSingleNode(string.Format(@"//CITS/CIT[@ReceiverID='{0}']", item.EntityID));
                    if (node == null)
                    {
                        node = xmldoc.CreateNode(XmlNodeType.Element, "CIT", "");
                    }
                    if (node.Attributes["ReceiverID"] == null)
                    {
                        node.Attributes.SetNamedItem(xmldoc.CreateAttribute("ReceiverID"));
                    }
                    node.Attributes["ReceiverID"].Value = item.EntityID;

                    if (node.Attributes["Status"] == null)
                    {
                        node.Attributes.SetNamedItem(xmldoc.CreateAttribute("Status"));
                    }
                    // Status is written as its integer value, so a status numbered 3 becomes the
                    // text 3.
                    node.Attributes["Status"].Value = ((int)item.Status).ToString();

                    if (node.Attributes["Description"] == null)
                    {
                        node.Attributes.SetNamedItem(xmldoc.CreateAttribute("Description"));
                    }
                    node.Attributes["Description"].Value = item.ErrorDescription;

                    xmldoc.DocumentElement.AppendChild(node);
                }

                // With an empty list, the root element is still sent, with no children.
                sXML = xmldoc.OuterXml;

                using (SqlConnection sqlConnection = new SqlConnection(ConnectionStringService.GetConnectionString()))
                {
                    using (SqlCommand sqlCommand = new SqlCommand("dbo.sp_CommandTracking_UpdateCommandItemByReceiverID", sqlConnection))
                    {
                        sqlConnection.Open();
                        sqlCommand.CommandType = CommandType.StoredProcedure;
                        sqlCommand.CommandTimeout = 30;
                        // The ID goes as a fixed-length char parameter of 36 characters and the
                        // items as one XML parameter; the command times out after 30 seconds. This
                        // method writes straight to the database and never changes
                        // CommandTracking.
                        sqlCommand.Parameters.Add("@CTID", SqlDbType.Char, 36).Value = commandTrackingID;
                        sqlCommand.Parameters.Add("@CITListInXml", SqlDbType.Xml).Value = sXML;
                        sqlCommand.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: Exception={2}", GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.ToString());
                bret = false;
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            return bret;
        }

        /// <summary>
        /// Gets command tracking by command tracking ID
        /// </summary>
        /// <param name="commandTrackingID">Command Tracking ID</param>
        /// <returns>A CommandTrackingEntity object</returns>
        public CommandTrackingEntity GetCommandTrackingByCommandTrackingID(string commandTrackingID)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);

            CommandTrackingEntity ret = null;
            try
            {
                AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness.CommandTracking CommandTrackingAccess = new AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness.CommandTracking(ConnectionStringService.GetConnectionString());
                // Unlike the private GetCommandTracking, any failure here, whether from the
                // database or the conversion, is logged and turned into a null result instead of
                // being thrown.
                ret = Transform(CommandTrackingAccess.GetCommandTrackingByCommandTrackingID(commandTrackingID));

                if (ret != null)
                {
                    // The instance keeps its own clone, while ret itself goes back to the caller.
                    CommandTracking = ret.CloneEntity();
                }
                else
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: Fail to get command tracking object of command tracking ID '{2}'", GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, commandTrackingID);
                }

            }
            catch (Exception ex)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: Exception={2}", GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.ToString());
                ret = null;
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            return ret;
        }

        #endregion // Update command tracking by EntityID

        #endregion // Command Tracking


        #endregion // Public Members
    }
}
