using System;

namespace AlmeZo.TMCM.SDK.OSCE_iAC.Scheduler
{
    /// <summary>
    /// Data content object for scheduler to processing
    /// </summary>
    struct DataContentModel
    {
        /// <summary>
        /// Value type, so assigning or passing a copy and changing it leaves the original
        /// unchanged.
        /// </summary>
        public int sessionNumber;
        public int actionType;
        public string dataGuid;
        public string dataContent;
        /// <summary>
        /// DateTime defaults to its minimum value when the field is never set.
        /// </summary>
        public DateTime createdTime;
    }
}
