/*
 * Three version values, each kept as a plain string with no parsing here.
 */
namespace CydaNia.VELNENORServer.Types
{
	public class InternalPolicyServerVersion
    {
        public string CommunicationVersion;
        public string DatabaseVersion;
        public string WindowServiceVersion;
    }
}
