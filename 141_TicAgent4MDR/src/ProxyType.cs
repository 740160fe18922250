/*
 * Names two proxy modes, system (0) and basic (1).
 */
namespace TicAgent4MDR
{
    public enum ProxyType
    {
        system,
        basic
    }
}
