/*
 * Keeps a table of jobs keyed by job ID and serves numbered actions against it: it creates a job
 * from a plugin handler and runs it on the thread pool, cancels it, and answers result or progress
 * queries with JSON. The table is shared by the caller's thread, pool threads in RunJob and a
 * cleaner thread. Every access to the table goes through _jobsLock. The constructor starts the
 * cleaner thread, which runs until Stop clears _running.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using log4net;
using Newtonsoft.Json;
using AlmeZo.CALLEDOR.CmdProcessor.NET.CmdHandler.Inventory;

namespace AlmeZo.CALLEDOR.CmdProcessor.NET
{
    class CmdProcessor
    {
        #region Enum

        /// <summary>
        /// Action codes start at 1001, so QueryJob is 1002, QueryJobProgress 1003, CancelJob 1004
        /// and CDTAction 1005. The number arrives in the IPC request.
        /// </summary>
        public enum eAction
        {
            NewJob = 1001,
            QueryJob,
            QueryJobProgress,
            CancelJob,
            CDTAction
        }

        /// <summary>
        /// Returned to the caller as an int: Success 0, Failed 1, InvalidParams 2, JobNotExist 3.
        /// </summary>
        public enum eStatus 
        {
            Success,
            Failed,
            InvalidParams,
            JobNotExist
        }
        
        #endregion
        
        /// <summary>
        /// Thread-pool entry point that blocks while the handler's DoJob runs. If a cancel arrived
        /// meanwhile, Execute returns Removed, and the job is dropped from the table here;
        /// CancelJob removes a job itself only when Cancel already reports Removed.
        /// </summary>
        public void RunJob(object obj)
        {
            Job job= (Job) obj;
            Job.eState state = job.Execute();

            if (state == Job.eState.Removed)
            {
                lock (_jobsLock)
                {
                    _jobs.Remove(job.JobID);
                }
            }
        }

        /// <summary>
        /// Dispatches one action and returns an eStatus as int. The response is set only on paths
        /// that produce output; otherwise it keeps the caller's value.
        /// </summary>
        public int handleMessage(int action, int cmdID, string param, string param2, ref string response)
        {
            string jobID = null;
            Job job = null;
            eStatus ret = eStatus.Failed;

            // Rejects codes outside 1001 to 1005; for example, 1006 returns InvalidParams (2).
            // CDTAction passes this check but has no case below, so it returns Failed.
            if (false == Enum.IsDefined(typeof(eAction), action))
            {
                ret = eStatus.InvalidParams;
                return (int)ret;
            }

            eAction act = (eAction) action;

            switch (act)
            {   
                case eAction.NewJob:
                    ICmdHandler cmdHandler = _factory.getCmdHandler(cmdID);

                    // The factory returns null when the mapped class is not found in its DLL, and
                    // that becomes InvalidParams.
                    if (null == cmdHandler)
                    {
                        ret = eStatus.InvalidParams;
                    }
                    else
                    {
                        string timeoutString = param2;
                        // param goes to the handler as its job input and param2 as a timeout
                        // string, with _defaultTimeout as the fallback. The returned job ID keys
                        // the table.
                        jobID = cmdHandler.CreateJob(param, _dbConnString, timeoutString, _defaultTimeout);
                        job = new Job(cmdHandler, jobID);

                        // The job is added before it is queued, so a cancel or query for the
                        // returned ID finds it even before the pool thread starts. A duplicate ID
                        // makes Add throw.
                        lock (_jobsLock)
                        {
                            _jobs.Add(jobID, job);
                        }

                        ThreadPool.QueueUserWorkItem(RunJob, job);
                        
                        ret = eStatus.Success;
                        response = jobID;
                    }
                    break;

                case eAction.CancelJob:
                    jobID = param;
                    job = null;
                    // The status stays JobNotExist unless the ID is in the table, and a missing ID
                    // leaves response untouched.
                    ret = eStatus.JobNotExist;

                    lock (_jobsLock)
                    {
                        if (_jobs.ContainsKey(jobID))
                        {
                            job = _jobs[jobID];
                        }
                    }

                    if (null != job)
                    {
                        // A running job only moves to Cancelling and stays in the table until
                        // RunJob removes it. Any other state is removed at once.
                        if (job.Cancel() == Job.eState.Removed)
                        {
                            lock (_jobsLock)
                            {
                                _jobs.Remove(jobID);
                            }
                        }

                        ret = eStatus.Success;
                        response = string.Empty;
                    }
                    break;

                case eAction.QueryJob:
                    jobID = param;
                    string action_param = param2;
                    job = null;
                    ret = eStatus.JobNotExist;

                    lock (_jobsLock)
                    {
                        if (_jobs.ContainsKey(jobID))
                        {
                            job = _jobs[jobID];
                        }
                    }

                    if (null != job)
                    {
                        response = job.QueryResult(action_param);

                        try
                        {
                            // The result is expected to be a JSON Response, and its ErrorCode,
                            // read through ToString and int.TryParse, decides the status. A value
                            // that doesn't parse leaves errorCode at 0, which means Success.
                            Response resTemp = Newtonsoft.Json.JsonConvert.DeserializeObject<Response>(response);
                            int errorCode = 0;
                            int.TryParse(resTemp.ErrorCode.ToString(), out errorCode);
                            if (errorCode == 0)
                            {
                                ret = eStatus.Success;                                
                            }
                            else
                            {
                                ret = eStatus.Failed;
                            }                            
                        }
                        catch (Newtonsoft.Json.JsonReaderException jsonEx)
                        {
                            // Output that is not JSON or doesn't fit Response, such as a plain
                            // file name, is passed through unchanged and counted as Success.
                            m_logger.DebugFormat("response is a filename (invoke CmdHandler_Inventory_Export.QueryResult)");
                            ret = eStatus.Success;
                        }
                        catch (Newtonsoft.Json.JsonSerializationException jsonEx)
                        {
                            m_logger.DebugFormat("response is a filename (invoke CmdHandler_Inventory_Export.QueryResult)");
                            ret = eStatus.Success;
                        }                        
                    }
                    else
                    {
                        // An unknown ID still gets a JSON reply with Progress 100 and Status 5,
                        // which is Job.eState.Removed, while the return value stays JobNotExist.
                        Response deserialResponse = new Response();
                        deserialResponse.Progress = 100;
                        deserialResponse.Status = 5;
                        deserialResponse.JobID = jobID;
                        response = Newtonsoft.Json.JsonConvert.SerializeObject(deserialResponse); 
                    }
                    break;

                case eAction.QueryJobProgress:
                    jobID = param;
                    job = null;
                    ret = eStatus.JobNotExist;

                    lock (_jobsLock)
                    {
                        if (_jobs.ContainsKey(jobID))
                        {
                            job = _jobs[jobID];
                        }
                    }

                    if (null != job)
                    {
                        response = job.QueryProgress();
                        // Unlike QueryJob, parse failures here are not caught and leave
                        // handleMessage as exceptions.
                        Response progressResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<Response>(response);
                        int errorCodeTemp = 0;
                        int.TryParse(progressResponse.ErrorCode.ToString(), out errorCodeTemp);
                        if (errorCodeTemp == 0)
                        {
                            ret = eStatus.Success;                            
                        }
                        else
                        {
                            ret = eStatus.Failed;
                        }
                    }
                    else
                    {
                        Response deserialResponse = new Response();
                        deserialResponse.Progress = 100;
                        deserialResponse.Status = 5;
                        deserialResponse.JobID = jobID;
                        response = Newtonsoft.Json.JsonConvert.SerializeObject(deserialResponse);
                    }
                    break;
            }

            return (int)ret;
        }

        /// <summary>
        /// Runs on the _cleanser thread and wakes every 500 ms. Once more than 600 whole seconds
        /// have passed since the last sweep, it removes every job whose IsExpired is true, so the
        /// first sweep comes about 601 seconds after start.
        /// </summary>
        private void cleanExpiredJobs()
        {
            DateTime LastRunningTime = DateTime.Now;
            TimeSpan SleepTime = DateTime.Now - LastRunningTime;
            const int MAX_RUN_TIME = 10 * 60;

            while (_running)
            {
                SleepTime = DateTime.Now - LastRunningTime;

                if ((int)SleepTime.TotalSeconds > MAX_RUN_TIME)
                {
                    LastRunningTime = DateTime.Now;

                    lock (_jobsLock)
                    {
                        // Jobs are collected and removed after the loop, because removing from a
                        // Dictionary while enumerating it throws.
                        List<Job> removedJobs = new List<Job>();

                        foreach (KeyValuePair<string, Job> e in _jobs)
                        {
                            Job job = e.Value;

                            if (job.IsExpired())
                            {
                                job.Remove();
                                removedJobs.Add(job);
                            }
                        }
    
                        foreach (Job j in removedJobs)
                        {
                            _jobs.Remove(j.JobID);
                        }
                    }
                }

                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Clears the flag that the cleaner loop polls; the loop notices within one 500 ms sleep,
        /// and Join waits at most 3 seconds for it.
        /// </summary>
        public void Stop()
        {
            _running = false;
            _cleanser.Join(3000);
        }

        #region Constructor

        readonly ILog m_logger = LogManager.GetLogger(typeof(CmdProcessor));
        private readonly string _dbConnString;
        private readonly cmdHandlerFactory _factory = new cmdHandlerFactory();
        private object _jobsLock = new object();
        private Dictionary<string, Job> _jobs = new Dictionary<string, Job>();
        private bool _running;
        private Thread _cleanser;
        /// <summary>
        /// Overwritten by the constructor and passed to every CreateJob call alongside the job's
        /// own timeout string.
        /// </summary>
        private int _defaultTimeout = 10;

        public CmdProcessor(string dbConnString, int defaultTimeout)
        {
            _dbConnString = dbConnString;

            // Increase maximum thread number of thread pool
            _defaultTimeout = defaultTimeout;
            // These are process-wide thread pool limits: at most 36 and at least 4 worker threads,
            // with the I/O thread counts read just before kept as they are. Each RunJob work item
            // holds a worker until its DoJob returns.
            int maxWorkerThreads = 36;
            int minWorkerThreads = 4;

            int oldMaxWorkerThreads = 0;
            int oldMinWorkerThreads = 0;
            int oldMaxIOThreads = 0;
            int oldMinIOThreads = 0;

            //Get the current thread pool settings
            ThreadPool.GetMaxThreads(out oldMaxWorkerThreads, out oldMaxIOThreads);
            ThreadPool.GetMinThreads(out oldMinWorkerThreads, out oldMinIOThreads);

            //Set the thread pool settings
            ThreadPool.SetMaxThreads(maxWorkerThreads, oldMaxIOThreads);
            ThreadPool.SetMinThreads(minWorkerThreads, oldMinIOThreads);


            // Set before the thread starts so the cleaner loop does not exit at once.
            _running = true;
            _cleanser = new Thread(cleanExpiredJobs);
            _cleanser.Start();
        }

        #endregion
    }
}
