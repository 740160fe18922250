// Written from the callers in PhpInterface*.cs: the policy server's codes they name. Only the members
// the callers use are known; a value without a name shows as its number where it is printed.
namespace CydaNia.VELNENORServer.Types
{
    // The other names the callers give ServerResponceResult's success value.
    public static class Result { public const ServerResponceResult Success = ServerResponceResult.Success; }
    public static class eResult { public const ServerResponceResult Ok = ServerResponceResult.Success; }
    public static class ResultCode { public const ServerResponceResult RESULT_SUCCEEDED = ServerResponceResult.Success; }
    public static class RetCode { public const ServerResponceResult OK = ServerResponceResult.Success; }
    public static class ServerResult { public const ServerResponceResult OK = ServerResponceResult.Success; }

    /// <summary>User.UserType; the console logs in only as "administrator".</summary>
    public enum UserType { user = 0, administrator = 1 }
    public enum EncryptionStatus { unknown = 0, no = 1, yes = 2, in_progress = 3, decrypting = 4 }
    public enum AgentType { None = 0 }
    public enum PasswordType { NoPassword = 0, FixedPassword = 1 }
    public enum UserAuthenticationType { NoPassword = 0, FixedPassword = 1 }
    public enum DeviceStatus { Active = 0, Disabled = 1, Lock = 2, Reset = 3, Kill = 4 }
    public enum DomainType { NoDomain = 0 }
    public enum SearchUserOperator { EQUAL = 0, CONTAIN = 1 }
}
