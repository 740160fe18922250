/*
 * Says whether a server address is given as an IP or an FQDN.
 */
namespace RenmeNo.Enums
{
    public enum MRFServerAddrType
    {
        IP = 0,
        FQDN = 1
    }
}
