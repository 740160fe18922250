// Types the LogForwarder code uses but declares nowhere, written from their callers with only the members they call.
namespace LogForwarder.DataProvider
{
    public enum dbType { Unknown, Sql, Odbc }

    internal interface IDbProvider : System.IDisposable
    {
        void QueryData(string strScript, ref QueryDataResult result);
        void QueryData(string strScript, ref QueryDataResult result, ref CursorData cursor);
        void QueryData(string sectionName, string strScript, ref QueryDataResult result, ref CursorData cursor);
        void QueryDataEx(string strScript, ref QueryDataResult result, ref CursorDataEx cursorEx);
        void QueryDataEx(string sectionName, string strScript, ref QueryDataResult result, ref CursorDataEx cursorEx);
        string[] GetServerAgentIDs();
    }
}

namespace LogForwarder.Network
{
    // Not 030's ConnectionType (an iVP rule table row): the syslog protocol names that config.ini's "Protocol" gives.
    public enum ConnectionType { UDP, TCP, STCP }

    public interface ILogFormat
    {
        string GetFormatted();
    }
}

namespace LogForwarder.Task
{
    internal enum TaskStatus { Waiting, Running, Stopped, Failed }

    internal enum SchedulerStatus { Pending, Triggering }
}

namespace LogForwarder
{
    // events.ini "type" values: 0 the test task, 1 to 5 query tasks, 6 a group (LogForwarderDaemon.GenerateTaskList).
    internal enum EventType { EVENT_SecurityLog = 0, EVENT_CUSTOM = 1, EVENT_VIRUS = 2, EVENT_NETWORKVIRUS = 3, EVENT_SYSTEM = 4, EVENT_LICENSE = 5, EVENT_GROUP = 6 }

    // The query kinds of QueryTaskItem (its log lines name types 3, 4 and 5).
    internal enum eEventInfoType { EVENTINFOTYPE_AID_1 = 1, EVENTINFOTYPE_ID_2 = 2, EVENTINFOTYPE_PARAMED_3 = 3, EVENTINFOTYPE_PARAMED_4 = 4, EVENTINFOTYPE_DRIVEN_2 = 5 }

    // The order of LogForwarderGuardian's wait handles.
    internal enum EventWaitHandleIndex { ExitEvent = 0, INIChangedEvent = 1 }

    // The IPC requests the process manager sends and their replies.
    public enum SystemInternalMessage : short
    {
        GUARDIAN_STOP_SERVICE_REQ = 1, GUARDIAN_STOP_SERVICE_RES = 2,
        GUARDIAN_GET_PROCESS_STATUS_REQ = 3, GUARDIAN_GET_PROCESS_STATUS_RES = 4,
        LOGFWD_UPGRADE_DB_REQ = 5, LOGFWD_UPGRADE_DB_RES = 6
    }

    internal static class StreamBufferString
    {
        // The status reply's strings, read back by IPCBufferReader.PopUnicodeStrFromAsciiStr.
        public static AlmeZo.CALLEDOR.Utilities.IPC.StreamBuffer AddString(this AlmeZo.CALLEDOR.Utilities.IPC.StreamBuffer b, string s) { return b.AddAnsiStr(s); }
    }
}
