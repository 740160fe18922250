/*
 * Builds and orders the grouping members a user can choose from. GetMemberListByUser asks the
 * inventory database for the usable tags and then the usable advanced searches of one category,
 * and keeps only rows with a non-empty NAME. It then appends a fixed "Important" member, whose
 * display name comes from a string-table XML file found under the configured install path
 * (GetL10NString, then GetInstallPath). The list is returned unsorted; callers run ExecuteSorting
 * on it. GetGroupingMemberInfos opens a grouping database connection for one lookup by member IDs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using Newtonsoft.Json.Linq;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Data;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Bussiness
{

    public class Grouping
    {

        private readonly ILog m_Logger = LogManager.GetLogger(typeof(Grouping));

        //wording from stringtable
        private readonly string m_StringTableFile = @"WebUI\WebApp\App_Data\StringTable.xml";

        /// <summary>
        /// Sorts the list in place, so callers see the new order in the list they passed in; a null
        /// list is ignored. List.Sort is not stable, so members that compare equal may swap places.
        /// </summary>
        public void ExecuteSorting(List<GroupingMember> groupingMemberList)
        {
            if (groupingMemberList != null)
            {
                groupingMemberList.Sort((GroupingMember x, GroupingMember y) =>
                {
                    // Null display names sort before every non-null name, and two nulls compare
                    // equal without looking at Type. For example, a null name and "Alpha" give -1,
                    // so the null entry comes first.
                    if (x.DisplayName == null)
                    {
                        m_Logger.DebugFormat("__{0}__: {1}: {2}'s Display Name is NULL", GetType().Name, MethodInfo.GetCurrentMethod().Name, x.ID);
                        return y.DisplayName == null ? 0 : -1;
                    }
                    else if (y.DisplayName == null)
                    {
                        m_Logger.DebugFormat("__{0}__: {1}: {2}'s Display Name is NULL", GetType().Name, MethodInfo.GetCurrentMethod().Name, y.ID);
                        return 1;
                    }
                    else if (x.DisplayName.CompareTo(y.DisplayName) == 0)
                    {
                        // Equal names fall back to Type's CompareTo, so a tag and an advanced
                        // search with the same name still get a fixed order.
                        return x.Type.CompareTo(y.Type);
                    }
                    // String.CompareTo uses the current culture, so the order of names can differ
                    // from ordinal order and between cultures.
                    return x.DisplayName.CompareTo(y.DisplayName);
                });
                // The Select is lazy and only runs when ToArray builds the debug message.
                IEnumerable<string> memberIDList = groupingMemberList.Select(member => member.ID);
                m_Logger.DebugFormat("__{0}__: {1}: After it was sorted, oMemberIDList={2}", GetType().Name, MethodInfo.GetCurrentMethod().Name, string.Join(",", memberIDList.ToArray()));

            }
        }



        /// <summary>
        /// The result is built in a fixed order: tags first, then advanced searches, then one
        /// "Important" entry. It is not sorted here. A new InventoryDatabaseUtility is created for
        /// each call from the given user.
        /// </summary>
        public List<GroupingMember> GetMemberListByUser(GroupingCategory category, CALLEDOR_MembershipUser userInfo)
        {
            List<GroupingMember> result = new List<GroupingMember>();
            InventoryDatabaseUtility inventoryDBUtilities = new InventoryDatabaseUtility(userInfo);

            JObject usableTags = inventoryDBUtilities.QueryUsableTagByUser(category.ToString());
            // The query result is expected to hold an array under the category's own name. OfType
            // keeps only the JSON object elements of that array.
            IEnumerable<JObject> usableTagList = usableTags[category.ToString()].OfType<JObject>();
            foreach (JObject row in usableTagList)
            {
                // Rows with a null or empty NAME are skipped. GUID is read without a check, so a
                // member's ID can be null.
                if (!string.IsNullOrEmpty((string)row["NAME"]))
                {
                    result.Add(new GroupingMember
                    {
                        ID = (string)row["GUID"],
                        DisplayName = (string)row["NAME"],
                        Type = GroupingType.Tag,
                    });
                }
            }
            // Only tags are in the list at this point, but the Type filter keeps this log line
            // correct if the order of steps changes.
            IEnumerable<string> tagIDList = result.Where(member => member.Type == GroupingType.Tag).Select(member => member.ID);
            m_Logger.DebugFormat("__{0}__: {1}: QueryUsableTagByUser, oMemberIDList={2}", GetType().Name, MethodInfo.GetCurrentMethod().Name, string.Join(",", tagIDList.ToArray()));



            JObject advSearch = inventoryDBUtilities.QueryUsableAdvSearchByUser(category.ToString());
            IEnumerable<JObject> advSearchList = advSearch[category.ToString()].OfType<JObject>();
            foreach (JObject row in advSearchList)
            {
                if (!string.IsNullOrEmpty((string)row["NAME"]))
                {
                    result.Add(new GroupingMember
                    {
                        ID = (string)row["GUID"],
                        DisplayName = (string)row["NAME"],
                        Type = GroupingType.AdvSearch,
                    });
                }
            }
            // The list now also holds tags, so the filter on AdvSearch keeps this log line to the
            // search IDs only.
            IEnumerable<string> advSearchIDList = result.Where(member => member.Type == GroupingType.AdvSearch).Select(member => member.ID);
            m_Logger.DebugFormat("__{0}__: {1}: QueryUsableAdvSearchByUser, oMemberIDList={2}", GetType().Name, MethodInfo.GetCurrentMethod().Name, string.Join(",", advSearchIDList.ToArray()));


            // The "Important" entry is added no matter what the two queries returned. A failure
            // while reading the string table ends the whole call with that exception.
            string displayName = GetL10NString("ID_COMMON_UIString_Important", "SLF_PRODUCT_TVCS", "COMMON_UIString");
            result.Add(new GroupingMember
            {
                ID = "Important",
                DisplayName = displayName,
                Type = GroupingType.Important,
            });

            return result;
        }

        /// <summary>
        /// A new database utility is opened for each call and disposed by the using block before
        /// the list is returned. memberIDs is passed on unchanged; the service builds it as a
        /// comma-joined string.
        /// </summary>
        public List<GroupingMember> GetGroupingMemberInfos(string memberIDs, string dbConnectionString)
        {
            List<GroupingMember> groupingMemberInfoList = new List<GroupingMember>();

            using (GroupingDatabaseUtility groupingDatabaseUtility = new GroupingDatabaseUtility(dbConnectionString))
            {
                groupingMemberInfoList = groupingDatabaseUtility.GetGroupingMemberInfos(memberIDs);
            }

            return groupingMemberInfoList;
        }




        /// <summary>
        /// Reads the install path from the system configuration entry each time it is called.
        /// Nothing is cached.
        /// </summary>
        private string GetInstallPath()
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodInfo.GetCurrentMethod().Name);
            string installPath = string.Empty;

            SystemConfigurationXmlWrapper systemConfiguration = new SystemConfigurationXmlWrapper(true);
            installPath = systemConfiguration.GetValueByParameterName("m_strTMS_InstallPath");

            m_Logger.DebugFormat("__{0}__: {1}: installPath = {2}", GetType().Name, MethodInfo.GetCurrentMethod().Name, installPath);

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodInfo.GetCurrentMethod().Name);
            return installPath;
        }





        /// <summary>
        /// Looks up one localized label in the string table. The file path is the install path
        /// joined with the relative m_StringTableFile, for example "C:\App" gives
        /// "C:\App\WebUI\WebApp\App_Data\StringTable.xml".
        /// </summary>
        private string GetL10NString(string id, string productName, string tableName)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function, id={2}, productName={3}, tableName={4}", GetType().Name, MethodInfo.GetCurrentMethod().Name, id, productName, tableName);
            // This starting value is replaced by the lookup's return value. If loading or the
            // lookup throws, the exception leaves the method instead of this value being returned.
            string result = id;

            string stringTableFilePath = Path.Combine(GetInstallPath(), m_StringTableFile);
            StringTableXmlWrapper stringTableHelper = new StringTableXmlWrapper(CALLEDOR_MembershipUser.CodePage);

            try
            {
                stringTableHelper.LoadFromFile(stringTableFilePath);
                result = stringTableHelper.GetDisplayNameByID(id, productName, tableName);
            }
            finally
            {
                // Resources are released even when loading or the lookup throws; the exception
                // still propagates afterwards.
                stringTableHelper.ClearResource();
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodInfo.GetCurrentMethod().Name);
            return result;
        }
    }
}
