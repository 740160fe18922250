/*
 * Plain data holders for command tracking results: each root class pairs a data payload with a
 * GeneralMeta value, and the detail data pairs one overall command summary with a list of per-item
 * command records.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPICommandTrackingUtility.DataModels
{
    public class IssuedCommandListRoot
    {
        public IssuedCommandListData data { get; set; }
        public GeneralMeta Meta { get; set; }
    }

    public class OverallCommand
    {
        public String user_access_id;
        public String trigger_time;
        public String update_time;
        /// <summary>
        /// Counts are stored as strings, so callers must parse them before doing arithmetic.
        /// </summary>
        public String total_command_items;
        public String total_success;
        public String parameters;
        public String total_failure;
    }

    public class CommandDetailInfo
    {
        public String display_name;
        public String id;
        public String receiver_id;
        public String command_id;
        public String message_id;
        public String trigger_time;
        public String update_time;
        /// <summary>
        /// Status and times are free strings; no format or allowed values are enforced here.
        /// </summary>
        public String status;
        public String error_description;
        public String location;
        public String parameters;
    }

    public class CommandDetailInfoListData
    {
        public OverallCommand commands { get; set; }
        /// <summary>
        /// Starts as null; no list is created by default.
        /// </summary>
        public List<CommandDetailInfo> issuedcommands { get; set; }
    }

    public class CommandDetailInfoListRoot
    {
        public CommandDetailInfoListData data { get; set; }
        public GeneralMeta Meta { get; set; }
    }
}
