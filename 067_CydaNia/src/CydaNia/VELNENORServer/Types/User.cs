/*
 * Mutable record for one user that mixes identity, directory, enterprise, group and password
 * fields in public members with no validation. GroupIndex holds a single group, while the array
 * fields can list several.
 */
using System;
using System.Collections.Generic;

namespace CydaNia.VELNENORServer.Types
{
    public class User
    {
        public String UserID;
        public String FirstName;
        public String LastName;
        public Int32 UserIndex;
        public Int32 EnterpriseIndex;
        public Int32 GroupIndex;
        public Int32 UserType;
        public Boolean CanOnlyBeInOneGroup;
        public Boolean Freeze;
        public Boolean AllowInstallToEnterprise;
        public String EmployeeID;
        public String EmailAddress;
        public String UserFileFolderKey;
        public String DistinguishedName;
        public String DirectoryObjectID;
        public String NetBIOSName;
        public String ModTimestamp;
        public Int32 GROUPUSERTYPE;
        public Boolean AllowInstall;
        public int PasswordType;
        public bool MustChangePassword;
        public int ParentGroup;
        public int GroupCount;
        public int GroupDepth;
        /// <summary>
        /// Held as a byte array rather than a string, and null until it is assigned.
        /// </summary>
        public byte[] ResetPassword;
        /// <summary>
        /// Both lists start null, and nothing here keeps their lengths or order in step with each
        /// other or with GroupIndex.
        /// </summary>
        public List<Int32> GroupIndexArray;
        public List<String> GroupNameArray;
        public String DomainName;
       
    }
}
