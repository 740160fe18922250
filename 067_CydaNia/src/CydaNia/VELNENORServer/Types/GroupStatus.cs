/*
 * Per-group summary holding a name, a parent group value, and subgroup, device and user counts.
 */
namespace CydaNia.VELNENORServer.Types
{
    public class GroupStatus
    {
        public string GroupName;
        public int ParentGroup;
        public int TotalSubGroups;
        public int TotalDevices;
        public int TotalUsers;
    }
}
