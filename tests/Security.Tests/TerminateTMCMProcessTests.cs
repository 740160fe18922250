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
            using (var victim = Process.Start(exe, "300"))
            {
                try
                {
                    var (code, _) = ProgramRunner.Run("TerminateTMCMProcess.exe", "");
                    Assert.Equal(0, code);
                    Assert.True(victim.WaitForExit(5000));
                }
                finally { if (!victim.HasExited) victim.Kill(); }
            }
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
