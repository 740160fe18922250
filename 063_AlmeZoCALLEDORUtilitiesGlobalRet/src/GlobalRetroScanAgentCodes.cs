// Written from their callers (GlobalRetroScanAgent, 060 GlobalRetroScanController): the agent's return codes.
// SUCCESS is FUNC_RET_SUCC; OUT_OF_QUOTA and SERVER_UNAVAILABLE are codes the controller tells apart but
// no agent method gives.
namespace AlmeZo.CALLEDOR.Utilities.GlobalRetroScanWrapper
{
    public enum apiRetVal
    {
        FUNC_RET_SUCC = 0, FUNC_NOT_INIT = -1, FUNC_ARG_ERR = -2, FUNC_REQ_HEADER_ERR = -3, FUNC_REQ_BODY_ERR = -4,
        FUNC_REQ_FORMAT_ERR = -5, FUNC_REQ_PARSE_ERR = -6, FUNC_CURL_ERR = -7, FUNC_CURL_CODE_ERR = -8,
        FUNC_REPORT_FORMAT_ERR = -9, FUNC_REPORT_PAGE_ERR = -10, FUNC_REPORT_PARSE_ERR = -11
    }

    public partial class GlobalRetroScanAgent
    {
        public const int SUCCESS = (int)apiRetVal.FUNC_RET_SUCC, OUT_OF_QUOTA = -20, SERVER_UNAVAILABLE = -21;
    }
}
