/*
 * Prepares endpoint grouping data for the REST layer. GetMemberList asks Grouping for the
 * Endpoints members of UserInfo, removes the advanced-search members that LabelResource flags
 * true, and then sorts the rest. UserInfo must be set before GetMemberList, because it is passed
 * to both Grouping and LabelResource. The other helpers turn a JSON member array into a list, join
 * member IDs with commas, and fetch member details by IDs from the connection string named
 * "db_CMConnectionString", returning them sorted as JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using System.Web;
using AlmeZo.CALLEDOR.Utilities.Web;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Bussiness;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Services
{
    public class EndpointGroupingService
    {
        
        private readonly ILog m_Logger = LogManager.GetLogger(typeof(EndpointGroupingService));
        private CALLEDOR_MembershipUser m_UserInfo;
        public CALLEDOR_MembershipUser UserInfo
        {
            get { return m_UserInfo; }
            set { m_UserInfo = value; }
        }

        public GroupingResponse GetMemberList()
        {
            GroupingResponse result = new GroupingResponse();
            Grouping appGroupingService = new Grouping();
            


            result.Group = appGroupingService.GetMemberListByUser(GroupingCategory.Endpoints, m_UserInfo);
            
            // Only advanced-search IDs are sent to the check; tags and "Important" are never
            // looked up.
            List<string> memberIDList = result.Group.Where(member => member.Type == GroupingType.AdvSearch).Select(member => member.ID).ToList();


            //get filter with dynamic all criteria info
            LabelResource lbRes = new LabelResource(m_UserInfo);
            // The returned map goes from ID to flag. A member is removed only when its ID is a key
            // whose value is true; IDs missing from the map are kept.
            Dictionary<string, bool> advSearchFiltersWithDynamicCriteriaInfo = lbRes.CheckFilterNoneSourceTypeSettings(memberIDList);
            // This lazy query runs only when ToArray builds the debug message. It matches on ID
            // alone, not on Type.
            IEnumerable < string > needToRemoveMemberIDList = result.Group.Where(member => advSearchFiltersWithDynamicCriteriaInfo.ContainsKey(member.ID) && advSearchFiltersWithDynamicCriteriaInfo[member.ID]).Select(member => member.ID);
            m_Logger.DebugFormat("__{0}__: {1}: oNeedToRemoveMemberIDList={2}", GetType().Name, MethodInfo.GetCurrentMethod().Name, string.Join(",", needToRemoveMemberIDList.ToArray()));


            //get filter list with dynamic all criteria
            IEnumerable<GroupingMember> needToRemoveMemberEnumerable = result.Group.Where(member => advSearchFiltersWithDynamicCriteriaInfo.ContainsKey(member.ID) && advSearchFiltersWithDynamicCriteriaInfo[member.ID]);
            // The removal set is built into a HashSet before RemoveAll, so it is fixed before the
            // list starts to change, and each Contains check is a hash lookup.
            HashSet<GroupingMember> needToRemoveItemList = new HashSet<GroupingMember>(needToRemoveMemberEnumerable.ToList());


            //remove filter with dynamic all criteria from inventory view grouping
            result.Group.RemoveAll((GroupingMember m) => needToRemoveItemList.Contains(m));

            // Sorting happens after removal, and in place, so the response holds only the members
            // that remain, in sorted order.
            appGroupingService.ExecuteSorting(result.Group);

            return result;
        }



        /// <summary>
        /// Expects a JSON array of GroupingMember objects, which Json.NET maps by property name.
        /// </summary>
        public List<GroupingMember> DeserializeToMemebrList(string members)
        {
            List<GroupingMember> memberList = JsonConvert.DeserializeObject<List<GroupingMember>>(members);

            return memberList;
        }



        /// <summary>
        /// Joins IDs in list order, for example IDs "a" and "b" give "a,b". An empty list gives an
        /// empty string, and a null ID becomes an empty item between commas.
        /// </summary>
        public string GetMemebrIDs(List<GroupingMember> memberList)
        {
            IEnumerable<string> memberIDs = memberList.Select(m => m.ID);
            string result = string.Join(",", memberIDs.ToArray());

            m_Logger.DebugFormat("__{0}__: {1}: result={2}", GetType().Name, MethodInfo.GetCurrentMethod().Name, result);

            return result;
        }




        /// <summary>
        /// Members are sorted in place before they are serialized, so the JSON array holds them in
        /// ExecuteSorting order.
        /// </summary>
        public string GetGroupingMemberInfos(string memberIDs)
        {
            Grouping appGroupingService = new Grouping();
            WebConnectionStrings dbConnectionString = new WebConnectionStrings("db_CMConnectionString");
           
            List<GroupingMember> result = appGroupingService.GetGroupingMemberInfos(memberIDs, dbConnectionString.GetConnectionString());
            appGroupingService.ExecuteSorting(result);
            string resultToJson = JsonConvert.SerializeObject(result);

            m_Logger.DebugFormat("__{0}__: {1}: result={2}", GetType().Name, MethodInfo.GetCurrentMethod().Name, resultToJson);
            return resultToJson;
        }
    }
}
