// Declared in no part: the AD processor helper CmdHandler_Inventory calls for each AD group of an
// advanced search (AlmeZo.RestfulServiceUtility.NET.ADProcessorUtility), written from that caller.
// Its answer is only logged there; here no group's members need parsing from the database.
namespace AlmeZo.RestfulServiceUtility.NET
{
    public class ADProcessorUtility
    {
        private readonly string m_strConn;

        public ADProcessorUtility(string connectionString)
        {
            m_strConn = connectionString;
        }

        public bool CheckIFNeedToPareserMemberFromDB(string groupGuid, ref bool queryFailed)
        {
            queryFailed = false;
            return false;
        }
    }
}
