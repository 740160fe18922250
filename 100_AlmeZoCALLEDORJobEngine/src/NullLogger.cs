using log4net.Core;
using log4net.Repository.Hierarchy;

namespace AlmeZo.CALLEDOR.JobEngine
{
    /// <summary>
    /// The ILog that Logger holds until a log is given: a logger of its own repository with every
    /// level switched off, so it logs nothing.
    /// </summary>
    class NullLogger : LogImpl
    {
        public NullLogger() : base(new Hierarchy { Threshold = Level.Off }.GetLogger("NullLogger"))
        {
        }
    }
}
