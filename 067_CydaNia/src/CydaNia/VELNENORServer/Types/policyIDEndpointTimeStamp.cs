/*
 * One policyID with two string arrays whose lengths nothing here keeps equal.
 */
namespace CydaNia.VELNENORServer.Types
{
	public class policyIDEndpointTimeStamp
	{
        public string policyID;
        public string[] endpoint;
        public string[] timestamp;
	}
}
