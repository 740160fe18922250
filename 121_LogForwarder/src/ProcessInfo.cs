namespace LogForwarder
{
    /// <summary>
    /// Process information.
    /// </summary>
    public class ProcessInfo
    {
        /// <summary>
        /// Parent node.
        /// </summary>
        public string ParentNode = ProcessConstants.ParentNode;
        
        /// <summary>
        /// Self node.
        /// </summary>
        public string SelfNode = ProcessConstants.SelfNode;
        
        /// <summary>
        /// Order[manager to start process].
        /// </summary>
        public int Order = 0;
        
        /// <summary>
        /// ID
        /// </summary>
        public string ID = ProcessConstants.ID_LogForwarder;

        /// <summary>
        /// File Name
        /// </summary>
        public string Filename = ProcessConstants.Filename;
        
        /// <summary>
        /// Waiting time.
        /// </summary>
        public string WaitingTime = ProcessConstants.WaitingTime;
        
        /// <summary>
        /// Priority.
        /// </summary>
        public string Priority = ProcessConstants.Priority;
    }

    /// <summary>
    /// Process Attributes.
    /// </summary>
    public struct ProcessAttributes
    {
        /// <summary>
        /// Order.
        /// </summary>
        public static string Order = "Order";
        
        /// <summary>
        /// ID.
        /// </summary>
        public static string ID = "ID";
        
        /// <summary>
        /// File Name.
        /// </summary>
        public static string Filename = "Filename";
        
        /// <summary>
        /// Waiting Time.
        /// </summary>
        public static string WaitingTime = "WaitingTime";

        /// <summary>
        /// Priority.
        /// </summary>
        public static string Priority = "Priority";
    }

    /// <summary>
    /// Process Constants.
    /// </summary>
    public struct ProcessConstants
    {
        /// <summary>
        /// ID_Log_Forwarder.
        /// </summary>
        public static string ID_LogForwarder = "ID_LOG_FORWARDER";

        /// <summary>
        /// Parent Node.
        /// </summary>
        public static string ParentNode = "ProcessManager";
        
        /// <summary>
        /// Self Node.
        /// </summary>
        public static string SelfNode = "Process";
        
        /// <summary>
        /// File Name.
        /// </summary>
        public static string Filename = "LogForwarder.exe";
        
        /// <summary>
        /// Waiting Time.
        /// </summary>
        public static string WaitingTime = "0";

        /// <summary>
        /// Priority.
        /// </summary>
        public static string Priority = "NORMAL_PRIORITY_CLASS";
    }
}
