namespace LogForwarder
{
    /// <summary>
    /// constants used in kernel library
    /// </summary>
    internal static class KernelConstant
    {
        /// <summary>
        /// a default length of '=' separator
        /// </summary>
        public const int KERNEL_INI_APPEND_NEW_LINE_LENGHT = 50;

        #region event definition file keyword

        /// <summary>
        /// key of event id
        /// </summary>
        public const string EVENT_DETAIL_EVENT_ID = "event_id";

        /// <summary>
        /// key of group id
        /// </summary>
        public const string EVENT_DETAIL_GROUP_ID = "GroupId";

        /// <summary>
        /// key of subgroup id
        /// </summary>
        public const string EVENT_DETAIL_SUBGROUP_ID = "SubGroupId";

        /// <summary>
        /// key of parameter of event that records some information when event occurs, e.g. port is 8080
        /// </summary>
        public const string EVENT_DETAIL_PARAM = "param";

        #endregion event definition file keyword

    }
}
