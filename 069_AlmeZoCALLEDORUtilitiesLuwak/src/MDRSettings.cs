/*
 * Holds a cached snapshot of the settings and the sender identifier, read through MDRDBUtility at
 * construction and again on each ReloadConfig. An empty server address sets the Unregistered state
 * and a non-empty one sets Registered. IsAnyErr is raised when either read fails.
 */
using AlmeZo.CALLEDOR.Utilities.DB;
using log4net;

namespace AlmeZo.CALLEDOR.Utilities.Luwak
{
    /// <summary>
    /// Unregistered is 0 and Registered is 1. Each extra name below is an alias sharing one of
    /// those two values, so aliases of the same state compare equal.
    /// </summary>
    public enum eRegisterStatus
    {
        Unregistered,
        Registered,
        // the names 093's MDRStatus and MDRCmdHandler and 061's MDRStatus (Absent) read the same states by
        UNREGISTERED = Unregistered, REGISTERED = Registered, Absent = Unregistered,
        Register_Unliked = Unregistered, Register_Liked = Registered
    }

    public class MDRSettings
    {
        private IConnectionPool _dbConnPool;
        private ILog m_log = LogManager.GetLogger(typeof(MDRSettings));

        public bool IsAnyErr
        {
            get { return _bErr; }
        }

        private string _strServerAddress = string.Empty;
        private bool _bEnabled;
        private bool _bAutoApprval;
        private string _strSenderGUID = string.Empty;
        private eRegisterStatus _eRegisterStatus;
        private bool _bErr;

        public MDRSettings(IConnectionPool connPool)
        {
            _dbConnPool = connPool;
            loadSettings();
        }

        /// <summary>
        /// A failed settings read returns before the sender GUID is read, leaving the earlier
        /// fields as they were. A failed GUID read happens after the registration fields are
        /// already updated, so only the GUID keeps its old value.
        /// </summary>
        private void loadSettings()
        {
            this._bErr = false;
            MDRDBUtility dbUtility = new MDRDBUtility(_dbConnPool);
            string strLuwakSvrAddr = string.Empty;
            bool bEnabled = false;
            bool bAutoApproval = false;
            if (!dbUtility.GetSettings(ref strLuwakSvrAddr, ref bEnabled, ref bAutoApproval))
            {
                // The error flag is cleared at the start of each load, so IsAnyErr reflects
                // only the latest read.
                this._bErr = true;
                return;
            }

            // An empty address comes from either no row or a blank ServerAddress. Both count as
            // unregistered, with enabled and auto-approval forced off.
            if (string.IsNullOrEmpty(strLuwakSvrAddr))
            {
                this._eRegisterStatus = eRegisterStatus.Unregistered;
                this._bEnabled = false;
                this._bAutoApprval = false;
            }
            else
            {
                this._eRegisterStatus = eRegisterStatus.Registered;
                this._bEnabled = bEnabled;
                this._strServerAddress = strLuwakSvrAddr;
                this._bAutoApprval = bAutoApproval;
            }

            string strSenderGUID = string.Empty;
            if (!dbUtility.GetSenderGUID(ref strSenderGUID))
            {
                this._bErr = true;
                return;
            }
            this._strSenderGUID = strSenderGUID;
        }

        public void ReloadConfig()
        {
            loadSettings();
        }

        public string SenderGUID
        {
            get { return _strSenderGUID; }
        }

        public string ServerAddress
        {
            get { return _strServerAddress; }
        }
        public bool bEnabled
        {
            get { return _bEnabled; }
        }
        /// <summary>
        /// The setter lets callers change the state, but the next ReloadConfig recomputes it from
        /// the database.
        /// </summary>
        public eRegisterStatus RegisterStatus
        {
            get { return _eRegisterStatus; }
            set { _eRegisterStatus = value; }
        }
        public bool bAutoApproval
        {
            get { return _bAutoApprval; }
        }
    }
}
