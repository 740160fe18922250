namespace Core.Common.CommonDefinition.Auditing
{
    /// <summary>
    /// The explicit numbers are the values that get recorded. UNKNOWN is -1 so that 0 keeps meaning
    /// FAILED.
    /// </summary>
    public enum UserOperationResult
    {
        UNKNOWN = -1,

        FAILED = 0,

        SUCCESS = 1,

        BLOCK = 2,
    }
}
