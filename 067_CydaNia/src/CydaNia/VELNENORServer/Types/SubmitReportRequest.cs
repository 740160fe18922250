/*
 * Report submission input: three int indexes and a ReportParameters string whose format is not
 * fixed here.
 */
namespace CydaNia.VELNENORServer.Types
{
	public class SubmitReportRequest
	{
		public int ReportIndex;
		public int TargetEnterprise;
		public int ScheduledIndex;
		public string ReportParameters;  	
	}
}
