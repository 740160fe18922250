/*
 * Response envelope as auto-properties: an Encrypted flag, DecompLen, a ServerResponceResult, and
 * Token, Value, Tag and TokenTag strings.
 */
namespace CydaNia.VELNENORServer.Types
{
	public class ServerResponce
    {
        public bool Encrypted { get; set; }
        public int DecompLen { get; set; }
        public ServerResponceResult Result { get; set; }
        public string Token { get; set; }
        public string Value { get; set; }
        public string Tag { get; set; }
        public string TokenTag { get; set; }
	}
}
