/*
 * Holds a reply that Newtonsoft.Json serializes with camelCase keys: a row count, a JSON array of
 * data, an error code and description, progress, status and job ID. Each property is a plain
 * wrapper over a private field, and each field's initializer gives the value a fresh instance
 * reports.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AlmeZo.CALLEDOR.CmdProcessor.NET.CmdHandler.Inventory
{
    public class Response
    {
        private int m_RowRecords = 0;
        private JArray m_Data = new JArray();
        private int m_ErrorCode = (int)InventoryGenericError.Success;
        private string m_ErrorMessage = string.Empty;
        private int m_Progress = 0;
        /// <summary>
        /// Status starts at -1, while ErrorCode starts at Success (0), so a fresh instance reports
        /// no error and a status that has not been set.
        /// </summary>
        private int m_Status = -1;
        private string m_JobID = string.Empty;

        [JsonProperty(PropertyName = "rowRecords")]
        public int RowRecords
        {
            get { return this.m_RowRecords; }
            set { this.m_RowRecords = value; }
        }

        [JsonProperty(PropertyName = "data")]
        public JArray Data
        {
            get { return this.m_Data; }
            set { this.m_Data = value; }
        }

        [JsonProperty(PropertyName = "errorCode")]
        public int ErrorCode
        {
            get { return this.m_ErrorCode; }
            set { this.m_ErrorCode = value; }
        }

        /// <summary>
        /// The serialized key is errorDescription, not the property name, so clients find the
        /// message under that key.
        /// </summary>
        [JsonProperty(PropertyName = "errorDescription")]
        public string ErrorMessage
        {
            get { return this.m_ErrorMessage; }
            set { this.m_ErrorMessage = value; }
        }

        [JsonProperty(PropertyName = "progress")]
        public int Progress
        {
            get { return this.m_Progress; }
            set { this.m_Progress = value; }
        }

        [JsonProperty(PropertyName = "status")]
        public int Status
        {
            get { return this.m_Status; }
            set { this.m_Status = value; }
        }

        [JsonProperty(PropertyName = "jobID")]
        public string JobID
        {
            get { return this.m_JobID; }
            set { this.m_JobID = value; }
        }
    }
}
