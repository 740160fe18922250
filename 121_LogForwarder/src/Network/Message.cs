/*
 * Syslog message holding facility, severity level and text; Client.Send puts GetPRI in angle
 * brackets before the text.
 */
namespace LogForwarder.Network
{
    public class Message
    {
        #region property

        private int _facility;
        private int _level;
        private string _text;

        public int Facility
        {
            get { return _facility; }
            set { _facility = value; }
        }

        public int Level
        {
            get { return _level; }
            set { _level = value; }
        }

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }
        #endregion

        #region methods
        /// <summary>
        /// Computes the syslog priority as Facility * 8 + Level; facility 4 with level 2 gives 34.
        /// Neither value is range-checked, so inputs outside facility 0-23 and severity 0-7 give
        /// priorities outside the usual 0-191.
        /// </summary>
        public int GetPRI()
        {
            return Facility * 8 + Level;
        }

        #endregion

        #region constructor
        public Message() { }
        public Message(int facility,int level,string text)
        {
            _facility = facility;
            _level = level;
            _text = text;
        }
        #endregion 

    }
}
