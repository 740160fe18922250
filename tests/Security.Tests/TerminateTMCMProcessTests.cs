using System.Diagnostics;
using System.IO;
using Xunit;

namespace Security.Tests
{
    public class TerminateTMCMProcessTests
    {
        static string TempDir() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "terminate-" + Path.GetRandomFileName())).FullName;

        [Fact]
        public void WithoutDfKillsProductProcessesByName()
        {
            var exe = Path.Combine(TempDir(), "DSRUDecrypter");
            File.Copy("/bin/sleep", exe);
            Process.Start("chmod", $"+x \"{exe}\"").WaitForExit();
            // it kills the product's processes (sCloudProcessor.NET, LogProcessor, ...) by name across the machine: run in a
            // PID namespace of its own, it sees only the one the script started (137: ended by SIGKILL)
            var (code, output) = ProgramRunner.RunAlone($"'{exe}' 30 & mono TerminateTMCMProcess.exe; c=$?; wait $!; echo victim=$?; exit $c");
            Assert.Equal(0, code);
            Assert.Contains("victim=137", output);
        }

        [Fact]
        public void DetectModeReturnsZeroWhenNoListedApplicationRuns()
        {
            var list = Path.Combine(TempDir(), "apps.txt");
            File.WriteAllText(list, "NoSuchApp1:First App\nNoSuchApp2\n");
            var (code, _) = ProgramRunner.Run("TerminateTMCMProcess.exe", $"\"-DF:{list}\" \"-DN:Detector\"", xvfb: true);
            Assert.Equal(0, code);
        }

        [Fact]
        public void MissingListFileResultIsRemappedToDeCode()
        {
            var (code, _) = ProgramRunner.Run("TerminateTMCMProcess.exe", "-DF:/no/such/list.txt -DE:7", xvfb: true);
            Assert.Equal(7, code);
        }
    }
}
