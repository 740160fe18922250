/*
 * Same envelope as ServerResponce minus DecompLen and plus a lowercase serverGuid; the two types
 * are unrelated and do not convert.
 */
namespace CydaNia.VELNENORServer.Types
{
    public class ServerResponceWithServerGuid
    {
        public bool Encrypted { get; set; }
        
        public ServerResponceResult Result { get; set; }
        public string Token { get; set; }
        public string Value { get; set; }
        public string serverGuid { get; set; }
        public string Tag { get; set; }
        public string TokenTag { get; set; }
    }
}
