/*
 * JSON shape for one server's status, filled in the constructor from a ParmDictionary by key.
 * ServerID is read from the ServerTuid key, and the other properties are read from keys of the
 * same name.
 */
namespace CommandUtil.Json
{
    using Core.Common.CommonDefinition.Paramter;

    public class TMCMServerEntityOthersJson : MyJson
    {
        public string ServerID { get; set; }

        public bool AliveStatus { get; set; }

        public bool SsoStatus { get; set; }

        public string ErrorResponse { get; set; }

        public int LastUpdateTime { get; set; }

        public TMCMServerEntityOthersJson(ParmDictionary serverAliveInfoDic)
        {
            ServerID = serverAliveInfoDic.GetString("ServerTuid");
            AliveStatus = serverAliveInfoDic.GetBool("AliveStatus");
            SsoStatus = serverAliveInfoDic.GetBool("SsoStatus");
            ErrorResponse = serverAliveInfoDic.GetString("ErrorResponse");
            LastUpdateTime = serverAliveInfoDic.GetInt("LastUpdateTime");
        }
    }
}
