namespace LogForwarder
{
    /// <summary>
    /// UI Config Info.
    /// </summary>
    public class UIConfigInfo
    {
        /// <summary>
        /// The value is kept as text with no parsing or range check, so any string, including null,
        /// is stored as given.
        /// </summary>
        private string schedule_Hours;
        /// <summary>
        /// Schedule Hours.
        /// </summary>
        public string Schedule_Hours
        {
            get
            {
                return schedule_Hours;
            }
            set
            {
                schedule_Hours = value;
            }
        }
    }

    /// <summary>
    /// Tool status.
    /// </summary>
    public struct ToolStatus
    {
        /// <summary>
        /// Start.
        /// </summary>
        public static string Start = "Start";

        /// <summary>
        /// Stop.
        /// </summary>
        public static string Stop = "Stop";
    }
    /// <summary>
    /// param_time_Type  type.
    /// </summary>
    public struct param_time_TypeStruct
    {
        /// <summary>
        /// These codes are compared as strings: "0" selects local time and "1" selects UTC.
        /// </summary>
        public static string LocalTime0 = "0";
        public static string UTC1 = "1";
    }
    /// <summary>
    /// Local string table.
    /// </summary>
    public struct LocalStringTable
    {
        /// <summary>
        /// ProcessManager.xml
        /// </summary>
        public static string LOGFORWARDER_ProcessManagerXML = "ProcessManager.xml";

        /// <summary>
        /// TMCM
        /// </summary>
        public static string LOGFORWARDER_CMService = "TMCM";
    }
}
