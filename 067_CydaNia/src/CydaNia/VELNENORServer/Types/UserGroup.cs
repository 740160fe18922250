/*
 * Holds Group's fields plus a member index and an install flag, but is declared separately, so a
 * UserGroup is not a Group.
 */
using System;

namespace CydaNia.VELNENORServer.Types
{
    public class UserGroup
    {
        public Int32 MemberIndex;
        public Int32 GroupIndex;
        public String GroupName;
        public String Description;
        public Int32 DEPTH;
        public Int32 ParentGroupID;
        public Boolean IsUnicodeSupported;
        public String ModTimeStamp;
        public Boolean AllowInstall;
    }
}
