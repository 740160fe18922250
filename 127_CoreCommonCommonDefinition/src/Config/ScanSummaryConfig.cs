/*
 * Fixed numbers for scan summary expiry and batched updates; as consts, each value is copied into
 * its callers when they are built.
 */
namespace Core.Common.CommonDefinition.Config
{
	public static class ScanSummaryConfig
	{
		public const int DEFAULT_EXPIRATION = 86400;
		public const int EXPIRATION_OFFSET = 43200;
		public const int UPDATE_BATCH_SIZE = 20;
	}
}
