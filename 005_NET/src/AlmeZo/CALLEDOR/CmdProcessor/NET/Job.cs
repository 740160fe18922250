/*
 * Wraps one command handler in a small state machine guarded by _lock, so running, cancelling,
 * querying and removal from different threads see consistent states. Execute runs the handler's
 * work once, starting from Queued. Cancel either signals a running handler or removes the job at
 * once, while Remove acts only on finished jobs. The query methods return the handler's own JSON
 * while Running or Finished, and otherwise a Response with Progress 0 or 100 and the state number
 * as Status.
 */
using System;
using log4net;
using AlmeZo.CALLEDOR.CmdProcessor.NET.CmdHandler.Inventory;

namespace AlmeZo.CALLEDOR.CmdProcessor.NET
{
    public class Job
    {
        /// <summary>
        /// Status values in replies are these ordinals: Queued 0, Running 1, Cancelling 2,
        /// Cancelled 3, Finished 4, Removed 5, Error 6.
        /// </summary>
        public enum eState
        {
            Queued,
            Running,
            Cancelling,
            Cancelled,
            Finished,
            Removed,
            Error
        };

        private readonly ILog m_logger = LogManager.GetLogger(typeof(Job));
        private readonly ICmdHandler _cmdHandler;
        private readonly string _jobID;
        private object _lock = new object();
        private eState _state;

        public Job(ICmdHandler cmdHandler, string jobID)
        {
            _cmdHandler = cmdHandler;
            _jobID = jobID;
            _state = eState.Queued;
        }

        /// <summary>
        /// Only a Queued job runs, and any other state is returned unchanged; a job cancelled
        /// before its pool thread started returns Removed without running. The lock is released
        /// during DoJob so Cancel and queries are not blocked.
        /// </summary>
        public eState Execute()
        {
            lock (_lock)
            {
                if (_state != eState.Queued)
                {
                    return _state;
                }

                _state = eState.Running;
            }

            try
            {
                _cmdHandler.DoJob();
            }
            catch (Exception ex)
            {
                // Logged and not rethrown: on the thread pool an exception would end the process.
                m_logger.ErrorFormat("Job {0}: DoJob failed: {1}", _jobID, ex.ToString());
            }
            finally
            {
                lock (_lock)
                {
                    // A cancel that arrived during DoJob is completed here: the handler is
                    // removed, and the returned Removed tells RunJob to drop the job from the
                    // table.
                    if (_state == eState.Cancelling)
                    {
                        _state = eState.Cancelled;
                        _cmdHandler.Remove();
                        _state = eState.Removed;
                    }
                    else if (_state == eState.Running)
                    {
                        _state = eState.Finished;
                    }
                }
            }

            return _state;
        }

        public eState Cancel()
        {
            lock (_lock)
            {
                // A running handler is only signalled, and Execute completes the removal after
                // DoJob returns.
                if (_state == eState.Running)
                {
                    _cmdHandler.Cancel();
                    _state = eState.Cancelling;
                }
                else if (_state != eState.Cancelling)
                {
                    // Any other state except Cancelling, including Finished or already Removed, goes
                    // straight to removal, so Remove on the handler can run more than once.
                    _state = eState.Cancelled;
                    _cmdHandler.Remove();
                    _state = eState.Removed;
                }
            }

            return _state;
        }

        public string QueryResult(string param)
        {
            string response = string.Empty;

            lock (_lock)
            {
                if (_state == eState.Running || _state == eState.Finished)
                {
                    response = _cmdHandler.QueryResult(param);
                }
                else if (_state == eState.Queued)
                {
                    response = Newtonsoft.Json.JsonConvert.SerializeObject(new Response()
                        {
                            JobID = this.JobID,
                            Progress = 0,
                            Status = (int) _state
                        });
                }
                else // cancelled, cancelling, removed, error
                {
                    response = Newtonsoft.Json.JsonConvert.SerializeObject(new Response()
                        {
                            JobID = this.JobID,
                            Progress = 100,
                            Status = (int) _state
                        });
                }

            } // lock
            m_logger.DebugFormat("QueryResult, response={0}", response);
            return response;
        }

        public string QueryProgress()
        {
            Response response = new Response();

            // While Running or Finished, the handler's JSON is returned as is, without the state
            // fields added below.
            if (_state == eState.Running || _state == eState.Finished)
            {
                return _cmdHandler.QueryProgress();
            }
            else if (_state == eState.Queued)
            {
                response.Progress = 0;
            }
            else  // cancelled, cancelling, removed, error
            {
                response.Progress = 100;
            }

            response.Status = (int) _state;
            response.JobID = this.JobID;
            m_logger.DebugFormat("QueryProgress, response={0}", Newtonsoft.Json.JsonConvert.SerializeObject(response));
            return Newtonsoft.Json.JsonConvert.SerializeObject(response);
        }

        /// <summary>
        /// Only finished jobs can expire, and the handler decides when.
        /// </summary>
        public bool IsExpired()
        {
            return _state == eState.Finished && _cmdHandler.IsExpired();
        }

        /// <summary>
        /// Called by the cleaner; jobs in any state other than Finished are left alone, and their
        /// state is returned.
        /// </summary>
        public eState Remove()
        {
            lock (_lock)
            {
                if (_state == eState.Finished)
                {
                    _cmdHandler.Remove();
                    _state = eState.Removed;
                }
            }

            return _state;
        }

        #region Properties

        public string JobID
        {
            get { return _jobID; }
        }

        #endregion
    }
}
