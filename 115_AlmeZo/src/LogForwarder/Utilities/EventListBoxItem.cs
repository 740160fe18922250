/*
 * Plain holder for one event's label text, section name, event ID and enabled flag, all set by the
 * constructor and all writable afterwards. ToString returns only Text, so anything that renders
 * the object through ToString shows the label while the other three values stay on the object.
 */
namespace LogForwarder.Utilities
{
    internal class EventListBoxItem
    {
        private string _sectionName;
        public string SectionName
        {
            get { return _sectionName; }
            set { _sectionName = value; }
        }
        
        private string _text;
        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        private string _eventId;
        public string EventId
        {
            get { return _eventId; }
            set { _eventId = value; }
        }

        private bool _enabled;
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public override string ToString()
        {
            return Text;
        }
        
        public EventListBoxItem(string text, string section, string id, bool enabled)
        {
            _text = text;
            _sectionName = section;
            _eventId = id;
            _enabled = enabled;
        }
        
        ~EventListBoxItem()
        {
        }
    }
}
