/*
 * Connects the log receive-and-send pipeline and the database data sender to shared config and
 * status managers. Construction loads all config and starts the receiver at once. Start and Stop
 * control only collection and sending; the receiver keeps running until the finalizer stops it.
 */
namespace TicAgent4MDR
{
    class TicAgent
    {

        private readonly LogReceiver logReceiver;
        private readonly LogSender logSender;
        private readonly DbDataSender dbDataSender;

        public TicAgent()
        {
            // Order matters: the agent config must be loaded before the filter and DB-collect
            // managers read its XMLLuwakAgentConf.
            LuwakManager.Instance.LoadConfig();
            LuwakAgentConfigManager.Instance.LoadConfig("TIC_agent_MDR.xml");
            FilterManager.Instance.LoadConfig(LuwakAgentConfigManager.Instance.XMLLuwakAgentConf);
            DbCollectManager.Instance.LoadConfig(LuwakAgentConfigManager.Instance.XMLLuwakAgentConf);
            StatusManager.Instance.StartSaverTimer();

            logSender = new LogSender();
            // The receiver is given the sender, so the receive side is linked to the sending side
            // from construction.
            logReceiver = new LogReceiver(ref logSender);

            dbDataSender = new DbDataSender();
            logReceiver.Start();
        }

        ~TicAgent()
        {
            if (logReceiver != null)
                logReceiver.Stop();
        }

        public void Start()
        {
            LuwakManager.Instance.LoadConfig();
            DbCollectManager.Instance.Start();
            logSender.Start();
            dbDataSender.Start();
        }

        public void Stop()
        {
            DbCollectManager.Instance.Stop();
            logSender.Stop();
            dbDataSender.Stop();
            // Status is saved last, after collection and both senders have stopped.
            StatusManager.Instance.SaveStatus();
        }

        public void ReloadConfig()
        {
            LuwakManager.Instance.LoadConfig();
            LuwakAgentConfigManager.Instance.SetupEnvironment();

            StatusManager.Instance.IninitalServerInstance();
        }
    }
}
