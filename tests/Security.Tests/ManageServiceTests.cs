using System.Diagnostics;
using System.IO;
using Xunit;

namespace Security.Tests
{
    /// <summary>ManageService.exe (034): Mono's ServiceController has no services, so each service step fails and the JSON error is the result.</summary>
    public class ManageServiceTests
    {
        [Fact]
        public void StopWithKillEndsProductProcessesAndReportsLastFailedService()
        {
            var exe = Path.Combine(Path.GetTempPath(), "ms-" + Path.GetRandomFileName(), "LogProcessor");
            Directory.CreateDirectory(Path.GetDirectoryName(exe));
            File.Copy("/bin/sleep", exe);
            Process.Start("chmod", "+x \"" + exe + "\"").WaitForExit();

            // 137: the product process ended by SIGKILL.
            var (code, output) = ProgramRunner.RunAlone($"'{exe}' 120 & mono ManageService.exe -o stop -k; c=$?; wait $!; echo product=$?; exit $c");

            Assert.Contains("product=137", output);
            Assert.Equal(5, code);
            Assert.Contains("{\"settings\":{\"ret_code\":\"5\",\"ret_message\":\"CannotStopService_BRAVIBEX\"}}", output);
        }

        [Fact]
        public void StartReportsTmcmFailureOverInfrastructure()
        {
            var (code, output) = ProgramRunner.Run("ManageService.exe", "-o START");
            Assert.Equal(2, code);
            Assert.Contains("\"ret_message\":\"CannotStartService_TMCM\"", output);
        }

        [Fact]
        public void RestartReportsStopFailureFirst()
        {
            var (code, output) = ProgramRunner.RunAlone("mono ManageService.exe -o restart");
            Assert.Equal(5, code);
            Assert.Contains("\"ret_message\":\"CannotStopService_BRAVIBEX\"", output);
        }

        [Fact]
        public void MissingOperationValueIsUnsupported()
        {
            var (code, output) = ProgramRunner.Run("ManageService.exe", "-k -o");
            Assert.Equal(1, code);
            Assert.Contains("{\"settings\":{\"ret_code\":\"1\",\"ret_message\":\"UnsupportedOperation\"}}", output);
        }
    }
}
