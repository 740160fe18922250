/*
 * Nine string fields for one user, all null until set; ADGroupUsers and ImportADUser carry lists
 * of it.
 */
namespace CydaNia.VELNENORServer.Types
{
    public class ADUser
    {
       public string UserID;
       public string FirstName;
       public string LastName;
       public string EMail;
       public string EmployeeID;
       public string DirectoryObjectID;
       public string DistinguishedName;
       public string NetBIOSName;
       public string DomainName;
    }
}
