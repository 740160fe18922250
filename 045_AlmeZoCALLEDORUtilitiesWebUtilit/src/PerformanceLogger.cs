// Written from its callers (ACLProvider): no part defines PerformanceLogger; it logs how long the named block took.
using System;
using System.Diagnostics;
using log4net;

namespace AlmeZo.CALLEDOR.Utilities.Performance
{
    public sealed class PerformanceLogger : IDisposable
    {
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(PerformanceLogger));
        private readonly string m_name;
        private readonly Stopwatch m_watch = Stopwatch.StartNew();

        public PerformanceLogger(string name) { m_name = name; }

        public void Dispose() { m_logger.DebugFormat("{0} took {1} ms", m_name, m_watch.ElapsedMilliseconds); }
    }
}
