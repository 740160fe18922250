/*
 * Runs one scheduled forwarding job: it reads a SQL script file, fills its placeholders from
 * stored cursor values, queries the configured database, turns each returned row into a formatted
 * message and sends it to the syslog server. Do is the entry point and picks a path by event type,
 * going from GetScript to ExecuteScript or ExecuteScriptEx and then to SendLog or SendLogEx. While
 * rows are sent, the position reached is written back through UpdateCursor to the data source
 * profile and to EventSetting. GetScript reads those same settings, so the next query starts from
 * the last committed position. GetFormattedLog builds every message, and a daemon-wide flag
 * chooses between the CEF and TMCM layouts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery;
using LogForwarder.Config;
using LogForwarder.DataProvider;
using LogForwarder.Network;
using log4net;

namespace LogForwarder.Task
{
    /// <summary>
    /// Task item that runs the query-and-forward cycle, using LogServInfo, DbInfo, EventInfo,
    /// EventSetting, Facility, Severity, LogCommitCount and LogSendInterval, which it reads but
    /// does not declare.
    /// </summary>
    class QueryTaskItem : TaskItem
    {
        public static readonly ILog _log = LogManager.GetLogger(typeof(QueryTaskItem));
        /// <summary>
        /// One stopwatch is shared by every timed method, and each one resets it before starting,
        /// so a logged reading covers only the most recent query or send loop.
        /// </summary>
        private Stopwatch _watchMe = new Stopwatch();

        public QueryTaskItem(EventInfoItem info, EventSettingItem setting)
            : base(info, setting)
        {
        }

        /// <summary>
        /// Returns false only when the ping probe fails or a send reports failure on a path that
        /// keeps the send result. If GetScript fails, no query runs and Do still returns true.
        /// </summary>
        public override bool Do(WorkerFunc stopFunc)
        {
            Logger.Instance.DebugFormat(">>>> Start {0}.{1}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            bool bRet = true;

            // Only UDP targets are probed, and only when the environment does not skip the ping
            // step.
            bool bCheckPing = (!LogForwarderDaemon.ENVIRONMENT_INFO.IsPassingPingAction) && (LogServInfo.Protocol == ConnectionType.UDP) ;
            Logger.Instance.DebugFormat("Syslog server Info: IP = {0}, port = {1}, protocol = {2}, log = {3} , Ping before sending = {4}", LogServInfo.StrDestIp, LogServInfo.Port, LogServInfo.Protocol, EventInfo.GetCFG("name"), bCheckPing);
            // The next if has no braces and is the whole body of this one, so the reachability
            // probe runs only when bCheckPing is true. An unreachable server ends Do before Status
            // changes.
            if(bCheckPing  == true)
            if (!Network.Network.IsConnectedToInternet(LogServInfo.StrDestIp))
            {
                Logger.Instance.DebugFormat("Syslog server does not be reached: IP = {0}, port = {1}", LogServInfo.StrDestIp, LogServInfo.Port);
                Logger.Instance.DebugFormat("Canceling the sending log action : {0}", EventInfo.GetCFG("name"));
                return false;
            }

            // Every branch below sets Waiting only if Status is still Running, so a Stopped set by
            // SendLog is not overwritten.
            Status = TaskStatus.Running;
            string strSQL = "";
            if (GetScript(ref strSQL))
            {
                _log.DebugFormat("data source: type = {0}, name = {1}.",
                    DbInfo.Type.ToString(),
                    DbInfo.Type == dbType.Odbc ? DbInfo.Dsn : DbInfo.Server_name);
                _log.DebugFormat("query script = {0}.", strSQL);
                // cursorEx collects the cursor columns for the Ex query and send methods, while
                // cursorTime is the single cursor used by the default path.
                CursorDataEx cursorEx = new CursorDataEx();
                CursorData cursorTime = new CursorData();

                switch (EventInfo.InfoType)
                {
                    case (int)(eEventInfoType.EVENTINFOTYPE_DRIVEN_2):
                        
                        // Time-driven type: one cursor column, named by the "param_time" config
                        // entry, which SendLogEx stamps with the current time once sending closes.
                        cursorTime._strField = EventInfo.GetCFG("param_time");
                        cursorEx.AddData(cursorTime);

                        cursorEx.ReadOnly = true;
                        IDbProvider dbProvider = GetDataProvider(DbInfo);
                        try
                        {
                            // The provider is created here rather than inside ExecuteScriptEx
                            // because the agent list has to be known before any query is built.
                            // The finally block disposes it even if listing agents throws.
                            string[] agentIds = dbProvider.GetServerAgentIDs();
                            // get all logs for each agent id start 
                            foreach (string agentId in agentIds)
                            {
                                // Shutdown is checked before and after each agent's query and
                                // send, so at most one agent's batch is still in progress when a
                                // shutdown request arrives.
                                if(Shutdown == true)
                                break;
                                // GetScript has already filled {0} and {1} and rewritten {2} as a
                                // literal "{0}", so this second Format only inserts the agent id.
                                // Example: "... t > '{0}' AND d < '{1}' AND a = '{2}'" becomes
                                // "... t > 'T' AND d < 'D' AND a = '{0}'", and then the agent id
                                // replaces {0}.
                                string strSQLByAgent = string.Format(strSQL, agentId);

                                QueryDataResult resultByAgent = new QueryDataResult();
                                if (ExecuteScriptEx(strSQLByAgent, ref resultByAgent, ref cursorEx)) // get all logs for each agent id start 
                                {
                                    _log.InfoFormat("Execute successful for agent[{0}].", agentId);
                                    _log.InfoFormat("record count = {0}.", resultByAgent.Count);
                                }
                                // The count is checked even when the query failed, so whatever the
                                // result object holds decides whether anything is sent. The send
                                // result is not assigned to bRet on this path.
                                if (resultByAgent.Count != 0) // Send Log
                                {
                                    SendLogEx(resultByAgent, cursorEx, stopFunc);  // Send one by one
                                }
                                if (Shutdown == true)
                                break;
                            }
                           // Waiting is set once after all agents are done, not once per agent.
                           if (Status == TaskStatus.Running)
                                Status = TaskStatus.Waiting;
                        }
                        finally
                        {
                            if(dbProvider != null)
                                dbProvider.Dispose();
                        }

                        break;

                    case (int)(eEventInfoType.EVENTINFOTYPE_PARAMED_3):
                        // On this path the cursor column name comes from EventInfo.Parameter
                        // instead of a named config entry.
                        cursorTime._strField = EventInfo.Parameter;
                        cursorEx.AddData(cursorTime);

                        QueryDataResult resultPC = new QueryDataResult();
                        if (ExecuteScriptEx(strSQL, ref resultPC, ref cursorEx))
                        {
                            _log.Info("Execute successful.");
                            _log.InfoFormat("record count = {0}.", resultPC.Count);
                        }
                        if (resultPC.Count != 0)
                        {
                            // Only this branch, the PARAMED_4 loop and the default path pass the
                            // send result back as Do's return value.
                            bRet = SendLogEx(resultPC, cursorEx, stopFunc);  // Send one by one
                            if (Status == TaskStatus.Running)
                                Status = TaskStatus.Waiting;
                        }
                        break;

                    case (int)(eEventInfoType.EVENTINFOTYPE_PARAMED_4):
                        // b keeps the fetch loop going. It is cleared after every query and set
                        // again only when a full batch came back.
                        bool b = true;

                        // Two cursor columns are registered, id first and then time. SendLogEx
                        // leaves both out of the message text and writes both back to the profile
                        // after a commit.
                        cursorTime._strField = EventInfo.GetCFG("param_id");
                        cursorEx.AddData(cursorTime);

                        cursorTime._strField = EventInfo.GetCFG("param_time");
                        cursorEx.AddData(cursorTime);

                        while (b && !Shutdown)
                        {
                            // Fetch Logs
                            QueryDataResult resultPE = new QueryDataResult();

                            if (ExecuteScriptEx(strSQL, ref resultPE, ref cursorEx))
                            {
                                _log.Info("Execute successful.");
                                _log.InfoFormat("record count = {0}.", resultPE.Count);
                            }

                            b = false;

                            if (resultPE.Count != 0)
                            {
                                bRet = SendLogEx(resultPE, cursorEx, stopFunc);

                                // A batch of exactly 1000 rows is taken to mean more rows may
                                // remain. strSQL already holds the old cursor values, so GetScript
                                // reads the file again and formats it with the values SendLogEx
                                // just stored through UpdateCursor into EventSetting, and the next
                                // query starts after the last committed row.
                                if(resultPE.Count == 1000)
                                {
                                    b = true;
                                    _log.Debug("It needs to send the same log again");
                                    //restore the SQL file by reading file again
                                    GetScript(ref strSQL);
                                }
                            }
                        }
                        if (Status == TaskStatus.Running)
                            Status = TaskStatus.Waiting;
                        break;
                    default:
                        // Default path: one cursor column named by the "param" config entry. It
                        // uses ExecuteScript and SendLog, which checks stopFunc and waits between
                        // messages.
                        cursorTime._strField = EventInfo.GetCFG("param");
                        QueryDataResult result = new QueryDataResult();
                        if (ExecuteScript(strSQL, ref result, ref cursorTime))
                        {
                            _log.Info("Execute successful.");
                            _log.InfoFormat("record count = {0}.", result.Count);
                        }
                        if (result.Count != 0)
                        {
                            bRet = SendLog(result, cursorTime, stopFunc);  // Send one by one
                            if (Status == TaskStatus.Running)
                                Status = TaskStatus.Waiting;
                        }
                        break;

                }
            }
            Logger.Instance.DebugFormat("<<<< Leave {0}.{1}, bRet={2}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, bRet);
            return bRet;
        }

        /// <summary>
        /// Sends every row over one client connection and commits cursor positions along the way.
        /// It returns false if any send threw. It ignores stopFunc apart from logging, and it
        /// returns early after a commit caused by shutdown or by the end of sending.
        /// </summary>
        private bool SendLogEx(QueryDataResult result, CursorDataEx cursorEx, WorkerFunc stopFunc)
        {
            bool bRet = true;
            _log.InfoFormat("[SendLogEx] sending log to {0}, port {1}, Interval = {2}", LogServInfo.StrDestIp, LogServInfo.Port, LogSendInterval);
            LogServInfo.DebugDump();
            using (Client client = new Client(LogServInfo))
            {
                int iSendLogCount = 0;  //For Log Commit Count.
                bool bSendClose = false; // End of Sending log action by connection ended.

                // Setting counter
                _watchMe.Reset();
                _watchMe.Start();
                // The cursor column names are passed to GetFormattedLog as fields to leave out, so
                // cursor values are stored but never forwarded.
                List<string> notSentFields = new List<string>();
                for (int i = 0; i < cursorEx.Count; i++)
                {
                    CursorData cursorItem = cursorEx[i];
                    notSentFields.Add(cursorItem._strField);
                }

                for (int loop = 0; loop < result.Count; loop++)
                {
                    try
                    {
                        _log.DebugFormat("log#{0}. result.Count = {1}, bSendClose={2}", loop, result.Count, bSendClose);

                        // Formatting part
                        string strLog = GetFormattedLog(result, result[loop], notSentFields);
                        _log.DebugFormat("data = {0}.", strLog);
                        syslogResultMsg Rv = client.Send(new Message(Facility, Severity, strLog));
                        iSendLogCount++;

                        // Marking the last row as closing makes the commit check below fire for
                        // it, so the final position is always saved.
                        if ((bSendClose == false) && ( loop == result.Count-1)) bSendClose = true; // last message 
                    }
                    catch (Exception e)
                    {
                        // A send error ends the run. bSendClose forces one last commit of whatever
                        // was sent, and the function then returns inside the commit block.
                        bRet = false;
                        bSendClose = true;

                        // Stepping loop back by one makes result[loop] the last row that was
                        // actually sent, so the final commit does not record the row that failed.
                        // Example: if row 7 throws after rows 5 and 6 were sent since the last
                        // commit, the cursor is taken from row 6.
                        if (iSendLogCount > 0) {
                            --loop;
                        }
                        _log.ErrorFormat("[ERR] Close sending log action by connection ended : {0}", e.ToString());
                        // With nothing sent since the last commit, there is nothing new to record,
                        // so the method returns at once with false.
                        if (iSendLogCount == 0)
                            return bRet;
                    }

                    _log.DebugFormat("Send Log Count = {0}, Log Commit Count = {1}, Event Type = {2}", iSendLogCount, LogCommitCount, EventInfo.InfoType);

                    // A commit happens every LogCommitCount sends, on shutdown, or when closing
                    // with unsaved sends. Example: with LogCommitCount = 100, counts 100, 200 and
                    // so on commit. A count of 0 disables the periodic commits, leaving only
                    // shutdown and close.
                    if (((LogCommitCount > 0) && ((iSendLogCount % LogCommitCount) == 0)) || (Shutdown == true) || ((bSendClose == true ) && (iSendLogCount > 0)))
                    {
                        //Update cursor. Repeat(All with field)
                        _log.DebugFormat("Before update cursor info: iSendLogCount = {0}, LogCommitCount = {1}, Shutdown = {2}, bSendClose = {3}",iSendLogCount,LogCommitCount, Shutdown, bSendClose);
                        switch (EventInfo.InfoType)
                        {
                            case (int)(eEventInfoType.EVENTINFOTYPE_AID_1):
                                // Only the first cursor column is used. Its value is copied from
                                // the current row at the column's index, so the next query resumes
                                // after this row.
                                CursorData cursor_AID_1 = cursorEx[0]; // Sanitization rule , For LCSRAID - PR LCDE0003
                                cursor_AID_1._strValue = result[loop][cursor_AID_1._idxField];
                                UpdateCursor(cursor_AID_1);
                                // Resetting the count after a commit makes the modulo test above
                                // count from the last commit, and lets the error path tell whether
                                // anything is still unsaved.
                                iSendLogCount = 0;
                                break;
                            case (int)(eEventInfoType.EVENTINFOTYPE_PARAMED_3):
                            case (int)(eEventInfoType.EVENTINFOTYPE_PARAMED_4):
                                _log.DebugFormat("[Before updating parameter value, Event Type = 3,4] count = {0}", cursorEx.Count);

                                // UpdateData takes the cursor values from the whole row, and
                                // RecordCursorExInfo then writes every cursor column to the
                                // profile.
                                cursorEx.UpdateData(result[loop]);
                                RecordCursorExInfo(cursorEx);
                                iSendLogCount = 0;
                                break;

                            case (int)(eEventInfoType.EVENTINFOTYPE_DRIVEN_2):
                                _log.DebugFormat("[Before updating parameter value, Event Type = 5] count = {0}, SendClose = {1}, SendLogCount = {2}", cursorEx.Count, bSendClose, iSendLogCount);

                                // For the time-driven type, the periodic commits do nothing. The
                                // time cursor moves only when sending closes with rows sent.
                                // iSendLogCount is never reset here, so it keeps counting all
                                // sends in the run.
                                if (bSendClose && iSendLogCount > 0)
                                {
                                    // The new cursor is the local clock at commit time, not a row
                                    // value. In this custom format, T and Z are copied literally.
                                    cursorEx.UpdateData(EventInfo.GetCFG("param_time"), DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));
                                  
                                    RecordCursorExInfo(cursorEx);
                                }
                                break;
                        }

                        // Leaving here skips the stopwatch log at the end, so performance is
                        // reported only when the loop runs to completion without closing early.
                        if (Shutdown || bSendClose)
                        {
                            _log.DebugFormat("Ending the sending log action! : Shutdown[{0}] - SendClose[{1}] ", Shutdown, bSendClose);
                            return bRet; //Leave
                        }                       
                    }

                    _log.DebugFormat("stopFunc : {0} - next log", stopFunc);
                }
                _watchMe.Stop();
                _log.DebugFormat("[Performance] = {0} millisec.", _watchMe.ElapsedMilliseconds);
            } //end of using
            return bRet;
        }
        /// <summary>
        /// Sends rows one at a time with a pause between them, stops on the first send error or
        /// when stopFunc returns true, and commits the cursor periodically and once at the end. An
        /// empty exclusion list means every column is forwarded.
        /// </summary>
        private bool SendLog(QueryDataResult result, CursorData cursor, WorkerFunc stopFunc)
        {
            bool bRet = true;

            _log.InfoFormat("[SendLog] sending log to {0}, port {1}, Interval = {2}", LogServInfo.StrDestIp, LogServInfo.Port, LogSendInterval);
            // IPAddress.Parse throws on an invalid bind address, and that exception leaves SendLog
            // before any client is created.
            IPAddress ipDest = System.Net.IPAddress.Parse(LogServInfo.StrBindIp);

            using (Client client = new Client(LogServInfo))
            {
                int iSendLogCount = 0;  //For Log Commit Count.
                // iLastSent records the last row that was sent successfully. The final commit uses
                // it so a row that failed is never recorded as sent.
                int iLastSent = -1;
                // Setting counter
                _watchMe.Reset();
                _watchMe.Start();

                List<string> notSentFields = new List<string>();

                for (int loop = 0; loop < result.Count; loop++)
                {
                    try
                    {
                        _log.DebugFormat("log#{0}.", loop);

                        string strLog = GetFormattedLog(result, result[loop], notSentFields);
                        _log.DebugFormat("data = {0}.", strLog);
                        syslogResultMsg Rv = client.Send(new Message(Facility, Severity, strLog),3);
                        iSendLogCount++;
                        iLastSent = loop;
                    }
                    catch (Exception e)
                    {
                        bRet = false;
                        _log.ErrorFormat("[ERR]: {0}", e.Message);
                        break;
                    }

                    _log.DebugFormat("Send Log Count = {0}, Log Commit Count = {1}, Event Type = {2}", iSendLogCount, LogCommitCount, EventInfo.InfoType);

                    // Commits only for event types 1, 3 and 4, once at least LogCommitCount rows
                    // are unsaved. A LogCommitCount of 0 or less leaves only the final commit
                    // below.
                    if (((EventInfo.InfoType == 4 || EventInfo.InfoType == 3 || EventInfo.InfoType == 1) &&
                        (iSendLogCount >= LogCommitCount)) && (LogCommitCount > 0))
                    {
                        cursor._strValue = result[loop][cursor._idxField];
                        _log.DebugFormat("Field = {0}, new value = {1}", cursor._strField, cursor._strValue);
                        UpdateCursor(cursor);
                        iSendLogCount = 0;
                    }
                    // LogSendInterval is a pause in milliseconds after every row, including the
                    // last one.
                    Thread.Sleep(LogSendInterval);

                    // A stop request marks the task Stopped and ends the loop. The final commit
                    // below still records the rows sent so far.
                    if (stopFunc != null && stopFunc() == true)
                    {
                        _log.Debug("log sending Stopped");
                        Status = TaskStatus.Stopped;
                        break;
                    }

                    _log.DebugFormat("stopFunc : {0} - next log", stopFunc);
                }
                _watchMe.Stop();
                _log.DebugFormat("[Performance] = {0} millisec.", _watchMe.ElapsedMilliseconds);

                // iSendLogCount > 0 means at least one send succeeded, so iLastSent is a valid row
                // index here.
                if ((EventInfo.InfoType == 4 || EventInfo.InfoType == 3 || EventInfo.InfoType == 1) && (iSendLogCount > 0))
                {
                    cursor._strValue = result[iLastSent][cursor._idxField];
                    _log.DebugFormat("End Sending action  : Field = {0}, new value = {1}", cursor._strField, cursor._strValue);
                    UpdateCursor(cursor);
                    iSendLogCount = 0;
                }
            } //end of using
            return bRet;
        }

        /// <summary>
        /// Queries with a single cursor for the default path. Returns false if the provider or
        /// Fields2Keys throws, and logs the message. A new provider is created and disposed on
        /// every call.
        /// </summary>
        private bool ExecuteScript(string strScript, ref QueryDataResult result, ref CursorData cursor)
        {
            bool bRet = false;

            // Only a default case exists, so every database type takes this branch, and
            // GetDataProvider chooses the concrete provider.
            switch (DbInfo.Type)
            {
                default:
                    {
                        using (var db = GetDataProvider(DbInfo))
                        {
                            // Setting counter
                            _watchMe.Reset();
                            _watchMe.Start();

                            try
                            {
                                // Only the ID_2 query runs without a cursor. Types not listed here
                                // run no query, yet they still reach bRet = true with an empty
                                // result.
                                switch (EventInfo.InfoType)
                                {
                                    case (int)(eEventInfoType.EVENTINFOTYPE_ID_2):
                                        db.QueryData(strScript, ref result);
                                        break;
                                    case (int)(eEventInfoType.EVENTINFOTYPE_AID_1):
                                        db.QueryData(strScript, ref result, ref cursor);
                                        break;
                                    case (int)(eEventInfoType.EVENTINFOTYPE_PARAMED_3):
                                        db.QueryData(strScript, ref result, ref cursor);
                                        break;
                                }
                                bRet = true;
                                // Fields2Keys is called only after the query, and it receives the
                                // event's section name.
                                result.Fields2Keys(EventInfo.SectionName);
                            }
                            catch (Exception e)
                            {
                                _log.ErrorFormat("[ERR]: {0}", e.Message);
                                bRet = false;
                            }

                            _watchMe.Stop();
                            _log.DebugFormat("[Performance] = {0} millisec.", _watchMe.ElapsedMilliseconds);
                        }

                    }
                    break;
            }
            return bRet;
        }

        /// <summary>
        /// Query method used by the PARAMED_3, PARAMED_4 and time-driven paths. It passes the
        /// section name and the cursor collection to QueryDataEx and does not call Fields2Keys
        /// afterwards. It returns false on any exception.
        /// </summary>
        private bool ExecuteScriptEx(string strScriptByAgent, ref QueryDataResult result, ref CursorDataEx cursorEx)
        {
            bool bRet = false;
            switch (DbInfo.Type)
            {
                default:
                    {
                        using (IDbProvider db = GetDataProvider(DbInfo))
                        {
                            // Setting counter
                            _watchMe.Reset();
                            _watchMe.Start();

                            try
                            {
                                switch (EventInfo.InfoType)
                                {
                                    case (int)(eEventInfoType.EVENTINFOTYPE_PARAMED_3):
                                    case (int)(eEventInfoType.EVENTINFOTYPE_PARAMED_4):
                                        db.QueryDataEx(EventInfo.SectionName, strScriptByAgent, ref result, ref cursorEx);
                                        break;
                                    case (int)(eEventInfoType.EVENTINFOTYPE_DRIVEN_2):
                                        db.QueryDataEx(EventInfo.SectionName, strScriptByAgent, ref result, ref cursorEx);
                                        break;
                                }
                                bRet = true;
                            }
                            catch (Exception e)
                            {
                                _log.ErrorFormat("[ERR]: {0}", e.Message);
                                bRet = false;
                            }

                            _watchMe.Stop();
                            _log.DebugFormat("[Performance] = {0} millisec.", _watchMe.ElapsedMilliseconds);
                        }

                    }
                    break;
            }
            return bRet;
        }

        /// <summary>
        /// Never returns null. An unknown type gets a NullDbProvider, so callers can always use and
        /// dispose the result.
        /// </summary>
        private IDbProvider GetDataProvider(dbConnectInfo dbInfo)
        {
            switch (dbInfo.Type)
            {
                case dbType.Odbc:
                    return new OdbcDbProvider(dbInfo);
                case dbType.Sql:
                    return new SqlDbProvider(dbInfo);

                default:
                    _log.FatalFormat("Unknown data source type = {0}.", dbInfo.Type);
                    return new NullDbProvider();
            }
        }

        /// <summary>
        /// Matches the field against the multi-valued names ignoring case, using ToUpper under the
        /// current culture.
        /// </summary>
        private bool IsMultiActionField(string field)
        {
            string[] multiActionFields = new string[] { "DLPAction" };
            foreach (string item in multiActionFields)
            {
                if (field.ToUpper().CompareTo(item.ToUpper()) == 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Turns a raw column value into its display text through a UITranslator loaded from the
        /// UIMeta, StringTable and IDMapping files under the CM home path. A new translator is
        /// built for every field, and the result is wrapped in double quotes.
        /// </summary>
        private string GetMeaningfulDataEx(string field, string value)
        {
            _log.DebugFormat("==> GetMeaningfulDataEx() : field = {0}, value = {1}", field, value);
            
            string cmAppDataPath = CMConfiguration.GetCMHomePath() + "\\WebUI\\WebApp\\App_Data\\";
            string UIMetaPath = cmAppDataPath + "UIMeta.xml"; 
            string IDMappingPath = cmAppDataPath + "IDMapping.xml"; 
            string StringTablePath = cmAppDataPath + "StringTable.xml"; 

            UITranslator UITrans = new UITranslator(UIMetaPath, StringTablePath, IDMappingPath);
            // XML encoding is turned off because the text goes into a syslog message, not into
            // XML.
            UITrans.SetXmlEncode(false);

            return string.Format("\"{0}\"", UITrans.GetValueDisplayNameByValue(field, value));
        }
           
        /// <summary>
        /// Maps a raw value to display text in two steps: the ID mapping table first, then the
        /// string table. If either wrapper is missing, the value is returned unchanged.
        /// </summary>
        private string GetMeaningfulData(string field, string parameter)
        {
            _log.DebugFormat("==> GetMeaningfulData() : field = {0}, parameter = {1}", field, parameter);

            IDMappingWrapper idMapping = IDMapping;
            StringTableXmlWrapper stringTable = StringTable;
            if ((idMapping == null) || (stringTable == null))
            {
                _log.Debug("idMapping or stringTable is NULL!");
                return parameter;
            }
            string productName = "SLF_PRODUCT_TVCS";
            if (IsMultiActionField(field))
            {
                // Handle DLP ACTION follow the logic of SAC
                string[] actions = parameter.Split(',');
                parameter = string.Empty;
                foreach (string actionNum in actions)
                {
                    string temp = actionNum;

                    string idMappingid = idMapping.GetNamebyStringIDFromIDMappingTable(actionNum, productName, field);
                    if (idMappingid != null && idMappingid != string.Empty)
                        temp = idMappingid;


                    string s = stringTable.GetDisplayNameByID(temp, productName, field);

                    // A separator is added only between two non-empty parts, so no comma can lead
                    // or trail.
                    if (parameter.Length > 0 && s.Length > 0)
                        parameter += ",";
                    parameter += s;
                }
            }
            else
            {
                string idMappingid = idMapping.GetNamebyStringIDFromIDMappingTable(parameter, productName, field);
                if (idMappingid != null && idMappingid != string.Empty)
                    parameter = idMappingid;

                string r = stringTable.GetDisplayNameByID(parameter, productName, field);
                // An empty or null display name keeps the mapped id, so an unknown value still
                // yields something readable.
                if (r != null && r != string.Empty)
                    parameter = r;

                // Quotes are added only in non-CEF mode.
                if (LogForwarderDaemon.IsCEFFormatSupportted == false)
                    parameter = string.Format("\"{0}\"", parameter);
            }

            _log.DebugFormat("<== GetMeaningfulData() : {0}", parameter);
            
            return parameter;
        }

        /// <summary>
        /// Parses with the current culture and writes month abbreviation, day, year and 24-hour
        /// time using invariant names, then appends " GMT+00:00". The time itself is not converted
        /// to another zone. Returns false and leaves dt untouched if parsing fails.
        /// </summary>
        private bool Transfer2ArcSightTimeStampFormat(string value, ref string dt)
        {
            if (DateTime.TryParse(value, out DateTime dt2))
            {
                dt = dt2.ToString(@"MMM dd yyyy HH:mm:ss", DateTimeFormatInfo.InvariantInfo) + " GMT+00:00";
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Matches ignoring case and scans the whole list even after a match, logging once per
        /// match.
        /// </summary>
        private bool IsNotSentField(string field, List<string> ltNotSent)
        {
            bool bRet = false;
            foreach (string item in ltNotSent)
            {
                if (field.ToUpper() == item.ToUpper())
                {
                    _log.DebugFormat("Ignore {0} information!", field);
                    bRet = true;
                }
            }

            return bRet;
        }
        /// <summary>
        /// Builds one message: fixed prefix values first, then one extension per result key. Keys,
        /// fields and row cells are matched by position, so index i must refer to the same column
        /// in all three.
        /// </summary>
        private string GetFormattedLog(QueryDataResult result, QueryDataRow queryDataRow, List<string> ltNotSent)
        {
            _log.DebugFormat("GetFormattedLog -- Enter");
            TIMLogFormat timLog = new TIMLogFormat();
            List<string> fields = result.Fields;
            List<string> ltKey = result.Keys;
            _log.DebugFormat("fields count = {0}, ltKey count = {1}", fields.Count, ltKey.Count); ;

            // Generate time stamp data
            int idxTimeStamp = fields.FindIndex(item => item == "TimeStamp");
            // The timestamp comes from a column named exactly "TimeStamp", with case taken into
            // account. If the column is missing or lies past the end of the row, the timestamp is
            // "NA".
            if (idxTimeStamp >= 0 && idxTimeStamp < queryDataRow.Count)
                timLog.Prefixs.TimeStamp = queryDataRow[idxTimeStamp];
            else
                timLog.Prefixs.TimeStamp = "NA";

            // Generate host data
            timLog.Prefixs.Host = LogServInfo.Host;

            // Generate event id data
            timLog.Prefixs.Event_ID = EventInfo.EventId.ToString();

            // Generate Name data
            timLog.Prefixs.Name = EventInfo.GetCFG("name");

            // Generate serverity data
            int iSeverity = Severity;
            // A per-event "severity" entry overrides the task default only if it parses as an
            // integer. An empty or non-numeric value keeps the default.
            string strSeverity = EventInfo.GetCFG("severity");
            if (strSeverity != null && strSeverity != "")
            {
                int iValue = 0;
                if (int.TryParse(strSeverity, out iValue))
                    iSeverity = iValue;
            }
            timLog.Prefixs.Severity = iSeverity.ToString();

            // Generate facility data
            timLog.Prefixs.Facility = Facility.ToString();

            // Get metadata
            FormatConfiguration formatSection = null;
            FormatCollection formatCollection = null;
            // The format section gives, for each field, which log layouts may carry it. An empty
            // section name leaves formatCollection null.
            if (EventInfo.SectionName != string.Empty)
            {
                formatSection = (FormatConfiguration)ConfigurationManager.GetSection(EventInfo.SectionName);
                if (formatSection != null)
                {
                    formatCollection = formatSection.Formats;
                }
            }

            // Generate other fields
            for (int i = 0; i < ltKey.Count; i++)
            {
                string strKey = ltKey[i];

                _log.DebugFormat("Key = {0}", strKey);

                // These two keys replace the header name and event id set above and are not added
                // as extensions.
                if (strKey == "CEF_HEADER_NAME") //CEF Header Name
                {
                    timLog.Prefixs.Name = queryDataRow[i];
                    _log.DebugFormat("CEF_HEADER_NAME = {0} ", queryDataRow[i]);
                    continue;
                }
                else if (strKey == "CEF_HEADER_DEVICE_EVENT_CLASS_ID")// EventID
                {
                    timLog.Prefixs.Event_ID = queryDataRow[i];
                    _log.DebugFormat("CEF_HEADER_DEVICE_EVENT_CLASS_ID = {0} ", queryDataRow[i]);
                    continue;
                }
                else if (IsNotSentField(strKey, ltNotSent))
                {
                    continue; // GUID Key
                }
                else if (LogForwarderDaemon.IsCEFFormatSupportted)
                {
                    // In CEF mode a field is sent only if its format entry includes the CEF flag,
                    // and empty or whitespace values are skipped.
                    if ((formatCollection[fields[i]].Log_Supportted & FormatElement.LOG_FORMAT.CEF) != FormatElement.LOG_FORMAT.CEF)
                    {    
                        _log.DebugFormat("Ignore {0} information, because the field not supportted on CEF logs!", fields[i]);
                        continue;
                    }

                    if (queryDataRow[i] == null || queryDataRow[i].Trim() == string.Empty)
                    {
                        _log.DebugFormat("Ignore {0} information, because the value is empty!", strKey);
                        continue;
                    }

                    // PR: TMTM100365, write resource for a Custom String field which value is not empty
                    if (strKey != "cnt" && strKey.StartsWith("cn") || strKey.StartsWith("cs") || strKey.StartsWith("deviceCustomDate") || strKey.StartsWith("c6a") || strKey.StartsWith("cfp"))
                    {
                        // This block runs for custom keys because && binds tighter than ||: keys
                        // starting with "cn" other than "cnt", and every key starting with "cs",
                        // "deviceCustomDate", "c6a" or "cfp". Each gets a companion "<key>Label"
                        // extension holding the string table name with spaces turned into
                        // underscores, or the raw field name if no name is found.
                        string labelName = string.Format("{0}Label", strKey);
                        string labelValue = StringTable.GetDisplayNameByID(result.GetTMCMKey(i), "SLF_PRODUCT_TVCS", "AdHocField");
                        if (labelValue != null)
                        {
                            labelValue = labelValue.Replace(' ', '_');
                        }
                        else
                        {
                            labelValue = fields[i];
                        }
                        string strLabel = string.Format("{0}", labelValue); // Extension Custom String label
                        timLog.Extensions.Add(labelName, strLabel); // Extension Custom String label
                        _log.DebugFormat("CEF Extension Label Name = {0}, Value = {1}", labelName, strLabel);
                    }
                    
                    
                    // Transfer date data 
                    if ((strKey == "rt") || (strKey == "end") || strKey.StartsWith("deviceCustomDate"))
                    {
                        // rt, end and deviceCustomDate keys are rewritten to the timestamp form.
                        // If parsing fails, control falls through and the raw value is sent as is.
                        string dt = string.Empty;
                        if (Transfer2ArcSightTimeStampFormat(queryDataRow[i], ref dt))
                        {
                            timLog.Extensions.Add(strKey, dt);
                            continue; // processed!
                        }
                        else
                        {
                            _log.DebugFormat("Transfer date format to ArcSigt format failed! -- {0}", queryDataRow[i]);
                        }
                    }

                    timLog.Extensions.Add(strKey, queryDataRow[i]);
                }
                else
                {
                    // In TMCM mode a field is sent only if its format entry includes the TMCM
                    // flag. The extension name is the string table display name with spaces
                    // replaced by underscores, or "N/A", and the value is the quoted display text.
                    if ((formatCollection[fields[i]].Log_Supportted & FormatElement.LOG_FORMAT.TMCM) != FormatElement.LOG_FORMAT.TMCM)
                    {
                        _log.DebugFormat("Ignore {0} information, because the field not supportted on TMCM logs!", fields[i]);
                        continue;
                    }

                    string strDesciption = "N/A";
                    if (strKey != null)
                        strDesciption = StringTable.GetDisplayNameByID(strKey, "SLF_PRODUCT_TVCS", "AdHocField");
                    if (strDesciption != null)
                    {
                        strDesciption = strDesciption.Replace(' ', '_');
                    }
                    else
                    {
                        strDesciption = "N/A";
                    }
                    timLog.Extensions.Add(strDesciption, GetMeaningfulDataEx(strKey, queryDataRow[i]));
                }
            }

            //Finished, Extensions are attached on the tail
            return timLog.GetFormatted();
        }

        /// <summary>
        /// Writes every cursor column in collection order. Each write is a separate profile update,
        /// so a failure on one column does not stop the others.
        /// </summary>
        private void RecordCursorExInfo(CursorDataEx cursorEx)
        {
            _log.DebugFormat("RecordCursorExInfo: cursorEx count = {0}", cursorEx.Count);
            for (int i = 0; i < cursorEx.Count; i++)
            {
                UpdateCursor(cursorEx[i]);
            }
        }

        /// <summary>
        /// Stores one cursor value under the event's section in the data source profile. On success
        /// the same value is copied into EventSetting, which is what GetScript reads when it builds
        /// the next query.
        /// </summary>
        private void UpdateCursor(CursorData cursor)
        {
            string strProfileName = "DataSource_Localhost";

            ConfigINI conf = new ConfigINI();

            // The profile name comes from the source_name entry of the [source] INI section. If
            // the read fails, the default profile name is used.
            if (conf.GetValue("source", "source_name", ref strProfileName) == false)
                strProfileName = "DataSource_Localhost";
            _log.DebugFormat("Profile name - {0}", strProfileName);
            if (strProfileName != "")
            {
                DataSrcProfile profile = new DataSrcProfile(strProfileName);
                // If the profile file is missing, nothing is stored and EventSetting is left
                // unchanged, so the next query repeats rows that were already sent.
                if (profile.IsFileExist())
                {
                    _log.DebugFormat("Before Set value :  {0} - {1} - {2}", EventInfo.SectionName, cursor._strField, cursor._strValue);
                    if (profile.SetValue(EventInfo.SectionName, cursor._strField, cursor._strValue))
                    {
                        EventSetting.SetCFG(cursor._strField, cursor._strValue);
                        _log.DebugFormat("updated data cursor: profile name = {0}, event name = {1}, id = {2}, cursor = {3}:{4}",
                                strProfileName, EventInfo.SectionName, EventInfo.EventId, cursor._strField, cursor._strValue);
                    }
                    else
                    {
                        _log.DebugFormat("failed to update data cursor: profile name = {0}, event name = {1}, id = {2}, cursor = {3}:{4}",
                        strProfileName, EventInfo.SectionName, EventInfo.EventId, cursor._strField, cursor._strValue);
                    }
                }

                else
                    _log.ErrorFormat("can't update data cursor, profile is not exist. source name = {0}.", strProfileName);
            }
        }
        /// <summary>
        /// Keeps only the text before the first ';'. "123;abc" gives "123", and a value without ';'
        /// is returned whole. A null value makes Split throw, and GetScript's catch turns that into
        /// a false result.
        /// </summary>
        private string CheckParameterValue(string parameter)
        {
            string[] sParam = parameter.Split(';');

            return sParam[0];
        }


        /// <summary>
        /// Reads the script file anew on every call and fills its Format placeholders from the
        /// current EventSetting values. Config entries in EventInfo name the settings to read.
        /// Returns false for an unknown type or a failure inside the try block.
        /// </summary>
        private bool GetScript(ref string script)
        {
            _log.DebugFormat("==>[GetScript]script");

            bool bRet = false;
            //Read script file.
            StreamReader reader = new StreamReader(Script_file);
            try
            {
                script = reader.ReadToEnd();

                //for each type, execute a date cursor.
                switch (EventInfo.InfoType)
                {
                    // ID_2 scripts are used exactly as read, with no placeholders filled.
                    case (int)(eEventInfoType.EVENTINFOTYPE_ID_2):
                        bRet = true;
                        break;

                    case (int)(eEventInfoType.EVENTINFOTYPE_PARAMED_3):
                        // The "param" config entry holds the name of the setting, and that
                        // setting's value fills {0}.
                        string strParameter = EventInfo.GetCFG("param");

                        string strValue = EventSetting.GetCFG(strParameter);

                        script = string.Format(script, CheckParameterValue(strValue));

                        bRet = true;
                        break;

                    case (int)(eEventInfoType.EVENTINFOTYPE_DRIVEN_2):
                        string cfg_time = EventInfo.GetCFG("param");

                        string data_time = EventSetting.GetCFG(cfg_time);
                        string cfg_pararm_time = EventInfo.GetCFG("param_time");
                        string pararm_time = EventSetting.GetCFG(cfg_pararm_time);

                        // {0} is the stored time cursor and {1} is the setting named by "param".
                        // {2} is written back as "{0}" so Do can insert each agent id later.
                        script = string.Format(script, CheckParameterValue(pararm_time), CheckParameterValue(data_time) , "{0}");

                        bRet = true;
                        break;

                    case (int)(eEventInfoType.EVENTINFOTYPE_PARAMED_4):
                        string cfg_id = EventInfo.GetCFG("param_id");
                        string id = EventSetting.GetCFG(cfg_id);

                        string cfg_pararm_time2 = EventInfo.GetCFG("param_time");
                        string pararm_time2 = EventSetting.GetCFG(cfg_pararm_time2);

                        // {0} is the stored id cursor and {1} is the stored time cursor, the same
                        // pair SendLogEx writes back after each commit.
                        script = string.Format(script, CheckParameterValue(id), CheckParameterValue(pararm_time2));
                        bRet = true;
                        break;

                    // Types with no case here build no script, so Do runs no query for them.
                    default:
                        _log.InfoFormat("Unknown event type = {0}.", EventInfo.InfoType);
                        bRet = false;
                        break;
                }
            }
            catch (Exception e)
            {
                bRet = false;
                _log.ErrorFormat("read script file failed. path = {0}.", Script_file);
                _log.ErrorFormat("err = {0}.", e.Message);
            }
            finally
            {
                reader.Close();
            }
            _log.DebugFormat("[SQL Script]script = {0}", script);
            _log.DebugFormat("<==[GetScript]script");

            return bRet;
        }
    }
}
