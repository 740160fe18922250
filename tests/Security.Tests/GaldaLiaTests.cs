using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
    [Collection("ProductRegistry")]
    public class GaldaLiaTests
    {
        static string Param(string json)
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "galdalia-" + Path.GetRandomFileName())).FullName;
            File.WriteAllText(Path.Combine(dir, "Schema.xml"), "<DBSchema Name=\"dbo\"/>");
            File.WriteAllText(Path.Combine(dir, "param.json"), json);
            return dir;
        }

        static void Set(string key, string name = null, string value = null)
        {
            using (var k = Registry.LocalMachine.CreateSubKey(key))
            {
                if (name != null) k.SetValue(name, value);
                k.Flush(); // the program reads the registry files in its own process
            }
        }

        [Fact]
        public void CreatingDatabaseOnUnreachableServerIsDbError()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            var dir = Param($"{{\"dbserver\":\"127.0.0.1,{port}\",\"dbname\":\"db_New\",\"dbaccount\":\"sa\",\"dbpassword\":\"x\"}}");
            Set(@"SOFTWARE\AlmeZo\TVCS", "HomeDirectory", dir);
            Set(@"SOFTWARE\ODBC\ODBCINST.INI\ODBC Driver 13 for SQL Server", "Driver", "msodbcsql13.dll");
            Set(@"SOFTWARE\ODBC\ODBC.INI\ODBC Data Sources");

            var (code, output) = ProgramRunner.Run("GaldaLia.NET.exe", $"\"{dir}/param.json\"");

            Assert.Equal(ProgramRunner.Code(-3), code);
            Assert.Contains("Fail to create database 'db_New'", output);
            Assert.Contains("Status code = 08001", output);
        }

        [Fact]
        public void CreatesDatabaseSchemaConstraintsAndProceduresOnTheServer()
        {
            var home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "galdalia-" + Path.GetRandomFileName())).FullName;
            File.WriteAllText(Path.Combine(home, "data.json"), "{}");
            var server = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "SqlServer.exe")}\" 0 data.json log.txt")
                { WorkingDirectory = home, UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                var port = server.StandardOutput.ReadLine().Split(':')[1];
                var dir = Param($"{{\"dbserver\":\"127.0.0.1,{port}\",\"dbname\":\"db_New\",\"dbaccount\":\"sa\",\"dbpassword\":\"x\"}}");
                File.WriteAllText(Path.Combine(dir, "Schema.xml"), "<DBSchema Name=\"dbo\"><Database><SchemaTable><SchemaGroup><Table Name=\"tb_A\">"
                    + "<Attribute Name=\"ID\" DataType=\"seq_integer\" DataLength=\"default\" Nullable=\"false\" KeyType=\"primary\"/>"
                    + "<Attribute Name=\"Name\" DataType=\"unicode_string\" DataLength=\"64\" Nullable=\"true\" KeyType=\"none\"/></Table></SchemaGroup></SchemaTable></Database></DBSchema>");
                File.WriteAllText(Path.Combine(dir, "stmt_AddDefaultConstraint_50.sql"), "ALTER TABLE tb_A ADD CONSTRAINT DF_A DEFAULT '' FOR Name\nGO\n");
                File.WriteAllText(Path.Combine(dir, "SPList.txt"), "sp_A.sql\n");
                Directory.CreateDirectory(Path.Combine(dir, "MSSQL"));
                File.WriteAllText(Path.Combine(dir, "MSSQL", "sp_A.sql"), "CREATE PROCEDURE sp_A AS SELECT 1\nGO\n");
                File.Copy(Path.Combine(ProgramRunner.Root, "bin", "SQLExecutor.NET.exe"), Path.Combine(dir, "SQLExecutor.NET.exe"));
                System.Diagnostics.Process.Start("chmod", $"+x \"{dir}/SQLExecutor.NET.exe\"").WaitForExit();
                Set(@"SOFTWARE\AlmeZo\TVCS", "HomeDirectory", dir);
                Set(@"SOFTWARE\ODBC\ODBCINST.INI\ODBC Driver 13 for SQL Server", "Driver", "msodbcsql13.dll");
                Set(@"SOFTWARE\ODBC\ODBC.INI\ODBC Data Sources");
                Set(@"SOFTWARE\ODBC\ODBC.INI\CALLEDORTemp_DSN", "Server", "127.0.0.1,1"); // an earlier run's DSN (left on success): the program's own values count

                var (code, output) = ProgramRunner.Run("GaldaLia.NET.exe", $"\"{dir}/param.json\"", workDir: dir);

                Assert.Equal(0, code);
                var log = File.ReadAllText(Path.Combine(home, "log.txt"));
                Assert.Contains("CREATE DATABASE [db_New]\nlogin sa database=master\nUSE [db_New]\nCREATE TABLE [dbo].[tb_A] ([ID] int IDENTITY NOT NULL PRIMARY KEY, [Name] nvarchar(64) NULL)", log);
                Assert.Contains("login sa database=db_New\nALTER TABLE tb_A ADD CONSTRAINT DF_A DEFAULT '' FOR Name", log);
                Assert.Contains("CREATE PROCEDURE sp_A AS SELECT 1", log);
            }
            finally { server.Kill(); }
        }

        [Fact]
        public void MissingRequiredFieldIsBadParameter()
        {
            var dir = Param("{\"dbserver\":\"127.0.0.1\",\"dbname\":\"db_New\",\"dbpassword\":\"x\"}");
            var (code, output) = ProgramRunner.Run("GaldaLia.NET.exe", $"\"{dir}/param.json\"");
            Assert.Equal(ProgramRunner.Code(-1), code);
            Assert.Contains("Required property 'dbaccount' not found", output);
        }
    }
}
