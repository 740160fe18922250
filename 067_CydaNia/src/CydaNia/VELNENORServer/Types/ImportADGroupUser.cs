/*
 * Combines an ADServerInfo with a group DN string and an int GroupType.
 */
namespace CydaNia.VELNENORServer.Types
{
    public class ImportADGroupUser
    {
        public ADServerInfo ServerInfo;
        public string GroupDN;
        public int GroupType;
    }
}
