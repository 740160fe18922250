using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using AlmeZo.CALLEDOR.iVP.CommonUtil;
using AlmeZo.CALLEDOR.iVP.Database;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
    /// <summary>The iVP parts: RuleUpdater started as the README starts it, the 030/083 library classes, all on stubs/SqlServer.</summary>
    [Collection("ProductRegistry")]
    public class IvpTests
    {
        const string Tvcs = @"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS";

        /// <summary>A result set answer: columns "Name type,..." and rows as JSON.</summary>
        static string Rs(string cols, string rows) =>
            $"{{\"results\":[{{\"columns\":[{string.Join(",", cols.Split(',').Select(c => "\"" + c + "\""))}],\"rows\":{rows}}}]}}";

        /// <summary>Starts the SQL Server stand-in in a new folder; the console's database settings point at it.</summary>
        static Process StartDb(string statements, out string dir, out string port)
        {
            dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ivp-" + Path.GetRandomFileName())).FullName;
            File.WriteAllText(Path.Combine(dir, "data.json"), "{\"statements\":{" + statements + "}}");
            var server = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "SqlServer.exe")}\" 0 data.json log.txt")
                { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true });
            port = server.StandardOutput.ReadLine().Split(':')[1];
            File.WriteAllText(Path.Combine(dir, "DataSource.xml"),
                $"<DataSource><Source ID=\"sa\" Password=\"{new EncryptDecrypt().NewEncryptStr("pw")}\"/></DataSource>");
            Registry.SetValue(Tvcs, "HomeDirectory", dir);
            Registry.SetValue(Tvcs, "SQLServer", "127.0.0.1," + port);
            Registry.SetValue(Tvcs, "DBName", "db_ControlManager");
            Registry.SetValue(Tvcs, "SQLWinAccount", "0");
            using (var k = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\AlmeZo\TVCS", true)) k.Flush();
            return server;
        }

        const string PayloadFilterColumns = "PayloadFilter2ID bigint,TBUID char(36),Identifier varchar(15),Name varchar(254),Description varchar(2000),Type int,Priority int,"
            + "ConnectionTypeID bigint,GDL varchar(max),Severity int,Issued datetime,Mode int,AssignByDefault bit,RequiresConfiguration bit,RequiresTBUIDs varchar(2000),"
            + "RecommendationsMode int,CvssScore int,Flags varchar(2000),Tags varchar(2000),OriginalIssue datetime,SECUNIACache varchar(4000),BUGTRAQCache varchar(4000),"
            + "MSCache varchar(4000),CVECacheClob varchar(max),Version varchar(32)";

        static string Filter(string tbuid, string version, string connectionType) =>
            $"<PayloadFilter2 TBUID='{tbuid}' Version='{version}' Identifier='100{version}' Name='{tbuid} rule' Description='d' Type='1' Priority='2' "
            + $"ConnectionTypeTBUID='{connectionType}' GDL='g' Severity='1' Issued='86400000' Mode='0' AssignByDefault='true' RequiresConfiguration='false' RequiresTBUIDs='' Flags='' Tags='' />";

        /// <summary>Packs the rule update as pattern/DSRU_20261213_00000001.zip beside server.ini, runs RuleUpdater on it and gives the database log.</summary>
        static string RunUpdater(string statements, string dsru)
        {
            using (var server = StartDb(statements, out string dir, out _))
                try
                {
                    var pkg = Directory.CreateDirectory(Path.Combine(dir, "pkg")).FullName;
                    File.WriteAllText(Path.Combine(pkg, "DSRU_20261213_00000001.dsru"), dsru);
                    Directory.CreateDirectory(Path.Combine(dir, "pattern"));
                    ZipFile.CreateFromDirectory(pkg, Path.Combine(dir, "pattern", "DSRU_20261213_00000001.zip"));
                    File.WriteAllText(Path.Combine(dir, "server.ini"), "[Pattern]\nP.48040231=pattern/DSRU_20261213_00000001.zip,12345\n");
                    ProgramRunner.Run("RuleUpdater.exe", $"\"{dir}\\server.ini\"");
                    var log = Path.Combine(dir, "log.txt");
                    return File.Exists(log) ? File.ReadAllText(log) : "";
                }
                finally { server.Kill(); }
        }

        [Fact]
        public void RuleUpdaterAppliesThePackageToTheRuleTablesInOneTransaction()
        {
            var rows = new[] {
                "\"FROM OSCE_iVP.vulnerabilitylinks LEFT JOIN\":" + Rs("TBUID char(36),VulnerabilityLinkID bigint,VulnerabilityID bigint,Type int,ExternalLink varchar(254),Url varchar(254),Description varchar(254)",
                    "[[\"V-OLD\",50,5,0,\"2000-0001\",\"\",\"\"]]"),
                "\"FROM OSCE_iVP.vulnerabilitypayloadfilter2s LEFT JOIN\":" + Rs("TBUID char(36),VulnerabilityPayloadFilter2ID bigint,VulnerabilityID bigint,PayloadFilter2TBUID varchar(254)", "[[\"V-OLD\",60,5,\"PF-OLD\"]]"),
                "\"SELECT * FROM OSCE_iVP.connectiontypes\":" + Rs("ConnectionTypeID bigint,TBUID char(36),Name varchar(254),Tags varchar(254)", "[[1,\"CT-1\",\"TCP\",\"\"],[3,\"CT-OLD\",\"Old\",\"\"]]"),
                "\"SELECT * FROM OSCE_iVP.payloadfilter2s\":" + Rs(PayloadFilterColumns,
                    "[[10,\"PF-1\",\"1001\",\"PF-1 rule\",\"d\",1,2,1,\"g\",1,null,0,true,false,\"\",0,0,\"\",\"\",null,\"\",\"\",\"\",\"\",\"1\"],"
                    + "[11,\"PF-OLD\",\"1009\",\"old\",\"d\",1,2,1,\"g\",1,null,0,true,false,\"\",0,0,\"\",\"\",null,\"\",\"\",\"\",\"\",\"1\"]]"),
                "\"SELECT * FROM OSCE_iVP.vulnerabilities\":" + Rs("VulnerabilityID bigint,TBUID char(36),DateReported datetime,Type int,DescriptionExternal varchar(2000),Solution varchar(2000),Severity int,CvssScore int,PublicVulnerabilityTitle varchar(254)",
                    "[[5,\"V-OLD\",\"2000-01-01T00:00:00\",1,\"\",\"\",1,10,\"old\"]]"),
                "\"INSERT INTO OSCE_iVP.connectiontypes\":" + Rs("bigint", "[[2]]"),
                "\"INSERT INTO OSCE_iVP.vulnerabilities\":" + Rs("bigint", "[[7]]"),
            };
            var log = RunUpdater(string.Join(",", rows), "<DSRuleUpdate>"
                + "<ConnectionTypes><ConnectionType TBUID='CT-1' Name='TCP2' Tags='' /><ConnectionType TBUID='CT-2' Name='UDP' Tags='' /></ConnectionTypes>"
                + "<Vulnerabilities><Vulnerability TBUID='V-1' DateReported='86400000' Type='1' Severity='3' CVSS='7.5' VulnerabilityTitle='Heartbleed' DescriptionExternal='' Solution='' Filters='PF-1,PF-2'>"
                + "<VulnerabilityLinks><VulnerabilityLink Type='0' ID='2014-0160' Url='' Description='' /><VulnerabilityLink Type='2' ID='ms08-067' Url='' Description='' /></VulnerabilityLinks>"
                + "</Vulnerability></Vulnerabilities>"
                + "<PayloadFilter2s>" + Filter("PF-1", "2", "CT-1") + Filter("PF-2", "1", "CT-2") + "</PayloadFilter2s>"
                + "<PayloadFilter2Metadatas><PayloadFilter2Metadata TBUID='M-1' PayloadFilter2TBUID='PF-2' Name='k' Value='v' /></PayloadFilter2Metadatas></DSRuleUpdate>");
            Assert.Contains("@TBUID='CT-1', @Name='TCP2', @Tags='', @ConnectionTypeID=1", log);   // updated
            Assert.Contains("@ConnectionTypeID=3", log);                                          // CT-OLD deleted
            Assert.Contains("@TBUID='V-1', @DateReported=1970-01-02 00:00:00.000, @Type=1, @DescriptionExternal='', @Solution='', @Severity=3, @CvssScore=75", log);
            Assert.Contains("@VulnerabilityID=7, @Type=2, @ExternalLink='ms08-067'", log);
            Assert.Contains("@VulnerabilityID=7, @PayloadFilter2TBUID='PF-2'", log);
            Assert.Contains("@VulnerabilityLinkID=50", log);                                      // links and vulnerability of V-OLD deleted
            Assert.Contains("@VulnerabilityPayloadFilter2ID=60", log);
            Assert.Contains("WHERE VulnerabilityID=@VulnerabilityID', '@VulnerabilityID bigint', @VulnerabilityID=5", log);
            Assert.Contains("@CvssScore=75, @Flags='', @Tags='', @OriginalIssue=1970-01-02 00:00:00.000, @SECUNIACache='', @BUGTRAQCache='', @MSCache='MS08-067', @CVECacheClob='CVE-2014-0160', @Version='2', @PayloadFilter2ID=10", log);
            Assert.Contains("@TBUID='PF-2', @Identifier='1001', @Name='PF-2 rule', @Description='d', @Type=1, @Priority=2, @ConnectionTypeID=2, @GDL='g', @Severity=3", log);
            Assert.Contains("@PayloadFilter2ID=11", log);                                         // PF-OLD deleted
            Assert.Contains("@TBUID='M-1', @PayloadFilter2TBUID='PF-2', @Name='k', @Value='v'", log);
            Assert.EndsWith("COMMIT TRANSACTION\n", log);
            Assert.False(Directory.Exists(Path.Combine(ProgramRunner.Root, "bin", "temp")));
        }

        [Fact]
        public void RuleUpdaterCommitsNothingWhenAFilterNamesAConnectionTypeNotInThePackage()
        {
            var log = RunUpdater("", "<DSRuleUpdate><ConnectionTypes /><Vulnerabilities /><PayloadFilter2s>" + Filter("PF-1", "1", "CT-9")
                + "</PayloadFilter2s><PayloadFilter2Metadatas /></DSRuleUpdate>");
            Assert.Contains("BEGIN TRANSACTION", log);
            Assert.DoesNotContain("payloadfilter2s (", log);
            Assert.EndsWith("BEGIN TRANSACTION\nROLLBACK TRANSACTION\n", log);
        }

        [Fact]
        public void PersistentRowsAreWrittenOnTheCallersTransaction()
        {
            using (var server = StartDb("", out string dir, out string port))
                try
                {
                    DatabaseInstance.initInstance($"Data Source=127.0.0.1,{port};Initial Catalog=db_ControlManager;User ID=sa;Password=x;Pooling=false");
                    using (var conn = new SqlConnection(DatabaseInstance.getInstance().ConnectionString))
                    {
                        conn.Open();
                        var trans = conn.BeginTransaction();
                        var info = new OSCEServerInfo { OSCEServer = "osce1", Version = 3 };
                        info.insert(conn, trans);
                        info.Version = 4;
                        info.update(conn, trans);
                        var host = new HostPayloadFilter { HostTBUID = "6f9619ff-8b86-d011-b42d-00c04fc964ff", Identifier = "1001" };
                        host.insert(conn, trans);
                        host.update(conn, trans, "1002");
                        host.delete(conn, trans);
                        trans.Commit();
                    }
                    var log = File.ReadAllText(Path.Combine(dir, "log.txt"));
                    Assert.Contains("'@OSCEServer varchar(256),@Version int', 'INSERT INTO OSCE_iVP.osceserverinfos (OSCEServer, Version) VALUES (@OSCEServer, @Version);', @OSCEServer='osce1', @Version=3", log);
                    Assert.Contains("WHERE OSCEServer=@OSCEServer', '@OSCEServer nvarchar(5),@Version int', @OSCEServer='osce1', @Version=4", log);
                    Assert.Contains("@HostTBUID=6f9619ff-8b86-d011-b42d-00c04fc964ff, @Identifier=1001, @TargetIdentifier=1002", log);
                    Assert.EndsWith("COMMIT TRANSACTION\n", log);
                }
                finally { server.Kill(); }
        }

        [Fact]
        public void OrderByKeysMapToTableQualifiedColumns()
        {
            Assert.Equal("OSCE_iVP.connectiontypes.Name", SafeOrderByKeywords.MAPPING["ConnectionTypeName"]);
            Assert.Equal("CAST(CVECacheClob AS VARCHAR(1000))", SafeOrderByKeywords.MAPPING["CVECacheClob"]);
        }

        [Fact]
        public void EpochMillisecondsBecomeAnUnspecifiedDateTime()
        {
            var date = DateTimeUtil.ToDateTime(1418515200123);
            Assert.Equal(new DateTime(2014, 12, 14, 0, 0, 0, 123), date);
            Assert.Equal(DateTimeKind.Unspecified, date.Kind);
        }
    }
}
