/*
 * Declares the contract for reading and replacing the event settings of one syslog server, both
 * looked up by a server id string.
 */
using System.Collections.Generic;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.WebAPISyslogForwarderUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Bussiness
{
    public interface ISyslogEventSetting
    {
        List<SyslogEventInfo> GetAllEventsAndGroupInfoByServerId(string serviceId);

        bool UpdateEventsInfoByServerId(string serverId, List<SyslogEventInfo> newSetting);
    }
}
