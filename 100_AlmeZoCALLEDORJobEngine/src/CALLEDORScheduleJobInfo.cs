/*
 * Owns every job of the engine. The constructor builds the step factory and reads the settings
 * XML. Each Job element becomes a CALLEDORJob with its steps linked and a schedule chosen from the
 * attributes of its Schedule element. AddJob, StartAt, RepeatAt and AddCronJob build one-step jobs
 * in code and replace any job of the same name; RemoveJob drops a job, and StartAllJobs and
 * StopAllJobs start or stop them all. Each method here takes m_jobCollectionLock around its access
 * to the collection, and none of the adding methods starts the job it returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using AlmeZo.CALLEDOR.Utilities;
using AlmeZo.CALLEDOR.Utilities.DB;
using System.Security;

namespace AlmeZo.CALLEDOR.JobEngine
{
    /// <summary>
    /// Load ScheduleJobSetting.xml
    /// </summary>
    public class CALLEDORScheduleJobInfo
    {
        const int DEFAULT_SQL_CMD_TIMEOUT = 30;  // JobStep time out(seconds)

        #region Construtors and Desturctor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="connPool"></param>
        public CALLEDORScheduleJobInfo(string filename, Assembly storedProcAssembly, Assembly classStepAssembly, IConnectionPool connPool)
        {
            // The factory must exist before loading, because every step read from the file is
            // created through it.
            m_jobStepCreater = new JobStepFactory(storedProcAssembly, classStepAssembly, connPool);

            // Loading runs inside the constructor, so a missing file, malformed XML or a bad Job
            // attribute makes the constructor throw.
            loadCALLEDORJob(filename);
        }

        #endregion
        #region XML Configuration constants
        /// <summary>
        /// The Job path is absolute from the document root; JobStep and Schedule are looked up
        /// relative to each Job node.
        /// </summary>
        const string JOB_INFO_XPATH_Job_Nodes = "/ScheduleJobSetting/Job";
        const string JOB_INFO_XPATH_JobStep = "JobStep";
        const string JOB_INFO_XPATH_Schedule = "Schedule";

        /// <summary>
        /// A Schedule element is read by the first of these attributes present, in this order:
        /// interval, start_time, cron_exp.
        /// </summary>
        const string JOB_INFO_ATTRIBUTE_interval = "interval";
        const string JOB_INFO_ATTRIBUTE_start_time = "start_time";
        const string JOB_INFO_ATTRIBUTE_cron_exp = "cron_exp";
        /// <summary>
        /// Read from the Job element, not the Schedule: the key of the step the job starts with.
        /// </summary>
        const string JOB_INFO_ATTRIBUTE_start = "start";

        /// <summary>
        /// Read from each JobStep element; name is also read from the Job element.
        /// </summary>
        const string JOB_INFO_ATTRIBUTE_type = "type";
        const string JOB_INFO_ATTRIBUTE_timeout = "timeout";
        const string JOB_INFO_ATTRIBUTE_id = "id";
        const string JOB_INFO_ATTRIBUTE_name = "name";
        const string JOB_INFO_ATTRIBUTE_on_fail_action = "on_fail_action";
        const string JOB_INFO_ATTRIBUTE_on_success_action = "on_success_action";
        const string JOB_INFO_ATTRIBUTE_dllName = "dllName";

        #endregion

        /// <summary>
        /// Job Collection
        /// </summary>
        CALLEDORJobCollection m_jobCollection; //Store all jobs

        /// <summary>
        /// Lock to m_jobCollection 
        /// </summary>
        object m_jobCollectionLock = new object();

        /// <summary>
        /// Exposes the object that guards the job collection, so outside code can lock on the same
        /// object.
        /// </summary>
        public object JobCollectionLock
        {
            get { return m_jobCollectionLock; }
        }

        JobStepFactory m_jobStepCreater;

        /// <summary>
        /// Delegates to the longer overload with a null DLL name.
        /// </summary>
        public CALLEDORJob RepeatAt(string specificTime, int days, string jobName, string commandText, object[] parameters)
        {
            return RepeatAt(specificTime, days, jobName, null, commandText, parameters);
        }

        /// <summary>
        /// Builds a one-step job on a CALLEDORSpecificSchedule. Any existing job with the same name
        /// is stopped and replaced.
        /// </summary>
        public CALLEDORJob RepeatAt(string specificTime, int days, string jobName, string dllName, string commandText, object[] parameters)
        {
            // Builds a single step with ID 0 and both actions set to GotoNextStep. With nothing
            // after it, ConnectJobSteps links nothing, so a step built through the command
            // constructor keeps its quit defaults and the job reports the step's own success or
            // failure.
            CALLEDORJobStepCollection jobSteps = new CALLEDORJobStepCollection();

            CALLEDORJobStepCommand command = new CALLEDORJobStepCommand();
            command.Command = commandText;
            command.Parameters = parameters;
            command.DllName = dllName;

            CALLEDORJobStep jobStep = m_jobStepCreater.Create(CALLEDORJobStepType.Fuction, command);
            jobStep.StepID = 0;
            jobStep.Name = commandText;
            jobStep.OnFailureAction = CALLEDORJobStepAction.GotoNextStep;
            jobStep.OnSuccessAction = CALLEDORJobStepAction.GotoNextStep;

            jobSteps.Add(jobStep.StepID, jobStep);


            jobSteps.ConnectJobSteps();

            // The time string and the day count go to CALLEDORSpecificSchedule unchanged.
            CALLEDORJob job = new CALLEDORJob(jobSteps, new CALLEDORSpecificSchedule(specificTime, days));
            job.Name = jobName;
            job.StartStepID = 0;

            // Only the first job with an equal, case-sensitive name is stopped and removed;
            // breaking right after Remove ends the loop before the changed list is read again. The
            // new job is added but not started, so the caller must call ScheduleRun or
            // StartAllJobs.
            lock (m_jobCollectionLock)
            {
                // Check if there is any CALLEDORJob with the same name
                foreach (CALLEDORJob jobtmp in m_jobCollection)
                {
                    if (jobtmp.Name == jobName)
                    {
                        jobtmp.ScheduleStop();
                        m_jobCollection.Remove(jobtmp);
                        break;
                    }
                }
                m_jobCollection.Add(job);
            }

            return job;

        }

        public CALLEDORJob StartAt(DateTime lastUpdateTime, int intervalInSecs, string jobName, string commandText, object[] parameters)
        {
            // Only the time of day is kept, without zero padding: 09:05:07 on any date becomes
            // "9:5:7".
            return StartAt(String.Format("{0}:{1}:{2}", lastUpdateTime.Hour.ToString(), lastUpdateTime.Minute.ToString(), lastUpdateTime.Second.ToString()), intervalInSecs, jobName, commandText, parameters);
        }

        public CALLEDORJob StartAt(string specificTime, int intervalInSecs, string jobName, string commandText, object[] parameters)
        {
            CALLEDORJobStepCollection jobSteps = new CALLEDORJobStepCollection();

            // No DLL name is set here, unlike the other adding methods.
            CALLEDORJobStepCommand command = new CALLEDORJobStepCommand();
            command.Command = commandText;
            command.Parameters = parameters;

            CALLEDORJobStep jobStep = m_jobStepCreater.Create(CALLEDORJobStepType.Fuction, command);
            jobStep.StepID = 0;
            jobStep.Name = commandText;
            jobStep.OnFailureAction = CALLEDORJobStepAction.GotoNextStep;
            jobStep.OnSuccessAction = CALLEDORJobStepAction.GotoNextStep;

            jobSteps.Add(jobStep.StepID, jobStep);


            jobSteps.ConnectJobSteps();

            // The span is built from seconds only: intervalInSecs 90 gives 1 minute 30 seconds.
            TimeSpan interval = new TimeSpan(0, 0, intervalInSecs);
            // Unlike RepeatAt, this passes both an interval and a start time to CALLEDORSchedule.
            CALLEDORJob job = new CALLEDORJob(jobSteps, new CALLEDORSchedule(interval, specificTime));
            job.Name = jobName;
            job.StartStepID = 0;

            lock (m_jobCollectionLock)
            {
                // Check if there is any CALLEDORJob with the same name
                foreach (CALLEDORJob jobtmp in m_jobCollection)
                {
                    if (jobtmp.Name == jobName)
                    {
                        jobtmp.ScheduleStop();
                        m_jobCollection.Remove(jobtmp);
                        break;
                    }
                }
                m_jobCollection.Add(job);
            }
            return job;
        }

        /// <summary>
        /// Delegates to the overload below with a null DLL name.
        /// </summary>
        public CALLEDORJob AddJob(string jobName, string commandText, int repeatInSeconds, object[] parameters)
        {
            return AddJob(jobName, null, commandText, repeatInSeconds, parameters);
        }

        public CALLEDORJob AddJob(string jobName, string dllName, string commandText, int repeatInSeconds, object[] parameters)
        {
            CALLEDORJobStepCollection jobSteps = new CALLEDORJobStepCollection();

            CALLEDORJobStepCommand command = new CALLEDORJobStepCommand();
            command.Command = commandText;
            command.Parameters = parameters;
            command.DllName = dllName;

            CALLEDORJobStep jobStep = m_jobStepCreater.Create(CALLEDORJobStepType.Fuction, command);
            jobStep.StepID = 0;
            jobStep.Name = commandText;
            jobStep.OnFailureAction = CALLEDORJobStepAction.GotoNextStep;
            jobStep.OnSuccessAction = CALLEDORJobStepAction.GotoNextStep;

            jobSteps.Add(jobStep.StepID, jobStep);
            jobSteps.ConnectJobSteps();

            TimeSpan interval = new TimeSpan(0, 0, repeatInSeconds);
            // Interval-only schedule, the same kind that an XML Schedule with just an interval
            // attribute produces.
            CALLEDORJob job = new CALLEDORJob(jobSteps, new CALLEDORSchedule(interval));
            job.Name = jobName;
            job.StartStepID = 0;

            lock (m_jobCollectionLock)
            {
                // Check if there is any CALLEDORJob with the same name
                foreach (CALLEDORJob jobtmp in m_jobCollection)
                {
                    if (jobtmp.Name == jobName)
                    {
                        jobtmp.ScheduleStop();
                        m_jobCollection.Remove(jobtmp);
                        break;
                    }
                }
                m_jobCollection.Add(job);
            }
            return job;
        }

        public CALLEDORJob AddCronJob(string jobName, string dllName, string commandText, string cronExp, object[] parameters)
        {
            CALLEDORJobStepCollection jobSteps = new CALLEDORJobStepCollection();

            CALLEDORJobStepCommand command = new CALLEDORJobStepCommand();
            command.Command = commandText;
            command.Parameters = parameters;
            command.DllName = dllName;

            CALLEDORJobStep jobStep = m_jobStepCreater.Create(CALLEDORJobStepType.Fuction, command);
            jobStep.StepID = 0;
            jobStep.Name = commandText;
            jobStep.OnFailureAction = CALLEDORJobStepAction.GotoNextStep;
            jobStep.OnSuccessAction = CALLEDORJobStepAction.GotoNextStep;

            jobSteps.Add(jobStep.StepID, jobStep);

            jobSteps.ConnectJobSteps();
            // The cron expression goes unchanged to CALLEDORCronSchedule; the step setup and the
            // replacement by name match AddJob.
            CALLEDORJob job = new CALLEDORJob(jobSteps, new CALLEDORCronSchedule(cronExp));
            job.Name = jobName;
            job.StartStepID = 0;

            lock (m_jobCollectionLock)
            {
                // Check if there is any CALLEDORJob with the same name
                foreach (CALLEDORJob jobtmp in m_jobCollection)
                {
                    if (jobtmp.Name == jobName)
                    {
                        jobtmp.ScheduleStop();
                        m_jobCollection.Remove(jobtmp);
                        break;
                    }
                }
                m_jobCollection.Add(job);
            }
            return job;
        }

        /// <summary>
        /// Stops and removes the first job with this exact name; an unknown name changes nothing.
        /// </summary>
        public void RemoveJob(string jobName)
        {
            lock (m_jobCollectionLock)
            {
                CALLEDORJob jobFind = null;
                // Check if there is any CALLEDORJob with the same name
                foreach (CALLEDORJob jobtmp in m_jobCollection)
                {
                    if (jobtmp.Name == jobName)
                    {
                        jobFind = jobtmp;
                        jobFind.ScheduleStop(); //kill it
                        break;
                    }
                }
                if (jobFind != null)
                {
                    m_jobCollection.Remove(jobFind);
                }
            }
        }

        public void StartAllJobs()
        {
            lock (m_jobCollectionLock)
            {
                // Every job in the collection is started, whether it came from the file or from
                // one of the adding methods.
                foreach (CALLEDORJob job in m_jobCollection)
                {
                    job.ScheduleRun();
                }
            }
        }

        /// <summary>
        /// Stopped jobs stay in the collection, and StartAllJobs starts them again.
        /// </summary>
        public void StopAllJobs()
        {
            lock (m_jobCollectionLock)
            {
                foreach (CALLEDORJob job in m_jobCollection)
                {
                    job.ScheduleStop();
                }
            }
        }


        /// <summary>
        /// A Job element becomes a job only if at least one of its steps loads and its first
        /// Schedule element has interval, start_time or cron_exp. A Job without those is dropped
        /// with no log line. The whole collection is replaced under the lock.
        /// </summary>
        private void loadCALLEDORJob(string filename)
        {
            XmlDocument doc = new XmlDocument();
            // Fix OWASP Xml is vulnerable to XXE (XML external entity injection) vulnerability
            // Set the XmlResolver object to known Good value (null).
            doc.XmlResolver = null;

            doc.Load(filename);

            lock (m_jobCollectionLock)
            {

                // Construct job collection 
                m_jobCollection = new CALLEDORJobCollection();

                // Construct each job
                foreach (XmlNode jobNode in doc.SelectNodes(JOB_INFO_XPATH_Job_Nodes))
                {
                    // Construct job step collection 
                    // Construct each operation
                    XmlNodeList jobStepNodes = jobNode.SelectNodes(JOB_INFO_XPATH_JobStep);
                    CALLEDORJobStepCollection jobSteps = loadCALLEDORJobSteps(jobStepNodes);
                    // A job whose steps all failed to load is skipped with a warning, and the load
                    // goes on with the next Job.
                    if (0 >= jobSteps.Count)
                    {
                        Logger.Instance.Warn("Invalid schedule job detected!!");
                        continue;
                    }

                    // Linking happens once here, after every step's actions are set, so
                    // GotoNextStep steps point at the step with the next ID.
                    jobSteps.ConnectJobSteps();

                    // Construct schedule 
                    // Create schedule instance
                    XmlNodeList scheduleNodes = jobNode.SelectNodes(JOB_INFO_XPATH_Schedule);

                    // Construct schedule interval if "interval" is presented
                    if (0 != scheduleNodes.Count)
                    {
                        // Only the first Schedule element is used; any further ones are ignored.
                        if (scheduleNodes[0].Attributes[JOB_INFO_ATTRIBUTE_interval] != null)
                        {
                            // The interval attribute is a whole number of seconds, e.g.
                            // interval="3600" gives a one-hour span; int.Parse throws on anything
                            // else, and that exception leaves the constructor.
                            TimeSpan interval = new TimeSpan(0, 0, int.Parse(scheduleNodes[0].Attributes[JOB_INFO_ATTRIBUTE_interval].Value));

                            // Construct job
                            CALLEDORJob job = new CALLEDORJob(jobSteps, new CALLEDORSchedule(interval));
                            // The name and start attributes are required here: a missing one
                            // throws, and a non-numeric start fails int.Parse.
                            job.Name = jobNode.Attributes[JOB_INFO_ATTRIBUTE_name].Value;
                            job.StartStepID = int.Parse(jobNode.Attributes[JOB_INFO_ATTRIBUTE_start].Value);

                            m_jobCollection.Add(job);
                        }
                        else if (scheduleNodes[0].Attributes[JOB_INFO_ATTRIBUTE_start_time] != null)
                        {
                            // Construct schedule interval in 24 hr if "start_time" is presented
                            TimeSpan interval = new TimeSpan(24, 0, 0);

                            // Construct job
                            CALLEDORJob job = new CALLEDORJob(jobSteps, new CALLEDORSchedule(interval, scheduleNodes[0].Attributes[JOB_INFO_ATTRIBUTE_start_time].Value));
                            job.Name = jobNode.Attributes[JOB_INFO_ATTRIBUTE_name].Value;
                            job.StartStepID = int.Parse(jobNode.Attributes[JOB_INFO_ATTRIBUTE_start].Value);

                            m_jobCollection.Add(job);
                        }
                        else if (scheduleNodes[0].Attributes[JOB_INFO_ATTRIBUTE_cron_exp] != null)
                        {
                            // A cron_exp schedule is used only when the Schedule element has
                            // neither interval nor start_time.
                            CALLEDORJob job = new CALLEDORJob(jobSteps, new CALLEDORCronSchedule(scheduleNodes[0].Attributes[JOB_INFO_ATTRIBUTE_cron_exp].Value));
                            job.Name = jobNode.Attributes[JOB_INFO_ATTRIBUTE_name].Value;
                            job.StartStepID = int.Parse(jobNode.Attributes[JOB_INFO_ATTRIBUTE_start].Value);

                            m_jobCollection.Add(job);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one step for each JobStep element, keyed by its id attribute, so the steps end up
        /// ordered by ID whatever their order in the file. Any failure inside the loop, such as a
        /// missing or non-numeric attribute, a factory error or a duplicate ID
        /// (SortedDictionary.Add throws), skips only that step with a warning showing its XML. For
        /// a duplicate ID the first step is kept.
        /// </summary>
        private CALLEDORJobStepCollection loadCALLEDORJobSteps(XmlNodeList jobStepNodes)
        {
            CALLEDORJobStepCollection jobSteps = new CALLEDORJobStepCollection();
            foreach (XmlNode jobStepNode in jobStepNodes)
            {
                try
                {
                    // The type, id, on_fail_action and on_success_action attributes are parsed as
                    // integers and cast to their enums.
                    CALLEDORJobStepType type = (CALLEDORJobStepType)Int32.Parse(jobStepNode.Attributes[JOB_INFO_ATTRIBUTE_type].Value);
                    int cmdTimeout = DEFAULT_SQL_CMD_TIMEOUT;
                    if (jobStepNode.Attributes[JOB_INFO_ATTRIBUTE_timeout] != null)
                    {
                        string strtimeout = jobStepNode.Attributes[JOB_INFO_ATTRIBUTE_timeout].Value;
                        // An unparsable timeout, e.g. timeout="abc", falls back to 30 seconds with
                        // a warning; a missing one uses 30 silently.
                        if (!Int32.TryParse(strtimeout, out cmdTimeout))
                        {
                            Logger.Instance.Warn("Invalid timeout value (" + strtimeout + "), set 30 sec as default value");
                            cmdTimeout = DEFAULT_SQL_CMD_TIMEOUT;
                        }
                    }

                    CALLEDORJobStepCommand command = new CALLEDORJobStepCommand();
                    // The command is the element's text content, such as Namespace::Class.Method
                    // for a class-function step.
                    command.Command = jobStepNode.InnerText;
                    command.Timeout = cmdTimeout;

                    CALLEDORJobStep jobStep;
                    if (jobStepNode.Attributes[JOB_INFO_ATTRIBUTE_dllName] != null)
                    {
                        command.DllName = jobStepNode.Attributes[JOB_INFO_ATTRIBUTE_dllName].Value;
                        // The DLL is looked for first under the entry assembly's folder in
                        // WebUI/WebApp/Bin, e.g. C:\App\WebUI\WebApp\Bin\X.dll for dllName X.dll;
                        // if no file is there, the attribute value itself is used as the path.
                        string dllPath = Path.Combine(Path.Combine(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location),"WebUI","WebApp"), "Bin"), command.DllName);
                        if (!File.Exists(dllPath))
                        {
                            dllPath = command.DllName;
                        }
                        // A DLL that fails AuthCodeChecker is skipped with a warning, and the job
                        // is built without this step.
                        if (!AuthCodeChecker.IsPassed(dllPath))
                        {
                            Logger.Instance.WarnFormat("DLL: {0}, fail to check auth code", dllPath);
                            continue;
                        }
                    }
                    jobStep = m_jobStepCreater.Create(type, command);
                    jobStep.StepID = Int32.Parse(jobStepNode.Attributes[JOB_INFO_ATTRIBUTE_id].Value);
                    jobStep.Name = jobStepNode.Attributes[JOB_INFO_ATTRIBUTE_name].Value;
                    // A quit action takes effect as soon as it is set; GotoNextStep is resolved
                    // later by ConnectJobSteps.
                    jobStep.OnFailureAction = (CALLEDORJobStepAction)Int32.Parse(jobStepNode.Attributes[JOB_INFO_ATTRIBUTE_on_fail_action].Value);
                    jobStep.OnSuccessAction = (CALLEDORJobStepAction)Int32.Parse(jobStepNode.Attributes[JOB_INFO_ATTRIBUTE_on_success_action].Value);

                    jobSteps.Add(jobStep.StepID, jobStep);
                }
                catch (Exception)
                {
                    Logger.Instance.WarnFormat("Add JobStep failed. ==> {0}", jobStepNode.InnerXml);
                }
            }

            return jobSteps;
        }


    }
}
