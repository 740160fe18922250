namespace LogForwarder.Config
{
    /// <summary>
    /// a sublcass of EventBase
    /// for Event filtering daclarations
    /// </summary>
    internal class EventSettingItem : EventBase
    {
        /// <summary>
        /// attribute property for enable/disable functions
        /// </summary>
        public bool Enabled
        {
            // The event counts as enabled only when "enable" parses to exactly 1; a missing or
            // non-numeric value gives 0, so it is disabled.
            get { return 1 == GetIntCFG("enable"); }
        }

        /// <summary>
        /// default constructor
        /// </summary>
        public EventSettingItem(string sectionName)
            : base(sectionName)
        {
        }

        ~EventSettingItem()
        {
        }
    }
}
