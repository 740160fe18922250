using System.Linq;

namespace LogForwarder.Config
{
    /// <summary>
    /// a sublcass of EventBase
    /// for Event info manager, it has the following functions :
    /// 1. Store/update event information from definition Ini file
    /// </summary>
    internal class EventInfoItem : EventBase
    {
        /// <summary>
        /// attribute, giving the event's type property
        /// </summary>
        public int InfoType
        {
            get { return GetIntCFG("type"); }
        }
        /// <summary>
        /// Only type 5 marks an event as read-only; any other or missing type (read as 0) is
        /// writable.
        /// </summary>
        private const int EVENT_INFO_TYPE_RO_AUDIT = 5;

        /// <summary>The "type" of an events.ini entry as DataSrcProfile reads it (declared nowhere; numbered in its order there).</summary>
        public enum InfoTypeEnum { Statistics = 1, EventIDIdentical = 2, EventIDAndParamIdentical = 3 }


        /// <summary>
        /// attribute, giving whether the event is read-only
        /// </summary>
        public bool ReadOnly
        {
            get { return (InfoType == EVENT_INFO_TYPE_RO_AUDIT); }
        }
        
        /// <summary>
        /// default constructor
        /// </summary>
        public EventInfoItem(string sectionName)
            : base(sectionName)
        {
        }

        ~EventInfoItem()
        {
        }
    }
}
