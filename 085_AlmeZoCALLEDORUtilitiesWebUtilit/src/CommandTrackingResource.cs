/*
 * Serves the command-tracking web API. Each public method takes a JSON filter string (or nothing),
 * validates and converts it, calls CommandTrackingDatabaseUtility or reads the XML mapping files,
 * and returns a JSON string. Each response carries a Meta block built by ReturnCodeUtility to
 * report the outcome. Validation and database failures are reported through Meta, with data left
 * null, instead of being thrown. The supported message list is built from IDMapping.xml and
 * StringTable.xml under the install path read from system configuration, and time filters are
 * turned into a start and end by GetTimeRange before any database call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Web.UI;
using System.Xml;
using System.Xml.XPath;

using log4net;

using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPICommandTrackingUtility.DataModels;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPICommandTrackingUtility
{
    /// <summary>
    /// Class for Web_API_CommandTracking
    /// </summary>
    public class CommandTrackingResource
    {
        #region Private variables
        private CALLEDOR_MembershipUser m_objUser;
        private readonly string m_strUserGuid;
        private readonly string m_strUserName;

        /// <summary>
        /// Created per resource; its constructor resolves the shared connection string on first
        /// use.
        /// </summary>
        private CommandTrackingDatabaseUtility m_CommandTrackingDBUtil;

        private readonly ILog m_log = LogManager.GetLogger(typeof(CommandTrackingResource));

        #endregion //Private Properites

        #region constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public CommandTrackingResource(CALLEDOR_MembershipUser objUser)
        {
            // objUser must be non-null, because its UserGuid and UserName are read immediately.
            this.m_objUser = objUser;
            this.m_strUserGuid = objUser.UserGuid;
            this.m_strUserName = objUser.UserName;

            m_CommandTrackingDBUtil = new CommandTrackingDatabaseUtility();
        }   
        #endregion //constructor

        /// <summary>
        /// Get Supported Message ID List
        /// </summary>
        /// <returns></returns>
        public string QuerySupportedMessageIDList()
        {
            m_log.DebugFormat("__WebAPICommandTrackingUtility__: >>>> Enter {0}.{1}"
                               , GetType().Name, MethodBase.GetCurrentMethod().Name);                                

            // Create the return data struction for Web APIs
            MessageIDListRoot root = new MessageIDListRoot();
            root.data = new MessageIDListData();
            
            // The install path is joined to the relative paths by plain concatenation, so the
            // configured value must end with a path separator for the file locations to be valid.
            string strInstallPath = this.GetInstallPath();
            string strIDMappingLocation = strInstallPath + "WebUI\\WebApp\\App_Data\\IDMapping.xml";
            string strStringTableLocation = strInstallPath + "WebUI\\WebApp\\App_Data\\StringTable.xml";


            // Lookup helpers that map the Name attribute read below to a numeric message ID and to
            // a localized display name; the string table is loaded with the membership code page.
            IDMappingWrapper idmappingResource = (IDMappingWrapper)XmlResourceManager.GetIDMappingResource(strIDMappingLocation);
            StringTableXmlWrapper stringTableResource = (StringTableXmlWrapper)XmlResourceManager.GetStringTableResource(strStringTableLocation, CALLEDOR_MembershipUser.CodePage);

            // Create a navigator to query with XPath.
            XPathDocument m_xpdXmlDocument = null;           
            // Keyed by display name, so the returned list is ordered by display name rather than
            // by ID. Two entries with the same display name make Add throw, and that exception is
            // not caught in this method.
            SortedDictionary<string, string> sortedCommands = new SortedDictionary<string, string>();
            try
            {
                // Only an XmlException from parsing is caught; it leaves the document null and
                // produces an XMLError response.
                m_xpdXmlDocument = new XPathDocument(strIDMappingLocation);
            }
            catch (System.Xml.XmlException ex)
            {
                m_xpdXmlDocument = null;

                m_log.ErrorFormat("__WebAPICommandTrackingUtility__[{0}]: exception_ [{1}]",
                                      MethodBase.GetCurrentMethod().Name, ex.ToString());
            }

            if (m_xpdXmlDocument != null)
            {

                // Selects the command-tracking mapping table inside the SLF_PRODUCT_TVCS category;
                // each child of that table describes one supported command.
                foreach (XPathNavigator nav in m_xpdXmlDocument.CreateNavigator().Select("//IDMapping//Category[@Type='SLF_PRODUCT_TVCS']//IDMappingTable[@Name='CommandTrackingEventID']"))
                {
                    foreach (XPathNavigator childNav in nav.SelectChildren(XPathNodeType.All)) // subchild
                    {
                        // GetAttribute returns an empty string for children without a Name
                        // attribute, including text and comment nodes, so those children are
                        // skipped.
                        string strName = childNav.GetAttribute("Name", "").ToString();
                        if (string.Empty != strName)
                        {
                            // The ID comes from IDMapping.xml and the display name from
                            // StringTable.xml, both looked up under the same category and table
                            // type.
                            int Message_ID = idmappingResource.GetIDbyNameFromIDMappingTable(strName, "SLF_PRODUCT_TVCS", "CommandID");
                            string strDisplayName = stringTableResource.GetDisplayNameByID(strName.ToString(), "SLF_PRODUCT_TVCS", "CommandID");                           
                            
                            m_log.DebugFormat("__WebAPICommandTrackingUtility__[{0}]: Command Types from IDMapping.xml and StringTable.xml [Name={1}] [ID={2}] [DisplayName={3}]"
                                , MethodBase.GetCurrentMethod().Name, strName, Message_ID, strDisplayName);

                            sortedCommands.Add(strDisplayName, Message_ID.ToString());
                        }
                    }
                }

                List<MessageInfo> messages = new List<MessageInfo>();
                // Enumerates in ascending key order, so the message list is sorted by display
                // name.
                foreach (var item in sortedCommands)
                {
                    MessageInfo info = new MessageInfo();
                    info.display_name = item.Key;
                    info.message_id = item.Value;
                    messages.Add(info);
                }
                // Format root
                root.data.messages = messages;
                // Success is reported even when no entries matched; the messages list is then
                // empty.
                root.Meta = ReturnCodeUtility.CreateMeta(CommandTrackingGenericError.Success);
            }
            else
            {                
                root.Meta = ReturnCodeUtility.CreateMeta(CommandTrackingGenericError.XMLError);              
                m_log.ErrorFormat("__WebAPICommandTrackingUtility__[{0}]: m_xpdXmlDocument is null"
                    , MethodBase.GetCurrentMethod().Name);
            }
            
            
            // Serialize the root object to pass as a string
            string strOutputFormat = Newtonsoft.Json.JsonConvert.SerializeObject(root);

            m_log.DebugFormat("__WebAPICommandTrackingUtility__: <<<< Leave {0}.{1}, Result = {2}"
                               , GetType().Name, MethodBase.GetCurrentMethod().Name, strOutputFormat);
            return strOutputFormat;
        }

        /// <summary>
        /// Query Summary Issued Command List
        /// </summary>
        /// <param name="strParam"></param>
        /// <returns>
        /// </returns>
        public string QueryIssuedCommandList(string strParam)
        {
            m_log.DebugFormat("__WebAPICommandTrackingUtility__: >>>> Enter {0}.{1}"
                               , GetType().Name, MethodBase.GetCurrentMethod().Name);

            // Create the return data struction for Web APIs
            IssuedCommandListRoot root = new IssuedCommandListRoot();
            
            // Deserialize the filter to the object
            SummaryCommandFilter filter = (SummaryCommandFilter)Newtonsoft.Json.JsonConvert.DeserializeObject(strParam, typeof(SummaryCommandFilter));

            string time_type = filter.time_type;
            string from_time = filter.from_time;
            string to_time = filter.to_time;
            int message_id = 0;

            string search_user = filter.search_user;

            int search_status = 0;

            // These defaults matter only if the parse block throws part-way, and the call then
            // ends with IncorrectParameter anyway.
            string order_direction = "DESC";
            int page_num = 0;
            int page_size = 0;

            // Prase time range
            DateTime timeStart = DateTime.Now;
            DateTime timeEnd = DateTime.Now;
            // The time range is checked first; a failure there skips all other parsing and returns
            // IncorrectParameter.
            if (GetTimeRange(time_type, from_time, to_time, ref timeStart, ref timeEnd))
            {
                // Convert format
                bool bParseParametersSeccess = false;
                try
                {
                    message_id = int.Parse(filter.message_id);

                    foreach (var item in filter.search_status)
                    {
                        m_log.DebugFormat("__WebAPICommandTrackingUtility__[{0}]: strStatus [{1}]"
                                        , MethodBase.GetCurrentMethod().Name, item.ToString());
                        // Status values are OR-combined as bit flags, so ["1","4"] gives 5. An
                        // empty list leaves 0 and fails the check below; a null list or a
                        // non-numeric entry throws and is caught.
                        search_status = search_status | int.Parse(item);
                    }
                    page_num = int.Parse(filter.page_num);
                    page_size = int.Parse(filter.page_size);

                    // The value "1" means ascending; "0", any other value and null all fall back
                    // to descending.
                    switch (filter.order_direction)
                    {
                        case "0":
                            order_direction = "DESC";
                            break;
                        case "1":
                            order_direction = "ASC";
                            break;
                        default:
                            order_direction = "DESC";
                            break;
                    }
                    
                    // Zero or negative statuses and page values are rejected here, which keeps the
                    // page arithmetic in QueryCommandTrackingTable from dividing by zero.
                    if (search_status > 0 && page_num > 0 && page_size > 0)
                    {
                        bParseParametersSeccess = true;                        
                    }                  
                }
                catch (Exception exc)
                {
                    // Parse errors are logged only at debug level; the IncorrectParameter branch
                    // below logs the raw request at error level.
                    m_log.DebugFormat("__WebAPICommandTrackingUtility__: {0} exception_ {1}"
                        , MethodBase.GetCurrentMethod().Name, exc.ToString());
                }                

                // Query command tracking
                if (bParseParametersSeccess)
                {
                    IssuedCommandListData data = new IssuedCommandListData();
                    // order_by is passed through unchanged, and its interpretation is left to the
                    // stored procedure; message_id and search_user likewise go through as parsed.
                    if (m_CommandTrackingDBUtil.QueryCommandTrackingTable(ref data, timeStart, timeEnd, message_id, search_user, search_status, filter.order_by, order_direction, page_num, page_size))
                    {
                        // Return data
                        root.data = new IssuedCommandListData();
                        root.data = data;
                        root.Meta = ReturnCodeUtility.CreateMeta(CommandTrackingGenericError.Success);
                    }
                    else// database error
                    {
                        // A false return covers both SQL errors and row-conversion errors inside
                        // the database utility.
                        root.Meta = ReturnCodeUtility.CreateMeta(CommandTrackingGenericError.DBError);
                        m_log.ErrorFormat("__WebAPICommandTrackingUtility__: {0} DBError", MethodBase.GetCurrentMethod().Name);
                    }
                }
                else// parameter error
                {
                    // Reached on any parse exception or on a status or page value that is not
                    // positive.
                    root.Meta = ReturnCodeUtility.CreateMeta(CommandTrackingGenericError.IncorrectParameter);
                    m_log.ErrorFormat("__WebAPICommandTrackingUtility__: {0} Incorrect parameter strParam=[{1}]", MethodBase.GetCurrentMethod().Name, strParam);
                }
            }
            else// time range error
            {
                root.Meta = ReturnCodeUtility.CreateMeta(CommandTrackingGenericError.IncorrectParameter);
                m_log.ErrorFormat("__WebAPICommandTrackingUtility__: {0} Incorrect datetime information strParam=[{1}]", MethodBase.GetCurrentMethod().Name, strParam);
            }
                        
            // Serialize the root object to pass as a string
            string strOutputFormat = Newtonsoft.Json.JsonConvert.SerializeObject(root);

            m_log.DebugFormat("__WebAPICommandTrackingUtility__: <<<< Leave {0}.{1}, Result = {2}"
                                , GetType().Name, MethodBase.GetCurrentMethod().Name, strOutputFormat);
            return strOutputFormat;
        }

        /// <summary>
        /// Query details for specific issued command
        /// </summary>
        /// <param name="strParam"></param>
        /// <returns>
        /// </returns>
        public string QueryCommandDetailInfo(string strParam)
        {
            m_log.DebugFormat("__WebAPICommandTrackingUtility__: >>>> Enter {0}.{1}"
                               , GetType().Name, MethodBase.GetCurrentMethod().Name);
            CommandDetailInfoListRoot root = new CommandDetailInfoListRoot();

            // Deserialize the filter to the object
            DetailCommandFilter filter = (DetailCommandFilter)Newtonsoft.Json.JsonConvert.DeserializeObject(strParam, typeof(DetailCommandFilter));
            string command_id = filter.command_id;
            int search_status = 0;
            bool bParseParametersSeccess = false;
            // Convert format                       
            try
            {
                foreach (var item in filter.search_status)
                {
                    m_log.DebugFormat("__WebAPICommandTrackingUtility__[{0}]: strStatus [{1}]"
                                        , MethodBase.GetCurrentMethod().Name, item.ToString());
                    // Same bit-flag combination as in QueryIssuedCommandList; an empty, null or
                    // non-numeric status list ends in IncorrectParameter.
                    search_status = search_status | int.Parse(item);
                }                
                
                if (search_status > 0)
                {
                    bParseParametersSeccess = true;
                }
            }
            catch (Exception exc)
            {
                m_log.ErrorFormat("__WebAPICommandTrackingUtility__: {0} exception_ {1}"
                    , MethodBase.GetCurrentMethod().Name, exc.ToString());
            }            

            if (bParseParametersSeccess)
            {
                CommandDetailInfoListData data = new CommandDetailInfoListData();
                // command_id is not validated here; a malformed or unknown ID simply yields empty
                // detail data from the database.
                if (m_CommandTrackingDBUtil.QueryCommandItemTrackingTable(ref data, command_id,search_status))
                {
                    // Return 
                    root.data = new CommandDetailInfoListData();
                    root.data = data;
                    root.Meta = ReturnCodeUtility.CreateMeta(CommandTrackingGenericError.Success);
                }
                else// database error
                {
                    root.Meta = ReturnCodeUtility.CreateMeta(CommandTrackingGenericError.DBError);
                    m_log.ErrorFormat("__WebAPICommandTrackingUtility__: {0} DBError", MethodBase.GetCurrentMethod().Name);
                }
            }
            else// parameter error
            {
                root.Meta = ReturnCodeUtility.CreateMeta(CommandTrackingGenericError.IncorrectParameter);
                m_log.ErrorFormat("__WebAPICommandTrackingUtility__: {0} Incorrect parameter strParam=[{1}]", MethodBase.GetCurrentMethod().Name, strParam);
            }

            // return result
            string strOutputFormat = Newtonsoft.Json.JsonConvert.SerializeObject(root);

            m_log.DebugFormat("__WebAPICommandTrackingUtility__: <<<< Leave {0}.{1}, Result = {2}"
                               , GetType().Name, MethodBase.GetCurrentMethod().Name, strOutputFormat);
            return strOutputFormat;
        }
        
        private string GetInstallPath()
        {
            // A new configuration wrapper is created on every call, so the install path is re-read
            // each time a message list is requested.
            SystemConfigurationXmlWrapper systemConfigXmlWrapper = new SystemConfigurationXmlWrapper(true);

            return systemConfigXmlWrapper.GetValueByParameterName("m_strTMS_InstallPath");
        }

        /// <summary>
        /// Get the time range for the given time type
        /// </summary>
        /// <param name="strTimeType"></param>
        /// <param name="strFromDate"></param>
        /// <param name="strToDate"></param>
        /// <param name="timeStart"></param>
        /// <param name="timeEnd"></param>
        /// <returns></returns>
        private bool GetTimeRange(string strTimeType, string strFromDate, string strToDate, ref DateTime timeStart, ref DateTime timeEnd)
        {
            // Stays true unless a conversion throws; an unrecognized time type leaves start and
            // end both at the current time and still succeeds.
            bool bSuccess = true;

            timeStart = DateTime.Now;
            // Every case except custom keeps the end at the current time.
            timeEnd = timeStart;
            try
            {                
                switch (strTimeType)
                {
                    case "0"://All
                        // A fixed early start, so the All range includes every stored record up to
                        // now.
                        timeStart = Convert.ToDateTime("1970-1-1 00:00:00");
                        break;
                    case "1"://custom
                        // Custom bounds cover whole days: the from date starts at midnight and the
                        // to date ends at 23:59:59. Both are parsed with US English conventions,
                        // so month and day order does not depend on the server culture; an
                        // unparsable date throws and is caught below.
                        string tmpFromDate = strFromDate + " 00:00:00";
                        string tmpToDate = strToDate + " 23:59:59";
                        var da = new System.Globalization.CultureInfo("en-US");
                        timeStart = Convert.ToDateTime(tmpFromDate,da);
                        timeEnd = Convert.ToDateTime(tmpToDate,da);
                        break;
                    case "2"://24hours
                        // Starts at the top of the hour 23 hours ago. At 14:35 the start is 15:00
                        // on the previous day, covering 24 hourly slots including the current one;
                        // the string round trip drops the minutes and seconds.
                        timeStart = Convert.ToDateTime(DateTime.Now.AddHours(-23).ToString("yyyy-MM-dd HH:00:00"));
                        break;
                    case "3"://today
                        timeStart = DateTime.Today;
                        break;
                    case "4"://7 Days
                        // Today counts as one of the days, so 7 days starts at midnight 6 days
                        // before today; the 14-day and 30-day cases follow the same rule.
                        timeStart = DateTime.Today.AddDays(-6);
                        break;
                    case "5"://14 Days
                        timeStart = DateTime.Today.AddDays(-13);
                        break;
                    case "6"://30 Days
                        timeStart = DateTime.Today.AddDays(-29);
                        break;
                }
            }
            catch (Exception exc)
            {
                m_log.ErrorFormat("__WebAPICommandTrackingUtility__: {0} exception_ {1}"
                    , MethodBase.GetCurrentMethod().Name, exc.ToString());
                bSuccess = false;
            }
             m_log.DebugFormat("__WebAPICommandTrackingUtility__[{0}]: strTimeType [{1}] FromTime [{2}] ToTime [{3}]"
                                , MethodBase.GetCurrentMethod().Name, strTimeType.ToString(), timeStart.ToString()
                                ,timeEnd.ToString());
            return bSuccess;
        }
    }
}
