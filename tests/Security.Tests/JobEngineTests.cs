using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using AlmeZo.CALLEDOR.JobEngine;
using AlmeZo.CALLEDOR.Utilities.DB;
using log4net;
using log4net.Appender;
using log4net.Config;
using Xunit;

namespace Security.Tests
{
    /// <summary>The Class::Method target of the job steps below.</summary>
    public class JobProbe
    {
        public static int Runs, Failures;
        public bool Run() { Interlocked.Increment(ref Runs); return true; }
        public bool Failed() { Interlocked.Increment(ref Failures); return true; }
        public static readonly ConcurrentDictionary<string, int> Calls = new ConcurrentDictionary<string, int>();
        public bool Call(string job) { Calls.AddOrUpdate(job, 1, (_, n) => n + 1); return true; }
        public static int CallsOf(string job) => Calls.TryGetValue(job, out int n) ? n : 0;
    }

    /// <summary>Exposes the wait a cron schedule armed its timer with.</summary>
    class CronWait : CALLEDORCronSchedule
    {
        public CronWait(string cronExp) : base(cronExp) { }
        public double Ms => m_sysTimer.Interval;
        public bool Capped => m_IntervalExccedIntMax;
    }

    public class JobEngineTests
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "jobengine-" + Path.GetRandomFileName())).FullName;
        readonly MemoryAppender logged = new MemoryAppender();
        readonly ILog log;

        public JobEngineTests()
        {
            var repo = LogManager.CreateRepository(Guid.NewGuid().ToString());
            BasicConfigurator.Configure(repo, logged);
            log = LogManager.GetLogger(repo.Name, "JobEngine");
        }

        CALLEDORJobEngine Engine(string jobs, IConnectionPool pool = null)
        {
            var file = Path.Combine(dir, "ScheduleJobSetting.xml");
            File.WriteAllText(file, "<ScheduleJobSetting>" + jobs + "</ScheduleJobSetting>");
            return new CALLEDORJobEngine(file, pool ?? new TmConnectionPool(1, 0, "Data Source=127.0.0.1,1;User ID=sa;Password=x"), typeof(JobProbe).Assembly, log);
        }

        static string Step(int id, int type, string command, int onSuccess, int onFail, string dll = "") =>
            $"<JobStep type=\"{type}\" id=\"{id}\" name=\"s{id}\" timeout=\"5\" on_success_action=\"{onSuccess}\" on_fail_action=\"{onFail}\"{dll}>{command}</JobStep>";

        static bool WaitFor(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            while (!done() && clock.ElapsedMilliseconds < 15000) Thread.Sleep(50);
            return done();
        }

        string[] Messages() => logged.GetEvents().Select(e => e.RenderedMessage).ToArray();

        [Fact]
        public void IntervalJobRunsItsClassMethodStepEachTickUntilStopped()
        {
            int before = JobProbe.Runs;
            using (var engine = Engine("<Job name=\"probe\" start=\"1\">" + Step(1, 1, "Security.Tests::JobProbe.Run", 2, 3) + "<Schedule interval=\"1\"/></Job>"))
            {
                engine.Start();
                Assert.True(WaitFor(() => JobProbe.Runs >= before + 2), "the step did not run twice");
                engine.Stop();
                int stopped = JobProbe.Runs;
                Thread.Sleep(1300);
                Assert.Equal(stopped, JobProbe.Runs);
            }
            Assert.Contains("Step \"s1\" returns true", Messages());
        }

        [Fact]
        public void StoppedIntervalJobRunsEachTickAgainWhenTheEngineStartsAgain()
        {
            using (var engine = Engine("<Job name=\"probe\" start=\"1\">" + Step(1, 1, "Security.Tests::JobProbe.Run", 2, 3) + "<Schedule interval=\"1\"/></Job>"))
            {
                engine.Start();
                engine.Stop();
                int stopped = JobProbe.Runs;
                engine.Start();
                Assert.True(WaitFor(() => JobProbe.Runs >= stopped + 2), "the step did not run each tick after the restart");
            }
        }

        [Fact]
        public void JobsAddedInCodeRunWithTheirParametersAtTheirTimeAndRemoveJobStopsOne()
        {
            using (var engine = Engine(""))
            {
                var at = DateTime.Now.AddSeconds(2);
                engine.JobInfo.AddJob("every", "Security.Tests::JobProbe.Call", 1, new object[] { "every" }).ScheduleRun();
                engine.JobInfo.RepeatAt($"{at.Hour}:{at.Minute}:{at.Second}", 1, "daily", "Security.Tests::JobProbe.Call", new object[] { "daily" }).ScheduleRun();
                Assert.True(WaitFor(() => JobProbe.CallsOf("daily") == 1 && JobProbe.CallsOf("every") >= 2), "a job added in code did not run");
                engine.JobInfo.RemoveJob("every");
                int every = JobProbe.CallsOf("every");
                Thread.Sleep(1300);
                Assert.Equal(every, JobProbe.CallsOf("every"));
                Assert.Equal(1, JobProbe.CallsOf("daily"));
            }
        }

        [Fact]
        public void StoredProcedureStepRunsThroughThePoolAndItsResultPicksTheNextStep()
        {
            File.WriteAllText(Path.Combine(dir, "data.json"), @"{ ""procedures"": { ""usp_Fails"": { ""error"": ""no such table"" } } }");
            var server = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "SqlServer.exe")}\" 0 data.json log.txt")
                { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                var pool = new TmConnectionPool(2, 0, $"Data Source=127.0.0.1,{server.StandardOutput.ReadLine().Split(':')[1]};User ID=sa;Password=x");
                int runs = JobProbe.Runs, failures = JobProbe.Failures;
                // usp_Purge succeeds and goes on to Run; usp_Fails fails and goes on to Failed.
                using (var engine = Engine(
                    "<Job name=\"purge\" start=\"1\">" + Step(1, 2, "usp_Purge", 1, 3) + Step(2, 1, "Security.Tests::JobProbe.Run", 2, 3) + "<Schedule interval=\"1\"/></Job>" +
                    "<Job name=\"fails\" start=\"1\">" + Step(1, 2, "usp_Fails", 3, 1) + Step(2, 1, "Security.Tests::JobProbe.Failed", 2, 3) + "<Schedule interval=\"1\"/></Job>", pool))
                {
                    engine.Start();
                    Assert.True(WaitFor(() => JobProbe.Runs > runs && JobProbe.Failures > failures), "a chain did not reach its second step");
                }
                var calls = File.ReadAllText(Path.Combine(dir, "log.txt"));
                Assert.Contains("usp_Purge", calls);
                Assert.Contains("usp_Fails", calls);
                Assert.Contains(Messages(), m => m.StartsWith("Unable to execute  usp_Fails"));
            }
            finally { server.Kill(); }
        }

        [Fact]
        public void CronScheduleWaitsForTheNextOccurrenceAndSplitsWaitsPastTheTimerLimit()
        {
            var daily = new CronWait("0 0 * * *");
            var midnight = DateTime.Today.AddDays(1);
            var before = DateTime.Now;
            daily.Start();
            daily.Kill();
            Assert.InRange(daily.Ms, (midnight - DateTime.Now).TotalMilliseconds, (midnight - before).TotalMilliseconds);
            Assert.False(daily.Capped);

            // about half a year away: past the timer's limit of Int32.MaxValue ms (24.8 days)
            var far = new CronWait($"0 0 1 {(DateTime.Now.Month + 5) % 12 + 1} *");
            far.Start();
            far.Kill();
            Assert.Equal(int.MaxValue, far.Ms);
            Assert.True(far.Capped);
        }

        [Fact]
        public void UnsignedPlugInDllIsRefusedAndItsJobDropped()
        {
            // Plug-ins are looked for in WebUI/WebApp/Bin beside the host program: a do-nothing host
            // JobHost.exe is run in a domain of its own, which then loads the job XML as the hosts do.
            var host = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("JobHost"), AssemblyBuilderAccess.Save, dir);
            var type = host.DefineDynamicModule("JobHost", "JobHost.exe").DefineType("JobHost");
            var main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes);
            main.GetILGenerator().Emit(OpCodes.Ret);
            type.CreateType();
            host.SetEntryPoint(main);
            host.Save("JobHost.exe");
            var plugin = Path.Combine(Directory.CreateDirectory(Path.Combine(dir, "WebUI", "WebApp", "Bin")).FullName, "Plugin.dll");
            File.Copy(typeof(JobProbe).Assembly.Location, plugin);

            // not unloaded: Mono's runtime can abort the test process while it aborts the domain's threads
            var domain = AppDomain.CreateDomain("JobHost", null, new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(typeof(JobProbe).Assembly.Location) });
            domain.ExecuteAssembly(Path.Combine(dir, "JobHost.exe"));
            domain.DoCallBack(LoadPlugInJob);
            var messages = (string[])domain.GetData("messages");
            Assert.Contains($"DLL: {plugin}, fail to check auth code", messages);
            Assert.Contains("Invalid schedule job detected!!", messages);
        }

        static void LoadPlugInJob()
        {
            var test = new JobEngineTests();
            using (test.Engine("<Job name=\"plugin\" start=\"1\">" + Step(1, 1, "Security.Tests::JobProbe.Run", 2, 3, " dllName=\"Plugin.dll\"") + "<Schedule interval=\"1\"/></Job>"))
                AppDomain.CurrentDomain.SetData("messages", test.Messages());
        }
    }
}
