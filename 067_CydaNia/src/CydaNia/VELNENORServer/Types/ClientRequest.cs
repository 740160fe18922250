/*
 * Auto-properties named in lowercase; decompLen is an int alongside the tag and jsonRequest
 * strings.
 */
namespace CydaNia.VELNENORServer.Types
{
    public class ClientRequest
    {
        public string tag { get; set; }
        public string jsonRequest { get; set; }
        public int decompLen { get; set; }
    }
}
