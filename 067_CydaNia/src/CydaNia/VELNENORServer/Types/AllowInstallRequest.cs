/*
 * Carries a user name, user index, group index and a boolean flag.
 */
namespace CydaNia.VELNENORServer.Types
{
	public class AllowInstallRequest
	{
		public string	Username;
		public int UserIndex;
		public int GroupIndex;
		public bool	AllowInstall;
	}
}
