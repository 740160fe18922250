using System.Text;

namespace LogForwarder
{
    public class EnvironmentInfo
    {
        #region member var

        private Encoding enCode = Encoding.UTF8;
        private bool isPassingPingAction = true;
        private bool isByPassCerification = true;

        /// <summary>
        /// sleep time, in second
        /// </summary>
        private int logSleepTime = 10;
        /// <summary>
        /// unit count in one commit
        /// it means log count in a commit 
        /// </summary>
        private int logCommitValue = 10;

        #endregion member var

        #region property

        public Encoding EnCode
        {
            get
            {
                return this.enCode;
            }
            set
            {
                this.enCode = value;
            }
        }

        public bool IsPassingPingAction
        {
            get
            {
                return this.isPassingPingAction;
            }
            set
            {
                this.isPassingPingAction = value;
            }
        }

        public bool IsByPassCerification
        {
            get
            {
                return this.isByPassCerification;
            }
            set
            {
                this.isByPassCerification = value;
            }
        }

        /// <summary>
        /// logSleepTime must > 0
        /// set it to 10 second if it <= 0
        /// </summary>
        public int LogSleepTime
        {
            get
            {
                return this.logSleepTime;
            }
            // Any value below 1 becomes 10: 0 or -3 gives 10, 3 stays 3.
            set
            {
                //valid logSleepTime value is default be 10 second
                this.logSleepTime = value < 1 ? 10 : value;
            }
        }

        /// <summary>
        /// logCommitValue must > 0
        /// set it to 5 unit if it <= 0
        /// </summary>
        public int LogCommitValue
        {
            get
            {
                return this.logCommitValue;
            }
            // Values below 1 become 5, not 10 as in LogSleepTime; the field starts at 10, so an
            // unset value stays 10 but an explicit 0 gives 5.
            set
            {
                //if value <= 0 then set to 5 unit
                this.logCommitValue = value < 1 ? 5 : value;
            }
        }
        #endregion property
                
        public void DebugDump()
        {
            Logger.Instance.DebugFormat("CodePage : {0}", this.EnCode);
            Logger.Instance.DebugFormat("IsByPassCerification : {0}", this.IsByPassCerification);
            // The label differs from the property name; search the logs by this text.
            Logger.Instance.DebugFormat("IsPassingPingSyslogServer : {0}", this.IsPassingPingAction);
            Logger.Instance.DebugFormat("LogCommitValue : {0}", this.LogCommitValue);
            Logger.Instance.DebugFormat("LogSleepTime : {0}", this.LogSleepTime);
        }
    }
}
