/*
 * Holds the single log4net logger this engine writes to. It starts as a NullLogger, and
 * SetInstance replaces it but refuses null, so Instance is never null.
 */
using System;
using log4net;
using log4net.Config;

namespace AlmeZo.CALLEDOR.JobEngine
{
    class Logger
    {
        static private ILog s_instance;

        static Logger()
        {
            s_instance = new NullLogger();
        }

        static public ILog Instance
        {
            get { return s_instance; }
        }
        static public void SetInstance(ILog logger)
        {
            if (logger == null)
                throw new ArgumentNullException();
            s_instance = logger;
        }
    }
}
