/*
 * Declares the contract for listing every syslog server setting and for updating the setting of
 * one server by its id, which reports success as a bool.
 */
using System.Collections.Generic;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.WebAPISyslogForwarderUtility;


namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Bussiness
{
    public interface ISyslogServerSetting
    {
        List<SyslogServerSettingEntity> GetAllSettings();
        bool UpdateSettingByServerId(string serverId, UpdateSyslogServerSettingParam newSetting);
    }
}
