#if(!TMBC)
using log4net;
#else
using IPC.LogHandler;
#endif

namespace LogForwarder.Events
{
    class EventCenter
    {
        public EventCenter()
        {
        }
        ~EventCenter()
        {
        }
        public void AddEvent()
        {
        }
        public void SetEvent()
        {
        }
    }
}
