/*
 * Holds one audit event (its name, string parameters and status), defines constant event names for
 * rule edits, creation, import and deletion, and renders the event as indented JSON text for
 * logging.
 */
using Newtonsoft.Json.Linq;

namespace AlmeZo.TMCM.SDK.OSCE_iAC.DataModels
{
    public class AuditingServiceModel
    {
        #region auditing variable        
        public const string USER_UPDATE_RULE = "IAC_RuleManagement_EditRule";
        public const string USER_CREATE_RULE = "IAC_RuleManagement_CreateRule";
        public const string USER_IMPORT_RULE = "IAC_RuleManagement_ImportRule";
        public const string USER_DELETE_RULE = "IAC_RuleManagement_DeleteRule";

        public string EventName { get; set; }
        public string[] Parameters { get; set; }
        public int Status { get; set; }

        /// <summary>
        /// Parameters must not be null, because the loop enumerates it directly; an empty array
        /// gives an empty JSON list.
        /// </summary>
        public string ToDebugString()
        {
            JObject jobj = new JObject();
            JArray parameterArray = new JArray();
            foreach (string parameter in Parameters)
            {
                parameterArray.Add(parameter);
            }
            jobj.Add("EventName", EventName);
            jobj.Add("Parameters", parameterArray);
            jobj.Add("Status", Status);

            return jobj.ToString();
        }
        #endregion
    }
}
