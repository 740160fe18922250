/*
 * Result codes for user operations; the alias members reuse the SUCCESS and FAILED values, so
 * ToString may print either name.
 */
namespace Core.Common.CommonDefinition.Auditing
{
    public enum UserOperationResult
    {
        UNKNOWN = -1,

        FAILED = 0,

        SUCCESS = 1,

        BLOCK = 2,
        // Names the Core parts (130-135) use
        SUCCEEDED = SUCCESS, Success = SUCCESS, Succeed = SUCCESS, Failure = FAILED, Failed = FAILED,

    }
}
