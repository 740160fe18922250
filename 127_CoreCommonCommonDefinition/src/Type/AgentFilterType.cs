/*
 * Kinds of filter a request can carry for agents and scans, with alias names that share the
 * numbers.
 */
namespace Core.Common.CommonDefinition.Type
{
    public enum AgentFilterType
    {
        /// <summary>
        /// UNKNOWN is -1, so a default value of 0 reads as NONE, not UNKNOWN.
        /// </summary>
        UNKNOWN = -1,
        NONE = 0,
        MACHINE_NAME = 1,
        MACHINE_TYPE = 2,
        MACHINE_LABEL = 3,
        MACHINE_IP = 4,
        MACHINE_OS_TYPE = 5,
        MACHINE_USER_NAME = 6,
        MACHINE_TYPE_PARTIAL = 7,
        MACHINE_IP_PARTIAL = 8,
        MACHINE_OS_TYPE_PARTIAL = 9,
        TASK_NAME = 10,
        CREATOR_NAME = 11,
        METHOD = 12,
        FREQUENCY = 13,
        CRITERIA_NAME = 14,

        // Names 129 uses for these filters (the numbers the request carries)
        AgentFilterNotSpecified = UNKNOWN,
        /// <summary>
        /// Aliases share their numbers, so ToString on such a value can return any of the names
        /// with that number; compare values, not names.
        /// </summary>
        AgentFilterByHostname = MACHINE_NAME, HostnameKeyword = MACHINE_NAME, NameOrIp = MACHINE_NAME,
        AgentFilterByMachineType = MACHINE_TYPE, MachineType = MACHINE_TYPE,
        AgentFilterByDisplayName = MACHINE_LABEL,
        AgentFilterByIp = MACHINE_IP,
        AgentFilterByOsType = MACHINE_OS_TYPE, OSType = MACHINE_OS_TYPE, OsType = MACHINE_OS_TYPE,
        AgentFilterByIpRange = MACHINE_IP_PARTIAL, IpRange = MACHINE_IP_PARTIAL,
        AgentFilterByOSVersion = MACHINE_OS_TYPE_PARTIAL,
        AgentFilterByScanName = TASK_NAME, AgentFilterByScanOwner = CREATOR_NAME, AgentFilterByScanMethodType = METHOD,
        AgentFilterByScanFrequencyType = FREQUENCY, AgentFilterByScanDescription = CRITERIA_NAME,
        /// <summary>
        /// Numbers 15 to 17 have no earlier name and extend the list past CRITERIA_NAME at 14.
        /// </summary>
        AgentFilterByMacAddress = 15,
        AuthKey = 16,
        Platform = 17,
    }
}
