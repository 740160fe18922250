using System;
using System.Diagnostics;
using System.IO;

namespace Security.Tests
{
    /// <summary>A test class's own folder and stubs/SqlServer started there on a free port; the server ends with the class.</summary>
    public abstract class StandInDatabaseTest : IDisposable
    {
        protected readonly string dir;
        Process server;

        protected StandInDatabaseTest(string prefix)
        {
            dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), prefix + Path.GetRandomFileName())).FullName;
        }

        /// <summary>Starts the stand-in with this data file and gives the connection string to it.</summary>
        protected string StartDatabase(string json)
        {
            File.WriteAllText(Path.Combine(dir, "data.json"), json);
            server = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "SqlServer.exe")}\" 0 data.json log.txt")
                { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true });
            return $"Data Source=127.0.0.1,{server.StandardOutput.ReadLine().Split(':')[1]};Initial Catalog=db_ControlManager;User ID=sa;Password=x;Pooling=false";
        }

        protected string Log => File.ReadAllText(Path.Combine(dir, "log.txt"));

        public void Dispose() { if (server != null && !server.HasExited) server.Kill(); }
    }
}
