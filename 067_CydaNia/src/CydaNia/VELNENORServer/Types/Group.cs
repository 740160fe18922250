/*
 * One group, described by index, name, description, depth, parent ID, a Unicode flag and a
 * modification timestamp.
 */
using System;

namespace CydaNia.VELNENORServer.Types
{
    public class Group
    {
        public Int32 GroupIndex;
        public String GroupName;
        public String Description;
        public Int32 DEPTH;
        public Int32 ParentGroupID;
        public Boolean IsUnicodeSupported;
        public String ModTimeStamp;
    }
}
