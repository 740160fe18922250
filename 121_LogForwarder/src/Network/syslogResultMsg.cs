/*
 * Result of Client.Send, holding the number of bytes passed to the transport and the formatted
 * string before encoding. The byte count is 0 when no connection was available, and the string
 * includes the PRI prefix and any line break.
 */
namespace LogForwarder.Network
{
    public class syslogResultMsg
    {
        #region property
        private int _sentByte;
        private string _msg;

        public int SentByte
        {
            get { return _sentByte; }
            set { _sentByte = value; }
        }

        public string Msg
        {
            get { return _msg; }
            set { _msg = value; }
        }
        #endregion
    
        #region constructor
        public syslogResultMsg() { }
        public syslogResultMsg(int sentByte,string msg) {
            _msg = msg;
            _sentByte = sentByte;
        }
        #endregion
        
    }
}
