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
            using (var product = Process.Start(exe, "120"))
            {
                var (code, output) = ProgramRunner.Run("ManageService.exe", "-o stop -k");

                Assert.True(product.WaitForExit(5000));
                Assert.Equal(5, code);
                Assert.Contains("{\"settings\":{\"ret_code\":\"5\",\"ret_message\":\"CannotStopService_BRAVIBEX\"}}", output);
            }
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
            var (code, output) = ProgramRunner.Run("ManageService.exe", "-o restart");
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
