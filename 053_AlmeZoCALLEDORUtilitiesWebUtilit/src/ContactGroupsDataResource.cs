/*
 * Serves the contact-groups web API: each public method takes a JSON string, calls
 * ContactGroupsDatabaseUtility, and returns a JSON string built from the DataModels types with
 * Newtonsoft.Json. Group ids reach callers without the GROUPMARK prefix and are stored with it, so
 * add, update and detail requests prepend it and the list strips it. Every response carries a
 * GeneralMeta. When the database call throws inside the try, the method logs the exception and
 * substitutes a meta for ContactGroupsGenericError.UnknownError. The constructor must run first,
 * because it creates the database helper and loads the system configuration that GetGroupList
 * reads.
 */
using log4net;
using System;
using System.Reflection;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIContactGroupsUtility.DataModels;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using Newtonsoft.Json;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIContactGroupsUtility
{
    /// <summary>
    /// Mainly used as Contact Groups API resource
    /// </summary>
    public class ContactGroupsDataResource
    {
        #region Private data
        private static readonly ILog m_log = LogManager.GetLogger(typeof(ContactGroupsDataResource));
        private ContactGroupsDatabaseUtility m_ContactGroupsDataDBUtil;
        /// <summary>
        /// Configuration parameter holding the ';'-separated ids of groups that may not be deleted;
        /// only GetGroupList reads it.
        /// </summary>
        private const string strDefaultGroupSystemConfigurationKey = "m_strContactGroups_DefaultGroups";

        /// <summary>
        /// Static, yet replaced by every constructor call, so all instances share the configuration
        /// loaded by the most recent one.
        /// </summary>
        private static SystemConfigurationXmlWrapper m_sysCfg = null;
        /// <summary>
        /// Prefix that marks a group id in storage. It is public and not readonly, so changing it
        /// changes how every method maps ids. Example: the API id "Sales" is stored as "(G)Sales".
        /// </summary>
        public static string GROUPMARK = "(G)";

        #endregion

        #region Public method

        /// <summary>
        /// Create contact group's service provider
        /// </summary>
        public ContactGroupsDataResource()
        {
            // Both helpers are created here. If m_ContactGroupsDataDBUtil were null, GetGroupList
            // would skip its work and return the blank starting response.
            m_ContactGroupsDataDBUtil = new ContactGroupsDatabaseUtility();
            m_sysCfg = new SystemConfigurationXmlWrapper(true);
        }

        /// <summary>
        /// Return all contact group function
        /// </summary>
        public string GetGroupList()
        {
            m_log.DebugFormat("__WebAPIContactGroupsDataProvider__: Enter {0} >>>", MethodBase.GetCurrentMethod().Name);

            // This starting value is returned only when the helper is null: a Meta with no fields
            // set and a null Data.
            ContactGroupsList ret = new ContactGroupsList();
            ret.Meta = new GeneralMeta();

            try
            {
                if (m_ContactGroupsDataDBUtil != null)
                {
                    // The helper's result replaces ret entirely, including its Meta, so the
                    // success code comes from the database layer.
                    ret = m_ContactGroupsDataDBUtil.ListContactGroups();

                    // RemoveEmptyEntries drops blanks, so "Sales;;Support;" yields ["Sales",
                    // "Support"].
                    string[] defaultGroupArray = m_sysCfg.GetValueByParameterName(strDefaultGroupSystemConfigurationKey).Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

                    // assign isDeletable
                    for (int i = 0; i < ret.Data.groups.Count; i++)
                    {
                        // Every occurrence of the mark is removed before comparing, so "(G)Sales"
                        // becomes "Sales" both in the response and in the match below.
                        ret.Data.groups[i].id = ret.Data.groups[i].id.Replace(GROUPMARK, "");

                        foreach (string item in defaultGroupArray)
                        {
                            // Equals is ordinal and case-sensitive, so "sales" in the
                            // configuration does not protect a group named "Sales".
                            if (item.Equals(ret.Data.groups[i].id))
                            {
                                // Default groups are flagged "0". Other groups keep whatever value
                                // the database helper set. The break stops the scan at the first
                                // match.
                                ret.Data.groups[i].isDeletable = "0";
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the list is replaced by an empty ListOfGroup whose groups is null, so
                // clients get a null list rather than partial results.
                ret.Data = new ListOfGroup();
                ret.Meta = ContactGroupsReturnCodeUtility.CreateMeta(ContactGroupsGenericError.UnknownError);
                m_log.DebugFormat("__WebAPIContactGroupsDataProvider__: Error = {0}", ex.ToString());
            }

            m_log.DebugFormat("__WebAPIContactGroupsDataProvider__: Leave {0} <<<", MethodBase.GetCurrentMethod().Name);

            return JsonConvert.SerializeObject(ret);
        }

        /// <summary>
        /// Delete contact group function
        /// </summary>
        public string DeleteGroup(string param)
        {
            m_log.DebugFormat("__WebAPIContactGroupsDataProvider__: Enter {0} >>>", MethodBase.GetCurrentMethod().Name);

            // The body is deserialized before the try, so malformed JSON throws to the caller
            // instead of producing an error meta.
            QueryGroupID respond = JsonConvert.DeserializeObject(param, typeof(QueryGroupID)) as QueryGroupID;
            ContactGroupsList ret = new ContactGroupsList();
            ret.Meta = new GeneralMeta();

            try
            {
                // The id goes to DeleteGroups as sent, with no GROUPMARK added. The helper's
                // result, meta included, becomes the response.
                ret = m_ContactGroupsDataDBUtil.DeleteGroups(respond.id);
            }
            catch (Exception ex)
            {
                // If DeleteGroups throws, ret is still the initial object, so Data stays null and
                // only the meta reports error code 2.
                ret.Meta = ContactGroupsReturnCodeUtility.CreateMeta(ContactGroupsGenericError.UnknownError);
                m_log.DebugFormat("__WebAPIContactGroupsDataProvider__: Error = {0}", ex.ToString());
            }

            m_log.DebugFormat("__WebAPIContactGroupsDataProvider__: Leave {0} <<<", MethodBase.GetCurrentMethod().Name);

            return JsonConvert.SerializeObject(ret);
        }

        /// <summary>
        /// Get Details function
        /// </summary>
        public string GetEditGroupDetail(string param)
        {
            m_log.DebugFormat("__WebAPIContactGroupsDataProvider__: Enter {0} >>>", MethodBase.GetCurrentMethod().Name);
            m_log.DebugFormat("__WebAPIContactGroupsDataProvider__: param: {0} >>>", param);
            QueryGroupID respond = JsonConvert.DeserializeObject(param, typeof(QueryGroupID)) as QueryGroupID;
            AddandEditRootObject ret = new AddandEditRootObject();
            ret.Meta = new GeneralMeta();
            try
            {
                // The lookup uses the stored form of the id, so "Sales" becomes "(G)Sales".
                ret = m_ContactGroupsDataDBUtil.GetGroupDetail(GROUPMARK+respond.id);
                // The returned id is overwritten with the caller's unprefixed one, so the response
                // matches what the client sent.
                ret.Data.id = respond.id;

                m_log.DebugFormat("__WebAPIContactGroupsDataProvider__: Enter {0} >>>", MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                // If GetGroupDetail returned but its Data was null, ret already holds that result
                // and only its meta is overwritten here.
                ret.Meta = ContactGroupsReturnCodeUtility.CreateMeta(ContactGroupsGenericError.UnknownError);
                m_log.DebugFormat("__WebAPIContactGroupsDataProvider__: Error = {0}", ex.ToString());
            }

            m_log.DebugFormat("__WebAPIContactGroupsDataProvider__: Leave {0} <<<", MethodBase.GetCurrentMethod().Name);

            return JsonConvert.SerializeObject(ret);
        }

        /// <summary>
        /// Add New Group Data function
        /// </summary>
        public string AddNewGroup(string param)
        {
            m_log.DebugFormat("__WebAPIContactGroupsDataProvider__: Enter {0} >>>", MethodBase.GetCurrentMethod().Name);
            m_log.DebugFormat("__WebAPIContactGroupsDataProvider__: param: {0} >>>", param);
            AddandEditResponse respond = new AddandEditResponse();
            respond.Meta = new GeneralMeta();

            // Only an exactly empty string is rejected here. The response then carries
            // IncorrectParameter (code 6) and no database call is made.
            if (string.Empty == param)
            {
                respond.Meta = ContactGroupsReturnCodeUtility.CreateMeta(ContactGroupsGenericError.IncorrectParameter);
                m_log.ErrorFormat("{0}: there is no [param] parameter, param=[{1}]", MethodBase.GetCurrentMethod().Name, param);
                return JsonConvert.SerializeObject(respond);
            }

            AddandEditParam ret = JsonConvert.DeserializeObject(param, typeof(AddandEditParam)) as AddandEditParam;

            try
            {
                // The storage prefix is added before saving, and the database helper's meta
                // becomes the whole response.
                ret.id = GROUPMARK+ret.id;
                respond.Meta = m_ContactGroupsDataDBUtil.AddNewGroup(ret);
            }
            catch (Exception ex)
            {
                respond.Meta = ContactGroupsReturnCodeUtility.CreateMeta(ContactGroupsGenericError.UnknownError);
                m_log.DebugFormat("__WebAPIContactGroupsDataProvider__: Error = {0}", ex.ToString());
            }

            m_log.DebugFormat("__WebAPIContactGroupsDataProvider__: Leave {0} <<<", MethodBase.GetCurrentMethod().Name);

            return JsonConvert.SerializeObject(respond);
        }

        /// <summary>
        /// Update Group Data function
        /// </summary>
        public string UpdateGroup(string param)
        {
            m_log.DebugFormat("__WebAPIContactGroupsDataProvider__: Enter {0} >>>", MethodBase.GetCurrentMethod().Name);
            m_log.DebugFormat("__WebAPIContactGroupsDataProvider__: param: {0} >>>", param);
            AddandEditResponse respond = new AddandEditResponse();
            respond.Meta = new GeneralMeta();

            // This uses the same empty-string check as AddNewGroup, with the same
            // IncorrectParameter response.
            if (string.Empty == param)
            {
                respond.Meta = ContactGroupsReturnCodeUtility.CreateMeta(ContactGroupsGenericError.IncorrectParameter);
                m_log.ErrorFormat("{0}: there is no [param] parameter, param=[{1}]", MethodBase.GetCurrentMethod().Name, param);
                return JsonConvert.SerializeObject(respond);
            }

            AddandEditParam ret = JsonConvert.DeserializeObject(param, typeof(AddandEditParam)) as AddandEditParam;

            try
            {
                // The prefixed id names which stored group is updated, so "Support" becomes
                // "(G)Support".
                ret.id = GROUPMARK+ret.id;
                respond.Meta = m_ContactGroupsDataDBUtil.UpdateGroupInfo(ret);
            }
            catch (Exception ex)
            {
                respond.Meta = ContactGroupsReturnCodeUtility.CreateMeta(ContactGroupsGenericError.UnknownError);
                m_log.DebugFormat("__WebAPIContactGroupsDataProvider__: Error = {0}", ex.ToString());
            }

            m_log.DebugFormat("__WebAPIContactGroupsDataProvider__: Leave {0} <<<", MethodBase.GetCurrentMethod().Name);

            return JsonConvert.SerializeObject(respond);
        }
        #endregion
    }
}
