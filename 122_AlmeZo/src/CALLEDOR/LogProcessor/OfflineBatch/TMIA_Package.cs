using System;
using System.Data;
using Newtonsoft.Json.Linq;

// TMIA_Package and CCCA_STATUS are declared in no part: written from TMIARetriver's calls (SetJSONInfo, the shown
// fields, FillDataInDataRow). It holds the TMIA engine's JSON answer for one C&C destination.
namespace AlmeZo.CALLEDOR.LogProcessor.OfflineBatch
{
    /// <summary>tb_CnCDetection SLF_Status values (2 and 5 as TMIARetriver's comments give them).</summary>
    public enum CCCA_STATUS
    {
        SLF_CCCA_STATUS_COMPLETE = 1,
        SLF_CCCA_STATUS_ANALYSIS_FAILED = 2,
        SLF_CCCA_STATUS_ERROR_WRONG_FORMAT = 3,
        SLF_CCCA_STATUS_ERROR_JSON_TAGS_NOT_FOUND = 4,
        SLF_CCCA_STATUS_ERROR_TMIA_INTERNAL = 5
    }

    public class TMIA_Package
    {
        readonly CCCA_DEST m_destType;
        public TMIA_Package(CCCA_DEST destType) { m_destType = destType; }

        public string GroupsString { get; private set; }
        public string FamiliesString { get; private set; }
        public string Creator { get; private set; }
        public string Modifier { get; private set; }
        public string FirstSeen { get; private set; }
        public string LastSeen { get; private set; }
        public string CreateTime { get; private set; }
        public string ModifyTime { get; private set; }
        public string Location_CountryString { get; private set; }
        public string Location_CityString { get; private set; }

        public bool SetJSONInfo(string json)
        {
            if (string.IsNullOrEmpty(json)) return false;
            JObject o = JObject.Parse(json);
            Func<string, string> s = path => { JToken t = o.SelectToken(path); return t == null ? string.Empty : (t is JArray ? string.Join(",", t) : t.ToString()); };
            GroupsString = s("group"); FamiliesString = s("families"); Creator = s("creator"); Modifier = s("modifier");
            FirstSeen = s("first_seen"); LastSeen = s("last_seen"); CreateTime = s("create_time"); ModifyTime = s("modify_time");
            Location_CountryString = s("location.country"); Location_CityString = s("location.city");
            return true;
        }

        public void FillDataInDataRow(ref DataSet ds, string tableName, int rowIndex, int status)
        {
            DataRow row = ds.Tables[tableName].Rows[rowIndex];
            row["SLF_Status"] = status;
        }
    }
}
