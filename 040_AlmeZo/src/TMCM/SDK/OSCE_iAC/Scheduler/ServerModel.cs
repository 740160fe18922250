/*
 * Value-type record of one server's identity, info, target session and fail count.
 */
namespace AlmeZo.TMCM.SDK.OSCE_iAC.Scheduler
{
    struct ServerModel
    {
        public int serverId;
        public string serverGuid;
        public string serverInfo;
        public int targetSession;
        public int failCounter;
    }
}
