/*
 * Three separate string arrays; nothing here ties their lengths together.
 */
namespace CydaNia.VELNENORServer.Types
{
    public class EndpointApplyPolicyInfo
    {
        public string[] endpointIDList;
        public string[] policyIDList;
        public string[] timestampList;
    }
}
