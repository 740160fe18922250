/*
 * Holds the rule, policy, file, scheduler and widget category names as shared string constants.
 */
namespace AlmeZo.TMCM.SDK.OSCE_iAC.Constants
{
    public class CategoryCollections
    {
        public const string RULE = "rule";
        public const string POLICY = "policy";
        public const string FILE_DOWNLOAD = "file";
        public const string SCHEDULER = "scheduler";
        public const string WIDGET = "widget";
    }
}
