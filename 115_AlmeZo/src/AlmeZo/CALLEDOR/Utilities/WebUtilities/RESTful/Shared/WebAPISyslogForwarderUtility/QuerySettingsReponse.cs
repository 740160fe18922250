using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.WebAPISyslogForwarderUtility
{
    /// <summary>
    /// Response paramters class for REST API: GET /v1/cmservice/settings/syslog 
    /// </summary>
    public class QuerySettingsReponse
    {
        /// <summary>
        /// The settings of syslog severs
        /// </summary>
        public List<SyslogServerSettingEntity> SyslogServerSettings { get; set; }

#region "Constructor"
        /// <summary>
        /// This is constructor of QuerySettingsReponse.
        /// </summary>
        public QuerySettingsReponse()
        {
            // This stays null until the service assigns the accessor's list, and the service reads
            // Count on it right away.
            SyslogServerSettings = null;
        }
#endregion
    }
}
