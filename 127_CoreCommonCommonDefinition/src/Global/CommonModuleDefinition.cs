// Written from its caller (128 TsAgentInfoIsAllowedARDecorator, which hands MODULE.TASK to
// ServerUtil.GetServerListByScanSummaryId/ScanScheduleId as their int product type argument).
namespace Core.Common.CommonDefinition
{
    public static class CommonModuleDefinition
    {
        public static class MODULE
        {
            /// <summary>The task module's servers: the Windows product type (15), ServerUtil's default.</summary>
            public const int TASK = 15;
        }
    }
}
