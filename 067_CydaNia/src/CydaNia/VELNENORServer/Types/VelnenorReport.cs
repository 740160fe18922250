/*
 * Report definition with index, version, tag, category, a query string, name, description and the
 * ReportRDLC bytes.
 */
using System;

namespace CydaNia.VELNENORServer.Types
{
    public class VelnenorReport
    {
        public int ReportIndex;
        public int ReportVersion;
        public int ReportTag;
        public int ReportCategory;
        public String ReportQuery;
        public String ReportName;
        public String ReportDescription;
        public Byte[] ReportRDLC;
    }
}
