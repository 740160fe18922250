/*
 * Plain container of host, port and credential strings; unset fields stay null or zero.
 */
namespace CydaNia.VELNENORServer.Types
{
    public class ADServerInfo
    {
        public string HostName;
        public int PortNumber;
        public string UserName;
        public string Password;
    }
}
