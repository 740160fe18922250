// Written from its caller (Program): the --debug=<file> log; without a file name nothing is written.
using System;
using System.IO;

namespace RestfulServiceSetupUtility.NET
{
    internal class Logger : IDisposable
    {
        private StreamWriter m_writer;

        public static Logger GetInstance(string strFileName)
        {
            return new Logger { m_writer = string.IsNullOrEmpty(strFileName) ? null : new StreamWriter(strFileName, true) { AutoFlush = true } };
        }

        public void Debug(string strMessage)
        {
            if (m_writer != null) m_writer.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1}", DateTime.Now, strMessage);
        }

        public void Dispose()
        {
            if (m_writer != null) m_writer.Dispose();
            m_writer = null;
        }
    }
}
