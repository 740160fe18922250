using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using AlmeZo.CALLEDOR.MCP;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using Xunit;

namespace Security.Tests
{
    /// <summary>RegLogUtility on a folder of one SQLite registration log, answering the y/n question on a terminal (script).</summary>
    public class RegLogUtilityTests
    {
        static (string Output, string SqlLog) Run(string answer)
        {
            string dir = CloudProcessorTests.TempDir(), src = Directory.CreateDirectory(Path.Combine(dir, "src")).FullName;
            const string columns = @"""SQLite_FileName nvarchar(260)"", ""SQLite_TimeStamp datetime"", ""SQLite_SeqIdInBlob int"", ""CmdType nvarchar(20)"", ""RL_ComputerName nvarchar(50)""";
            using (var sql = CloudProcessorTests.Start("SqlServer.exe", dir, "data.json", @"{ ""statements"": { ""SELECT TOP 0"": { ""results"": [ { ""columns"": [" + columns + @"], ""rows"": [] } ] } },
                ""tables"": { ""tb_RegLog"": [" + columns + "] } }", out string sqlPort))
            {
                string key = Directory.CreateDirectory(Path.Combine(dir, "reg/LocalMachine/software/almezo/tvcs")).FullName;
                File.WriteAllText(Path.Combine(key, "values.xml"), $"<values><value name=\"SQLServer\" type=\"string\">127.0.0.1,{sqlPort}</value><value name=\"DBName\" type=\"string\">db</value></values>");
                File.WriteAllText(Path.Combine(dir, "DataSource.xml"), $"<DataSource><Source ID=\"sa\" Password=\"{new EncryptDecrypt().NewEncryptStr("pw")}\"/></DataSource>");
                File.WriteAllText(Path.Combine(dir, "LogMeta.5.5.xml"), "<LogProcessingRule><BatchLog msgID='7005'><Version><Dequeue><BulkInsert destination='tb_BatchRegJournal'>" +
                    "<Column name='RL_ComputerName'>1</Column></BulkInsert></Dequeue></Version></BatchLog></LogProcessingRule>");
                var msg = new Message();
                msg.Add(1, "PC-1");
                using (var con = new SQLiteConnection("Data Source=" + Path.Combine(src, "reg1.db")))
                {
                    con.Open();
                    var cmd = new SQLiteCommand("CREATE TABLE tb_RegLog (Timestamp DATETIME, CmdType TEXT, Data BLOB); INSERT INTO tb_RegLog VALUES ('2026-01-02 03:04:05', 'REG', @d)", con);
                    cmd.Parameters.AddWithValue("@d", msg.ToNetworkStream());
                    cmd.ExecuteNonQuery();
                }
                var psi = new ProcessStartInfo("script", $"-qec \"mono '{Path.Combine(ProgramRunner.Root, "bin", "RegLogUtility.exe")}' -sourceDir={src}\" /dev/null")
                    { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
                psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "reg");
                using (var p = Process.Start(psi))
                {
                    p.StandardInput.Write(answer + "\n"); p.StandardInput.Close();
                    string output = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    sql.Kill();
                    sql.WaitForExit();
                    return (output, File.ReadAllText(Path.Combine(dir, "SqlServer.exe.log")));
                }
            }
        }

        [Fact]
        public void YesImportsTheLogFilesOfTheFolder()
        {
            var (output, sqlLog) = Run("y");
            Assert.Contains("Start to import: reg1.db", output);
            Assert.Contains("BULK tb_RegLog: 1 rows", sqlLog);
            Assert.Contains("'reg1.db'", sqlLog);
            Assert.Contains("'PC-1'", sqlLog);
        }

        [Fact]
        public void NoImportsNothing()
        {
            var (output, sqlLog) = Run("n");
            Assert.Contains("1 SQLite DB file(s) are found", output);
            Assert.DoesNotContain("Start to import", output);
            Assert.DoesNotContain("BULK", sqlLog);
        }
    }
}
