/*
 * Plain data holder pairing a name, a subreport name and a group index.
 */
namespace AlmeZo.CALLEDOR.MSReportCmd
{
    public class DS_MSParaNameDotNet
    {
        public string strName;
        public string strSubReportName;
        public int iGroupIndex;
    }

}
