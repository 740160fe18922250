// Written from its caller (AccountManagement.ConvertXmlToString), as 123's ScheduleReportXmlUtil.Utf8StringWriter
// (nested in the MigrationJobExecutor program there): a StringWriter whose XML declaration says utf-8.
using System.IO;
using System.Text;

namespace AlmeZo.CALLEDOR.SaaSUtility.Utilities
{
    public class Utf8StringWriter : StringWriter
    {
        public override Encoding Encoding { get { return Encoding.UTF8; } }
    }
}
