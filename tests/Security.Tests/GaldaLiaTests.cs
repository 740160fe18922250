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
        public void MissingRequiredFieldIsBadParameter()
        {
            var dir = Param("{\"dbserver\":\"127.0.0.1\",\"dbname\":\"db_New\",\"dbpassword\":\"x\"}");
            var (code, output) = ProgramRunner.Run("GaldaLia.NET.exe", $"\"{dir}/param.json\"");
            Assert.Equal(ProgramRunner.Code(-1), code);
            Assert.Contains("Required property 'dbaccount' not found", output);
        }
    }
}
