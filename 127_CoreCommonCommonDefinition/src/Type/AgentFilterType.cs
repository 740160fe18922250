namespace Core.Common.CommonDefinition.Type
{
    /// <summary>
    /// UNKNOWN is -1 and NONE is 0 meaning no filter; the partial variants are the same fields
    /// matched by part of the value.
    /// </summary>
    public enum AgentFilterType
    {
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
        /// <summary>
        /// Values from 10 on filter scan tasks rather than machine fields.
        /// </summary>
        TASK_NAME = 10,
        CREATOR_NAME = 11,
        METHOD = 12,
        FREQUENCY = 13,
        CRITERIA_NAME = 14,
    }
}
