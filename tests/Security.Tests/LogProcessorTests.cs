using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Messaging;
using System.Threading;
using AlmeZo.CALLEDOR.LogProcessor;
using AlmeZo.CALLEDOR.LogProcessor.OfflineBatch;
using AlmeZo.CALLEDOR.Utilities;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using Microsoft.Win32;
using Xunit;
using Mcp = AlmeZo.CALLEDOR.MCP;

namespace Security.Tests
{
    /// <summary>
    /// LogProcessor's intake (122): logs sent to MSMQ (Mono's System.Messaging over RabbitMQ) as the
    /// product sends them (label "msgID,major,minor", body an MCP blob in network order) reach the
    /// SQL stand-in as LogMeta.5.5.xml says; the start-up syncs write their rows.
    /// </summary>
    [Collection("ProductRegistry")]
    public class LogProcessorTests
    {
        const string Tvcs = @"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS";
        static readonly string Suffix = Guid.NewGuid().ToString("N").Substring(0, 8);

        const string LogMeta = @"<LogProcessingRule>
  <Queues><NonBatchQueue>lp_status_{0}</NonBatchQueue><BatchQueue>lp_security_{0}</BatchQueue><BatchQueue>CALLEDOR_status15Queue</BatchQueue></Queues>
  <NonBatchLog name='StatusLog' msgID='12'><Version major='1' minor='0' byteorder='network'><Dequeue>
    <CallStoredProcedure name='sp_updatestatuslogcommoninfo'>
      <param name='@EI_EntityID' sqlDbType='nvarchar'><valueSLFID>1001</valueSLFID></param>
      <param name='@EI_IPAddressList' sqlDbType='nvarchar'><valueSLFID>1002</valueSLFID></param>
      <param name='@EI_Status' sqlDbType='int'><valueSLFID>1003</valueSLFID></param>
    </CallStoredProcedure></Dequeue></Version></NonBatchLog>
  <BatchLog name='SecurityLog' msgID='1705'><Version major='1' minor='0'><Dequeue>
    <BulkInsert destination='tb_SecurityLog'>
      <Field name='SLF_EntityID' dataType='String'><valueSLFID>1001</valueSLFID></Field>
      <Field name='SLF_VirusName' dataType='String'><valueSLFID>1100</valueSLFID></Field>
      <Field name='SLF_Action' dataType='Int16'><valueSLFID>1101</valueSLFID></Field>
      <Field name='SLF_Source' dataType='String'><staticValue>MSMQ</staticValue></Field>
    </BulkInsert></Dequeue></Version></BatchLog>
  <BatchLog name='StatusLog15' msgID='15'><Version major='1' minor='0'><Dequeue>
    <BulkInsert destination='tb_StatusLogJournalCommon'>
      <Field name='SLF_EntityID' dataType='String'><valueSLFID>1001</valueSLFID></Field>
      <Field name='SLF_IPAddressList' dataType='String'><valueSLFID>1002</valueSLFID></Field>
    </BulkInsert></Dequeue></Version></BatchLog>
</LogProcessingRule>";

        const string Data = @"{ ""statements"": {
  ""select top 0 * from [tb_SecurityLog]"": { ""results"": [ { ""columns"": [""SLF_EntityID nvarchar(64)"", ""SLF_VirusName nvarchar(20)"", ""SLF_Action smallint"", ""SLF_Source nvarchar(16)""], ""rows"": [] } ] },
  ""select top 0 * from [tb_StatusLogJournalCommon]"": { ""results"": [ { ""columns"": [""SLF_EntityID nvarchar(64)"", ""SLF_IPAddressList nvarchar(256)""], ""rows"": [] } ] } },
  ""tables"": { ""tb_SecurityLog"": [""SLF_EntityID nvarchar(64)"", ""SLF_VirusName nvarchar(20)"", ""SLF_Action smallint"", ""SLF_Source nvarchar(16)""],
                ""tb_StatusLogJournalCommon"": [""SLF_EntityID nvarchar(64)"", ""SLF_IPAddressList nvarchar(256)""],
                ""dbo.tmp_L10NTMCM_"": [""category nvarchar(10)"", ""idmap nvarchar(10)"", ""symbolic nvarchar(256)"", ""displayname nvarchar(2048)"", ""lang nvarchar(10)""] } }";

        static LogProcessorTests()
        {
            // Mono's System.Messaging over the machine's RabbitMQ broker (started here if it is not running)
            Environment.SetEnvironmentVariable("MONO_MESSAGING_PROVIDER", "Mono.Messaging.RabbitMQ.RabbitMQMessagingProvider,Mono.Messaging.RabbitMQ");
            if (Run("rabbitmqctl", "-n rabbit@localhost status") != 0)
            {
                var psi = new ProcessStartInfo("rabbitmq-server") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
                psi.EnvironmentVariables["RABBITMQ_NODENAME"] = "rabbit@localhost";
                Process.Start(psi);
                for (int i = 0; i < 60 && Run("rabbitmqctl", "-n rabbit@localhost status") != 0; i++) Thread.Sleep(1000);
            }
        }

        static int Run(string file, string args)
        {
            try
            {
                using (var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
                {
                    p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    return p.ExitCode;
                }
            }
            catch (Exception) { return -1; }
        }

        sealed class Env : IDisposable
        {
            public string Dir, MetaFile;
            public Process Server;
            public TmConnectionPool Pool;

            public Env()
            {
                Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lp122-" + Path.GetRandomFileName())).FullName;
                MetaFile = Path.Combine(Dir, "LogMeta.5.5.xml");
                File.WriteAllText(MetaFile, string.Format(LogMeta, Suffix));
                File.WriteAllText(Path.Combine(Dir, "data.json"), Data);
                Server = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "SqlServer.exe")}\" 0 data.json log.txt")
                    { WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardOutput = true });
                string port = Server.StandardOutput.ReadLine().Split(':')[1];
                File.WriteAllText(Path.Combine(Dir, "DataSource.xml"),
                    $"<DataSource><Source ID=\"sa\" Password=\"{new EncryptDecrypt().NewEncryptStr("pw")}\"/></DataSource>");
                File.WriteAllText(Path.Combine(Dir, "SystemConfiguration.xml"),
                    "<Document><MSG Type='TVCS_SYSTEM_CONFIGURATION'><P Name='m_iRegLog_Enable' Value='0'/><P Name='m_strTMS_Language' Value='en_US'/></MSG></Document>");
                Registry.SetValue(Tvcs, "HomeDirectory", Dir);
                Registry.SetValue(Tvcs, "SQLServer", "127.0.0.1," + port);
                Registry.SetValue(Tvcs, "DBName", "db_ControlManager");
                Registry.SetValue(Tvcs, "SQLWinAccount", "0");
                Pool = new TmConnectionPool(10, 1, 15, new SystemConnectionStrings("/WebApp", "db_CMConnectionString"));
            }

            public string Log(string expected)
            {
                string path = Path.Combine(Dir, "log.txt"), log = "";
                for (int i = 0; i < 100 && !log.Contains(expected); i++, Thread.Sleep(200))
                    if (File.Exists(path)) log = File.ReadAllText(path);
                return log;
            }

            public CALLEDORQueue Queue(string name)
            {
                string path = @".\private$\" + name;
                if (!MessageQueue.Exists(path)) MessageQueue.Create(path);
                var q = new CALLEDORQueue(name);
                q.Open(false);
                try { while (true) q.MessageQueue.Receive(TimeSpan.FromMilliseconds(200)); } catch (MessageQueueException) { } // left over by an earlier run
                return q;
            }

            public void Dispose() { try { Server.Kill(); } catch (InvalidOperationException) { } }
        }

        static byte[] Blob(params object[] idValues)
        {
            var m = new Mcp.Message();
            for (int i = 0; i < idValues.Length; i += 2)
            {
                if (idValues[i + 1] is string s) m.Add((int)idValues[i], s);
                else if (idValues[i + 1] is short h) m.Add((int)idValues[i], h);
                else m.Add((int)idValues[i], (int)idValues[i + 1]);
            }
            return m.ToNetworkStream();
        }

        static void Send(CALLEDORQueue queue, string label, byte[] body)
        {
            using (var mq = new MessageQueue(queue.Path, QueueAccessMode.Send))
                mq.Send(new System.Messaging.Message { Label = label, BodyStream = new MemoryStream(body) });
        }

        [Fact]
        public void StatusLogFromItsQueueBecomesTheStoredProcedureCall()
        {
            using (var env = new Env())
            {
                var queue = env.Queue("lp_status_" + Suffix);
                var factory = new MQMessageHandlerFactory(new NonBatchHandlerProxy(env.MetaFile, new LogSignature("NonBatchLog", 99, "1", "0")));
                var logHelper = new LogMetaHelper(env.MetaFile);
                foreach (LogSignature sign in logHelper.FindAllNonBatchLogs())
                    factory.Register(sign.Label, new NonBatchHandlerProxy(env.MetaFile, sign));
                Send(queue, "12,1,0", Blob(1001, "AGENT-7", 1002, "10.1.2.3;2001:0DB8:0:0:0:0:0:1", 1003, 2));

                // Mono's MessageQueue never raises ReceiveCompleted, so the message is taken as
                // MQOneByOneDispatcher's RunHandler takes it: received, its label's handler, a pooled connection.
                var msg = queue.MessageQueue.Receive(TimeSpan.FromSeconds(10));
                using (IAutoConn conn = env.Pool.GetConnection())
                    factory.GetHandler(msg.Label).HandleMessage(msg, conn);

                string log = env.Log("sp_updatestatuslogcommoninfo");
                Assert.Contains("sp_updatestatuslogcommoninfo @EI_EntityID='AGENT-7', @EI_IPAddressList='10.1.2.3;2001:db8::1', @EI_Status=2", log);
            }
        }

        // Main's batch path: MQBatchReader reads the batch queues and BatchInsertDispatcher hands each read to a BatchLogWorker
        static void RunBatch(Env env, CALLEDORQueue queue)
        {
            var exit = new ManualResetEvent(false);
            var reader = new MQBatchReader(TimeSpan.FromMilliseconds(300), 100, new Collection<CALLEDORQueue> { queue }, 30, 10, 10) { RetryIntervalInSec = 1 };
            reader.MessageReceiveHandler += new BatchInsertDispatcher(env.Pool, env.MetaFile, new LogRecorderSetting()).OnMessageReceived;
            var thread = new Thread(() => reader.StartAndWaitforExit(exit));
            thread.Start();
            env.Log("BULK tb_SecurityLog");
            exit.Set();
            Assert.True(thread.Join(10000));
        }

        [Fact]
        public void SecurityLogOfABatchQueueIsBulkInsertedWithItsFieldValues()
        {
            using (var env = new Env())
            {
                var queue = env.Queue("lp_security_" + Suffix);
                Send(queue, "1705,1,0", Blob(1001, "AGENT-7", 1100, "TROJ_TEST", 1101, (short)3));
                RunBatch(env, queue);

                string log = env.Log("BULK tb_SecurityLog");
                Assert.Contains("BULK tb_SecurityLog: 1 rows ('AGENT-7', 'TROJ_TEST', 3, 'MSMQ')", log);
            }
        }

        [Fact]
        public void MalformedLogIsSkippedAndTheRestOfItsBatchIsInserted()
        {
            using (var env = new Env())
            {
                var queue = env.Queue("lp_security_" + Suffix);
                byte[] good = Blob(1001, "AGENT-8", 1100, "WORM_X", 1101, (short)1);
                Send(queue, "1705,1,0", new byte[] { 0, 0, 3, 0xE9, 0, 2, 0, 0, 0x7F, 0xFF }); // element 1001 claims 32767 bytes
                Send(queue, "1705,1,0", good);
                RunBatch(env, queue);

                string log = env.Log("BULK tb_SecurityLog");
                Assert.Contains("BULK tb_SecurityLog: 1 rows ('AGENT-8', 'WORM_X', 1, 'MSMQ')", log);
            }
        }

        [Fact]
        public void StatusLogBatchReaderBulkInsertsSeveralLogsOfItsQueue()
        {
            using (var env = new Env())
            {
                var queue = env.Queue("CALLEDOR_status15Queue");
                for (int i = 1; i <= 3; i++)
                    Send(queue, "15,1,0", Blob(1001, "AGENT-" + i, 1002, "fe80:0:0:0:0:0:0:" + i));
                var exit = new ManualResetEvent(false);
                var reader = new MQStatusLogBatchReader(TimeSpan.FromMilliseconds(300), 100, new Collection<CALLEDORQueue> { queue }, exit, env.Pool, env.MetaFile);
                var thread = new Thread(reader.Run);
                thread.Start();
                string log = env.Log("BULK tb_StatusLogJournalCommon");
                exit.Set();
                Assert.True(thread.Join(10000));
                Assert.Contains("BULK tb_StatusLogJournalCommon: 3 rows ('AGENT-1', 'fe80::1') ('AGENT-2', 'fe80::2') ('AGENT-3', 'fe80::3')", log);
            }
        }

        [Fact]
        public void StartUpSyncsWriteSystemConfigurationAndStringTableIdMappingRows()
        {
            using (var env = new Env())
            {
                string idmap = Path.Combine(env.Dir, "idmapping.xml"), strings = Path.Combine(env.Dir, "stringtable.xml");
                File.WriteAllText(idmap, "<IDMapping><TableMapping><Item Category='3' IdMapName='LogType' StrTableName='LogTypeStr'/></TableMapping>" +
                    "<Category Type='SLF_PRODUCT_TVCS'><IDMappingTable Name='LogType'><MapItem Name='ID_VIRUS' ID='1705'/></IDMappingTable></Category></IDMapping>");
                File.WriteAllText(strings, "<StringTables><Language Type='en_US'><Category Type='SLF_PRODUCT_TVCS'><StringTable Name='LogTypeStr'>" +
                    "<String ID='ID_VIRUS' DisplayName='Virus log'/></StringTable></Category></Language></StringTables>");
                using (IAutoConn conn = env.Pool.GetConnection())
                    new L10nTable(idmap, strings).RecreateTableData(conn.SqlConn);
                SystemConfigTable.Init(env.Pool, Path.Combine(env.Dir, "SystemConfiguration.xml"));
                using (IAutoConn conn = env.Pool.GetConnection())
                    SystemConfigTable.UpdateSystemConfigureToDB(conn.SqlConn);
                string log = env.Log("m_strTMS_Language");
                Assert.Contains("truncate table tb_SystemConfiguration", log);
                Assert.Contains("@name='m_iRegLog_Enable', @value='0'", log);
                Assert.Contains("@name='m_strTMS_Language', @value='en_US'", log);
                Assert.Contains("BULK dbo.tmp_L10NTMCM_: 1 rows ('3', '1705', 'ID_VIRUS', 'Virus log', 'en_US')", log);
                Assert.Contains("TRUNCATE TABLE L10NTMCM INSERT INTO L10NTMCM", log);
            }
        }

        [Fact]
        public void AdCircleFinderEndsWhenTwoAccountsShareAManagerChainWithoutACircle()
        {
            using (var env = new Env())
            {
                File.WriteAllText(Path.Combine(env.Dir, "data.json"), @"{ ""statements"": { ""FROM v_AD_AllUserTmp"": { ""results"": [ { ""columns"": [""SAMAccountName nvarchar(64)"", ""DN nvarchar(64)"", ""ManagerDN nvarchar(64)""],
  ""rows"": [[""dave"", ""CN=dave"", ""CN=erin""], [""erin"", ""CN=erin"", ""CN=gina""], [""gina"", ""CN=gina"", """"], [""frank"", ""CN=frank"", ""CN=erin""]] } ] } } }");
                ADCircleFinder.SetConnectionPool(env.Pool);
                bool result = false;
                var thread = new Thread(() => result = new ADCircleFinder().FindCircles()) { IsBackground = true };
                thread.Start();
                Assert.True(thread.Join(20000), "FindCircles did not end");
                Assert.True(result);
            }
        }

        [Fact]
        public void DeploySuspiciousObjectRunsAgainAfterARunThatFailedLoadingItsSettings()
        {
            using (var env = new Env())
            {
                string data = Path.Combine(env.Dir, "data.json");
                File.WriteAllText(data, @"{ ""procedures"": { ""sp_QueryAllEnabledTippingPointSetting"": { ""error"": ""connection lost"" } } }");
                DeploySuspiciousObject.SetConnectionPool(env.Pool);
                Assert.ThrowsAny<Exception>(() => new DeploySuspiciousObject().execute());
                File.WriteAllText(data, "{}");
                Assert.False(new DeploySuspiciousObject().execute()); // a real run finding no appliance, not "in progress"
            }
        }
    }
}
