namespace AlmeZo.CALLEDOR.CmdProcessor.NET
{
    // Declared in no part: the plug-in interface CmdProcessor.NET's Job/cmdHandlerFactory call and
    // 042's handlers implement, written from those callers (not 131's ICmdHandler).
    public interface ICmdHandler
    {
        string CreateJob(string parameters, string connectionString, string userGuid, int defaultTimeout);
        void DoJob();
        string QueryResult(string strParam);
        string QueryProgress();
        bool IsExpired();
        void Cancel();
        void Remove();
    }
}
