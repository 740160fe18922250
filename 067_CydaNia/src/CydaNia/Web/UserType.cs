// Written from its caller (PhpInterface.UsersAndDevices.cs): the console's user types, parsed from the names the
// console sends; the numbers are those of CydaNia.VELNENORServer.Types.UserType.
namespace CydaNia.Web
{
    public enum UserType { User = 0, Administrator = 1, GroupAdministrator = 2 }
}
