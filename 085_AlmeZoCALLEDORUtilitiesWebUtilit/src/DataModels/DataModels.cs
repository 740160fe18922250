/*
 * Plain data classes exchanged as JSON by the command-tracking API. Incoming request strings are
 * deserialized into the filter classes, and responses are serialized from the root, data, page,
 * command and meta classes. Member names match the JSON keys exactly as written, and every value,
 * numbers included, is carried as a string.
 */
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPICommandTrackingUtility.DataModels
{
    #region Return Value Format

    /// <summary>
    /// Filter for query issued command summary
    /// </summary>
    public class SummaryCommandFilter
    {
        /// <summary>
        /// Selects the case in GetTimeRange; from_time and to_time are read only for the custom
        /// case.
        /// </summary>
        public string time_type
        {
            get;
            set;
        }
        public string from_time
        {
            get;
            set;
        }
        public string to_time
        {
            get;
            set;
        }
        /// <summary>
        /// Parsed with int.Parse, so it must be present and numeric or the request is rejected.
        /// </summary>
        public string message_id
        {
            get;
            set;
        }
        public string search_user
        {
            get;
            set;
        }
        /// <summary>
        /// Each entry is a numeric string; the resource methods OR the entries together into one
        /// status mask.
        /// </summary>
        public List<string> search_status
        {
            get;
            set;
        }
        public string order_by
        {
            get;
            set;
        }
        /// <summary>
        /// "1" selects ascending order; anything else selects descending.
        /// </summary>
        public string order_direction
        {
            get;
            set;
        }
        /// <summary>
        /// Both page values must parse to positive integers, or the request is rejected.
        /// </summary>
        public string page_num
        {
            get;
            set;
        }
        public string page_size
        {
            get;
            set;
        }  
    }

    
    /// <summary>
    /// Filter for query issued command details
    /// </summary>
    public class DetailCommandFilter
    {
        /// <summary>
        /// Sent to the item query as fixed 36-character text.
        /// </summary>
        public string command_id 
        {
            get;
            set;
        }
        public List<string> search_status
        {
            get;
            set;
        }
        public string page_num
        {
            get;
            set;
        }
        public string page_size
        {
            get;
            set;
        }        
    }

    /// <summary>
    /// meta for return value
    /// </summary>
    public class GeneralMeta
    {
        /// <summary>
        /// "1" on success and "0" otherwise, as set by ReturnCodeUtility.
        /// </summary>
        public string Result
        {
            get;
            set;
        }
        /// <summary>
        /// The integer value of the error enum, written as text.
        /// </summary>
        public string ErrorCode
        {
            get;
            set;
        }
        public string ErrorMsg
        {
            get;
            set;
        }
        
    }
    public class GeneralMetaRoot
    {
        public GeneralMeta Meta
        {
            get;
            set;
        }

    }

    /// <summary>
    /// Message id list
    /// </summary>
    public class MessageInfo
    {
        public string display_name
        { 
            get; 
            set; 
        }
        public string message_id       
        { 
            get; 
            set; 
        }
    }
    public class MessageIDListData
    {
        public List<MessageInfo> messages
        {
            get;
            set;
        }
    }
    public class MessageIDListRoot
    {
        public MessageIDListData data
        {
            get;
            set;
        }
        public GeneralMeta Meta
        {
            get;
            set;
        }
    }
    
    
    /// <summary>
    /// Pages Infos
    /// </summary>
    public class PageInfo
    {
        /// <summary>
        /// Public fields rather than properties; Newtonsoft serializes both the same way.
        /// </summary>
        public string current_page;
        /// <summary>
        /// Ceiling of total_records divided by the page size, computed in
        /// QueryCommandTrackingTable.
        /// </summary>
        public string total_page;
        public string total_records;
    }
    
    /// <summary>
    /// Issued Command List
    /// </summary>
    public class CommandInfo
    {
        public string id;
        public string mother_id;
        public string target_group;
        public string receiver_id;
        public string user_access_id;
        public string message_id;
        /// <summary>
        /// Already formatted with the UI date-time format string when it is stored here.
        /// </summary>
        public string trigger_time;
        public string update_time;
        public string total_command_items;
        public string total_success;
        public string error_description;
        public string location;
        public string parameters;
        public string command_data;
        public string total_failure;
    }
    public class IssuedCommandListData
    {
        public PageInfo pages
        {
            get;
            set;
        }
        public List<CommandInfo> commands
        {
            get;
            set;
        }
    }
    #endregion
}
