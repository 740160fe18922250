namespace Core.Common.CommonDefinition.Status
{
    /// <summary>
    /// Values start at 1 and are stored as numbers, so existing numbers must not shift.
    /// </summary>
    public enum TaskType
    {
        UNKNOWN = 1,
        INTERNAL = 2,
        CM = 3,
        CEF = 4,
        OSF_COMMAND = 5,
        OSF_QUERY = 6,
        OSF_NOTIFY = 7,
        OSF_LOG = 8,

        // standard mutations
        MDR_ATTACK_DISCOVERY = 9,
        OSF_SYS_CALL = 10,
        DDDNA = 11,

        // Name 129 uses: a synchronous request of the console's SDK
        SdkSync = INTERNAL,
    }
}
