/*
 * Pushes suspicious-object journal entries (IP or domain, add or delete) to every enabled
 * setting's TippingPointProxy and records how far each setting got. SetConnectionPool must run
 * first, because it creates the static DAO that execute and all row loaders use. execute lets one
 * run at a time proceed through a static flag, then handles each setting in turn: decrypt the
 * password, test the connection, load the tag-to-column map, fetch a batch of journal rows and
 * send them one by one. The last accepted journal ID is stored as the setting's watermark, which
 * is passed to the next batch query.
 */
using System;
using System.Collections.Generic;
using log4net;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.SuspiciousObjectsModule;

namespace AlmeZo.CALLEDOR.LogProcessor.OfflineBatch
{
    /// <summary>
    /// Its lock, progress flag and DAO are static, so the one-run-at-a-time guard covers every
    /// instance in the process, not just one object.
    /// </summary>
    class DeploySuspiciousObject
    {
        private static ILog m_log = LogManager.GetLogger(typeof(DeploySuspiciousObject));
        /// <summary>
        /// Guards only the read-and-set of m_inProgress; it is not held while a deployment runs.
        /// </summary>
        private static object m_Lock = new object();
        private static bool m_inProgress = false;

        /// <summary>
        /// These match the numeric SLF_Type and SLF_Action values in journal rows; SendJournal
        /// throws for any type or action value other than these.
        /// </summary>
        private const int IP = 0;
        private const int DOMAIN = 3;
        private const int DELETE = 0;
        private const int ADD = 1;


        /// <summary>
        /// Both are set only by SetConnectionPool; until then m_dao is null and execute fails with
        /// a NullReferenceException on its first DAO call.
        /// </summary>
        private static string m_ConnString;
        private static SuspiciousObjectsModule m_dao;

        /// <summary>
        /// One enabled server row as loaded by GetAllEnabledTippingPointSetting. Watermark holds
        /// the ID of the last journal entry this server accepted, BatchSize limits how many rows
        /// one run fetches, and RiskRating is passed as a filter to the journal query.
        /// </summary>
        private class TippingPointSetting
        {
            private long id;
            private string servername;
            private string serverAddress;
            private string username;
            private string password;
            private bool enable;
            private short riskRating;
            private long watermark;
            private int batchSize;
            private DateTime? lastUpdateTime;
            private bool? success;

            public long ID
            {
                get
                {
                    return this.id;
                }
                set
                {
                    this.id = value;
                }
            }

            public string Servername
            {
                get
                {
                    return this.servername;
                }
                set
                {
                    this.servername = value;
                }
            }

            public string ServerAddress
            {
                get
                {
                    return this.serverAddress;
                }
                set
                {
                    this.serverAddress = value;
                }
            }

            public string Username
            {
                get
                {
                    return this.username;
                }
                set
                {
                    this.username = value;
                }
            }

            public string Password
            {
                get
                {
                    return this.password;
                }
                set
                {
                    this.password = value;
                }
            }

            public bool Enable
            {
                get
                {
                    return this.enable;
                }
                set
                {
                    this.enable = value;
                }
            }

            public short RiskRating
            {
                get
                {
                    return this.riskRating;
                }
                set
                {
                    this.riskRating = value;
                }
            }

            public long Watermark
            {
                get
                {
                    return this.watermark;
                }
                set
                {
                    this.watermark = value;
                }
            }

            public int BatchSize
            {
                get
                {
                    return this.batchSize;
                }
                set
                {
                    this.batchSize = value;
                }
            }

            public DateTime? LastUpdateTime
            {
                get
                {
                    return this.lastUpdateTime;
                }

                set
                {
                    this.lastUpdateTime = value;
                }
            }

            public bool? Success
            {
                get
                {
                    return this.success;
                }

                set
                {
                    this.success = value;
                }
            }

        }

        /// <summary>
        /// One journal row to send. Besides the action, type and data, it carries the values that
        /// can fill the server's additional columns; three of them are fixed per instance by the
        /// field initializers below.
        /// </summary>
        private class BlacklistRestJournal
        {
            private long id;
            private short action;
            private int type;
            private string data;
            private string riskLevel;

            public long ID
            {
                get
                {
                    return this.id;
                }
                set
                {
                    this.id = value;
                }
            }

            public short Action
            {
                get
                {
                    return this.action;
                }
                set
                {
                    this.action = value;
                }
            }

            public int Type
            {
                get
                {
                    return this.type;
                }
                set
                {
                    this.type = value;
                }
            }

            public string Data
            {
                get
                {
                    return this.data;
                }
                set
                {
                    this.data = value;
                }
            }

            public string RiskLevel
            {
                get
                {
                    return this.riskLevel;
                }
                set
                {
                    // The numeric text is turned into a label here, so the getter never returns
                    // the raw number: "2" becomes "Medium", while "0" or "9" becomes "Unknown".
                    // Non-numeric text makes Convert.ToInt16 throw a FormatException, and numbers
                    // outside the short range throw an OverflowException.
                    int value2 = Convert.ToInt16(value);

                    switch (value2)
                    {
                        case 1:
                            riskLevel = RISK_LOW;
                            break;
                        case 2:
                            riskLevel = RISK_MEDIUM;
                            break;
                        case 3:
                            riskLevel = RISK_HIGH;
                            break;
                        default:
                            riskLevel = RISK_UNKNOWN;
                            break;
                    }
                }
            }

            public string EntityID
            {
                get
                {
                    return this.entityID;
                }
                set
                {
                    this.entityID = value;
                }
            }

            public string Publisher
            {
                get
                {
                    return this.publisher;
                }
                set
                {
                    this.publisher = value;
                }
            }

            public string DetectionCategory
            {
                get
                {
                    return this.category;
                }
                set
                {
                    this.category = value;
                }
            }

            /// <summary>
            /// Static fields are initialized before any instance exists, so these instance
            /// initializers see the constants below even though they come earlier in the text.
            /// </summary>
            private string entityID = PRODUCT_NAME;
            private string publisher = PUBLISHER;
            private string category = DETECTION_CATEGORY;

            private static string PRODUCT_NAME = "Deep Discovery";
            private static string RISK_HIGH = "High";
            private static string RISK_MEDIUM = "Medium";
            private static string RISK_LOW = "Low";
            private static string RISK_UNKNOWN = "Unknown";
            private static string PUBLISHER = "AlmeZo Control Manager";
            private static string DETECTION_CATEGORY = "Suspicious Object";
        }

        /// <summary>
        /// Borrows one pooled connection only to read its connection string, then disposes it; the
        /// DAO opens its own connections from that string. This must be called before execute.
        /// </summary>
        public static void SetConnectionPool(TmConnectionPool connPool)
        {
            using (IAutoConn autoConn = connPool.GetConnection())
            {
                m_ConnString = autoConn.SqlConn.ConnectionString;
                m_dao = new SuspiciousObjectsModule(m_ConnString);
            }
        }

        /// <summary>
        /// Returns true at once if another run is in progress. Otherwise it returns the success
        /// flag of the last setting processed, or false when no setting is enabled.
        /// </summary>
        public bool execute()
        {
            bool isExecuting = false;
            lock (m_Lock)
            {
                // The check and the set happen under one lock, so of two concurrent callers only
                // one sees false and starts deploying.
                if (!m_inProgress)
                {
                    m_inProgress = true;
                }
                else
                {
                    isExecuting = true;
                }
            }
            // A caller that finds a run already active does no work and reports success.
            if (isExecuting)
            {
                m_log.Info("[Tipping Point] Deploying is in progress, just return true");
                return true;
            }
            m_log.Info("[Tipping Point] === Start to Deploy Suspicious Object to Tipping Point, retrieving the enabled setting...");
            try
            {
            EncryptDecrypt encryptDecrypt = new EncryptDecrypt();

            bool isSuccess = false;
            // An empty list skips the loop, leaving isSuccess false for the return value.
            List<TippingPointSetting> listEnabledTp = this.GetAllEnabledTippingPointSetting();
            foreach (TippingPointSetting SETTING in listEnabledTp)
            {
                long id = SETTING.ID;
                string serverAddress = SETTING.ServerAddress;
                string username = SETTING.Username;
                string password = SETTING.Password;
                long watermark = SETTING.Watermark;
                int batchSize = SETTING.BatchSize;
                int riskRating = SETTING.RiskRating;
                DateTime? lastUpdateTime = SETTING.LastUpdateTime;

                // Reset for each setting, so a failure on one server does not carry into the next.
                // It also means the method's result reflects only the final setting.
                isSuccess = true;
                try
                {
                    // On a decryption failure the unchanged watermark is written back with failure
                    // status, and the next setting is processed.
                    password = encryptDecrypt.NewDecryptStr(password);
                }
                catch (Exception)
                {
                    m_log.Error(String.Format("Decrypt password of Tipping Point fail. Setting ID: {0}, username: {1}", id, username));
                    isSuccess = false;
                    m_dao.UpdateTippingPointSettingStatus(id, watermark, lastUpdateTime, isSuccess);
                    continue;
                }
                m_log.DebugFormat("[Tipping Point] Tipping point setting ID:{0}, url:{1}, username:{2}, watermark:{3}, batchSize:{4}, riskLevel:{5}, lastUpdateTime:{6}, success:{7}",
                    id, serverAddress, username, watermark, batchSize, riskRating, lastUpdateTime, isSuccess);

                TippingPointUtility.TippingPointProxy proxy = TippingPointUtility.GetTippingPointProxy(serverAddress, username, password);
                // 1. test connection
                int testConnReturn = proxy.TestConnection();
                // Any status other than 200 counts as a failed test. The watermark is stored
                // unchanged, so the same journal rows are fetched again on the next run.
                if (testConnReturn != 200)
                {
                    int returnCode = proxy.ReturnCode;
                    string errorMessage = proxy.ErrorMessage;
                    isSuccess = false;
                    m_log.Error(String.Format("{0}\tError Code:{1}\tError Message:{2}", "Tipping Point Test Connection fail.", returnCode, errorMessage));
                    m_dao.UpdateTippingPointSettingStatus(id, watermark, lastUpdateTime, isSuccess);
                    continue;
                }
                // 2. get tag key-value pair
                Dictionary<string, string> tagTable = m_dao.GetEnabledTippingPointTag(id);

                // This call sits outside the try below, so a DAO or cast failure here leaves
                // execute through the finally without saving this setting's status.
                List<BlacklistRestJournal> listJournal = GetBlacklistRestJournal(watermark, batchSize, riskRating);
                try
                {
                    foreach (BlacklistRestJournal journal in listJournal)
                    {
                        long journalId = journal.ID;
                        int httpStatus = SendJournal(proxy, journal, tagTable);
                        // Each accepted entry moves the watermark forward right away, so progress
                        // survives a later failure in the same batch.
                        if (httpStatus == 200)
                        {
                            watermark = journalId;
                            lastUpdateTime = DateTime.Now;
                        }
                        else if (httpStatus == 412) // Precondition Failed HTTP status code.
                        {
                            // A 412 is logged but still advances the watermark and leaves
                            // isSuccess unchanged, so that entry is not sent again.
                            watermark = journalId;
                            lastUpdateTime = DateTime.Now;

                            int returnCode = proxy.ReturnCode;
                            string errorMessage = proxy.ErrorMessage;
                            m_log.Error(String.Format("{0}\tError Code:{1}\tError Message:{2}", "Deploying Suspicious Object to Tipping Point fail.", returnCode, errorMessage));
                            m_log.Error(String.Format("Action:{0}\tType:{1}\tData:{2}", journal.Action, journal.Type, journal.Data));
                        }
                        else
                        {
                            // Any other status ends the batch. The watermark stays at the last
                            // accepted ID: with watermark 100 and rows 101 to 103, if 101 gets 200
                            // and 102 gets 500, 101 is saved and 102 is sent again next run.
                            isSuccess = false;
                            int returnCode = proxy.ReturnCode;
                            string errorMessage = proxy.ErrorMessage;
                            m_log.Error(String.Format("{0}\tError Code:{1}\tError Message:{2}", "Deploying Suspicious Object to Tipping Point fail.", returnCode, errorMessage));
                            m_log.Error(String.Format("Action:{0}\tType:{1}\tData:{2}", journal.Action, journal.Type, journal.Data));

                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Exceptions from SendJournal, such as an unknown type, action or column, end
                    // the batch the same way; the watermark reached so far is still saved below.
                    isSuccess = false;
                    string errorMessage = e.ToString();
                    m_log.Error(String.Format("{0}\tError Message:{1}", "Deploying Suspicious Object to Tipping Point fail.", errorMessage));
                }
                // update last update time after deploying suspicious object.
                if (isSuccess)
                {
                    // On success the time is refreshed even when the batch was empty, so it
                    // records the last successful run, not only the last entry sent.
                    lastUpdateTime = DateTime.Now;
                }
                // Written once per setting, with the decrypted password never stored; the next
                // batch query uses the watermark saved here.
                m_dao.UpdateTippingPointSettingStatus(id, watermark, lastUpdateTime, isSuccess);
            }

            m_log.Info("[Tipping Point] === End to Deploy Suspicious Object to Tipping Point.");
            return isSuccess;
            }
            finally
            {
                // Runs whether the run above completes or throws, so m_inProgress is always
                // cleared and later calls can deploy again.
                lock (m_Lock)
                {
                    m_inProgress = false;
                }
            }
        }

        /// <summary>
        /// Maps the journal's type and action onto the proxy call and returns the HTTP status the
        /// proxy reports. Unknown codes throw before any request is sent.
        /// </summary>
        private int SendJournal(TippingPointUtility.TippingPointProxy proxy, BlacklistRestJournal journal, Dictionary<string, string> tag)
        {
            int action = journal.Action;
            int type = journal.Type;
            string data = journal.Data;

            TippingPointUtility.Type dataType;
            switch (type)
            {
                case IP:
                    dataType = TippingPointUtility.Type.Ip;
                    break;
                case DOMAIN:
                    dataType = TippingPointUtility.Type.Domain;
                    break;
                default:
                    throw new Exception("Unknown Type: " + type);
            }

            switch (action)
            {
                case DELETE:
                    return proxy.Delete(dataType, data);
                case ADD:
                    // The dictionary is keyed by the server-side column name; if two tags map to
                    // the same name, Dictionary.Add throws an ArgumentException and the batch
                    // stops.
                    Dictionary<string, string> additionalColumns = new Dictionary<string, string>();
                    foreach (KeyValuePair<string, string> host in tag)
                    {
                        string value = GetAdditionalcolumnValue(journal, host.Key);
                        additionalColumns.Add(host.Value, value);
                    }
                    return proxy.Add(dataType, data, additionalColumns);
                default:
                    throw new Exception("Unknown Action: " + action);
            }
        }

        /// <summary>
        /// Internal column names that tag keys may use; GetAdditionalcolumnValue matches them
        /// without regard to case.
        /// </summary>
        private readonly String COL_RISK_LEVEL = "SLF_RiskLevel";
        private readonly String COL_ENTITY_ID = "EntityID";
        private readonly String COL_PUBLISHER = "Publisher";
        private readonly String COL_CATEGORY = "Category";

        // Get additional column value of journal for sending to Tipping Point
        private String GetAdditionalcolumnValue(BlacklistRestJournal journal, String column)
        {
            String ret;
            // With InvariantCultureIgnoreCase, a tag key of "slf_risklevel" still selects the risk
            // label.
            if (COL_RISK_LEVEL.Equals(column, StringComparison.InvariantCultureIgnoreCase))
            {
                ret = journal.RiskLevel;
            }
            else if (COL_ENTITY_ID.Equals(column, StringComparison.InvariantCultureIgnoreCase))
            {
                ret = journal.EntityID;
            }
            else if (COL_PUBLISHER.Equals(column, StringComparison.InvariantCultureIgnoreCase))
            {
                ret = journal.Publisher;
            }
            else if (COL_CATEGORY.Equals(column, StringComparison.InvariantCultureIgnoreCase))
            {
                ret = journal.DetectionCategory;
            }
            else
            {
                // A tag key not listed above throws; execute catches it and ends that setting's
                // batch.
                throw new Exception("Unknown Column: " + column);
            }
            return ret;
        }

        /// <summary>
        /// Converts DAO rows into journal objects. The casts unbox, so the column types must match
        /// exactly: ID long, SLF_Action short, SLF_Type int. Any other boxed type throws an
        /// InvalidCastException.
        /// </summary>
        private List<BlacklistRestJournal> GetBlacklistRestJournal(long watermark, int batchSize, int riskLevel)
        {
            List<Dictionary<String, object>> listJournal = new List<Dictionary<String, object>>();
            listJournal = m_dao.GetBlacklistRestJournal(watermark, batchSize, riskLevel);

            List<BlacklistRestJournal> listRet = new List<BlacklistRestJournal>();
            foreach (Dictionary<String, object> journal in listJournal)
            {
                BlacklistRestJournal info = new BlacklistRestJournal();
                info.ID = (long)journal["ID"];
                info.Action = (short)journal["SLF_Action"];
                info.Type = (int)journal["SLF_Type"];
                info.Data = journal["SLF_Data"].ToString();
                // The setter turns this numeric text into a label, so a non-numeric value throws
                // here.
                info.RiskLevel = journal["SLF_RiskLevel"].ToString();

                listRet.Add(info);
            }
            return listRet;
        }

        /// <summary>
        /// Builds one TippingPointSetting per enabled row; the ID, RiskRating, Watermark and
        /// BatchSize casts unbox and need exact column types.
        /// </summary>
        private List<TippingPointSetting> GetAllEnabledTippingPointSetting()
        {
            List<TippingPointSetting> listRet = new List<TippingPointSetting>();
            List<Dictionary<String, object>> listSetting = m_dao.GetAllEnabledTippingPointSetting();
            foreach (Dictionary<String, object> setting in listSetting)
            {
                TippingPointSetting info = new TippingPointSetting();
                info.ID = (long)setting["ID"];
                info.Servername = setting["Servername"].ToString();
                info.ServerAddress = setting["ServerAddress"].ToString();
                info.Username = setting["Username"].ToString();
                info.Password = setting["Password"].ToString();
                // Convert.ToBoolean accepts a boxed bool or a numeric value, where 0 means false.
                info.Enable = Convert.ToBoolean(setting["IsEnable"]);
                info.RiskRating = (short)setting["RiskRating"];
                info.Watermark = (long)setting["Watermark"];
                info.BatchSize = (int)setting["BatchSize"];
                // A database NULL in either nullable column becomes a null value instead of
                // failing in Convert.
                info.LastUpdateTime = Convert.IsDBNull(setting["LastUpdateTime"]) ? (DateTime?)null : Convert.ToDateTime(setting["LastUpdateTime"]);
                info.Success = Convert.IsDBNull(setting["IsSuccess"]) ? (bool?)null : Convert.ToBoolean(setting["IsSuccess"]);
                listRet.Add(info);
            }
            return listRet;
        }
    }
}
