/*
 * Service start types in lowercase, numbered 0 to 5 from boot to delayed_auto.
 */
namespace RenmeNo.Enums
{
    public enum ServiceStartType
    {
        boot,
        system,
        auto,
        demand,
        disabled,
        delayed_auto
    }
}
