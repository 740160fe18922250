using System;

namespace AlmeZo.CALLEDOR.LogProcessor
{
	/// <summary>
	/// LogSignature is the primary key for the searching of log meta of CALLEDOR logs.
    /// The general form is "@major.@minor" if major-version is the same but minor-version is different,
    /// the @minor should be changed.
	/// </summary>
	public class LogSignature
	{
		/// <summary>
		/// Label "msgId,major,minor", e.g. "12,1,0", identifies the log version.
		/// </summary>
		private int m_msgId;
		private string m_major;
		private string m_minor;
        private string m_label;
        private string m_name;
        private string m_xpathOfDequeueNode;
        private LogType m_logType;

        public LogSignature(string tag, int msgId, string major, string minor)
		{
            m_msgId = msgId;
			m_major = major;
			m_minor = minor;
            m_name = "";

            m_label = String.Format("{0},{1},{2}", m_msgId, m_major, m_minor);
            // The tag must name a LogType member, compared case-insensitively, or Enum.Parse
            // throws.
            m_logType = (LogType)Enum.Parse(typeof(LogType), tag, true);
            m_xpathOfDequeueNode = this.formatXPathOfDequeueNode(tag);
        }

        public LogSignature(string tag, int msgId, string major, string minor, String name)
        {
            m_msgId = msgId;
            m_major = major;
            m_minor = minor;
            m_name = name;

            m_label = String.Format("{0},{1},{2}", m_msgId, m_major, m_minor);
            m_logType = (LogType)Enum.Parse(typeof(LogType), tag, true);
            m_xpathOfDequeueNode = this.formatXPathOfDequeueNode(tag);
        }

        public LogType LogType
        {
            get { return m_logType; }
        }

        public int MsgId
        {
            get { return m_msgId; }
        }

        public string Label
        {
            get { return m_label; }
        }

        public string XPathOfDequeueNode
        {
            get { return m_xpathOfDequeueNode; }
        }

        /// <summary>ToString should return ([major version].[minor version])</summary>
        /// <remarks>ToString() may be changed to this format May 31, 2007, 12nd meeting, 
        /// "[meg id] v[major version].[minor version]"</remarks>
        public override string ToString()
        {
            if (m_name.Length > 0)
            {
                return String.Format("{0}({3}) v{1}.{2}", m_name, m_major, m_minor, m_msgId);
            }

            return String.Format("LogId:{0} v{1}.{2}", m_msgId, m_major, m_minor);
        }

        private string formatXPathOfDequeueNode(string tag)
        {
            return String.Format("//{3}[@msgID='{0}']/Version[@major='{1}'][@minor='{2}']/Dequeue",
                m_msgId, m_major, m_minor, tag);
        }
	}
}
