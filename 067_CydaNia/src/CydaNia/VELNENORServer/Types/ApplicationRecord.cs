/*
 * Plain data holder for one application entry: index, name, type, description and enabled flag.
 */
using System;

namespace CydaNia.VELNENORServer.Types
{
    public class ApplicationRecord
    {
        public Int32 ApplicationIndex;
        public String ApplicationName;
        public String ApplicationType;
        public String Description;
        public Boolean Enabled;
    }
}
