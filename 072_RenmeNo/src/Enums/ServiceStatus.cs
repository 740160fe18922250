/*
 * Service actions numbered 0 to 4, from Start through config.
 */
namespace RenmeNo.Enums
{
    public enum ServiceStatus
    {
        Start = 0,
        Stop = 1,
        Create = 2,
        Delete = 3,
        config = 4,
    }
}
