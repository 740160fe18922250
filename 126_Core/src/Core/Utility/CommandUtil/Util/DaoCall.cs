// Written for the utils below that were missing (their callers in 128 and 131-134): a DAO result
// that is a failure other than "no rows" becomes a BaseApiError, as ScanSummaryUtil does.
using Core.Common.CommonDefinition.Error;
using log4net;

namespace Core.Utility.CommandUtil.Util
{
    internal static class DaoCall
    {
        private static readonly ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");

        public static void Check(CMEFErrorCode err, string message)
        {
            if (CMEFErrorResult.IsFailed(err) && !CMEFErrorResult.IsNoResult(err))
            {
                m_log.Error(string.Format("<< [statusCode]={0};[Msg]={1}", err, message));
                throw new BaseApiError(err, message);
            }
        }
    }
}
