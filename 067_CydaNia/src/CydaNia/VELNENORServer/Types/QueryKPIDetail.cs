/*
 * Query input: a KPI index and tag plus StartRecord and EndRecord bounds.
 */
namespace CydaNia.VELNENORServer.Types
{
    public class QueryKPIDetail
    {
        public int SubmittedKPIIndex;
        public int KPITag;
        public int StartRecord;
        public int EndRecord;
    }
}
