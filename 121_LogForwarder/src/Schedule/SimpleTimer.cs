// Written from its callers (LogForwarderDaemon): triggers the worker at the start and then every Enable() interval
// until Terminal().
using System.Threading;
using LogForwarder.Task;

namespace LogForwarder.Schedule
{
    internal class SimpleTimer
    {
        private readonly SimpleWorker _worker;
        private readonly ManualResetEvent _terminal = new ManualResetEvent(false);
        private uint _interval = uint.MaxValue;

        public SimpleTimer(ref SimpleWorker worker) { _worker = worker; }

        public void Enable(uint ms) { _interval = ms; }

        public void LastJobDone() { }

        public void Standby()
        {
            int wait = 1000;
            while (!_terminal.WaitOne(wait))
            {
                _worker.HereComesTheJob();
                wait = (int)_interval;
            }
            _worker.Terminal();
        }

        public void Terminal() { _terminal.Set(); }
    }
}
