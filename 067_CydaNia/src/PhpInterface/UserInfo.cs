// UserInfo and GroupInfo: written from their caller (GetGroupUserInfo in PhpInterface.GroupsAndCMSync.cs), which
// fills the rest and writes the array as JSON for the console.
using CydaNia.VELNENORServer.Types;

namespace PhpInterface
{
    public class UserInfo
    {
        public int user_index;
        public string user_id, first_name, last_name, employee_id, email, user_type, allow_install;
        public GroupInfo[] groups;

        public UserInfo(User user)
        {
            user_index = user.UserIndex; user_id = user.UserID; first_name = user.FirstName;
            last_name = user.LastName; employee_id = user.EmployeeID; email = user.EmailAddress;
        }
    }

    public class GroupInfo
    {
        public int group_index, member_index, priority;
        public string group_name;

        public GroupInfo(UserGroup group)
        {
            group_index = group.GroupIndex; member_index = group.MemberIndex; group_name = group.GroupName;
        }
    }
}
