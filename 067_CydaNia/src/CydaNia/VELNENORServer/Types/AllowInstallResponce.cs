/*
 * Result data: a success flag, the affected UserIndex and a Reason string.
 */
namespace CydaNia.VELNENORServer.Types
{
        public class AllowInstallResponce
        {
            public bool Sucessful;
            public int UserIndex;
            public string Reason;
        }
}
