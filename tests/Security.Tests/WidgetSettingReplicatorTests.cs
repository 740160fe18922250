using System.IO;
using Xunit;

namespace Security.Tests
{
    public class WidgetSettingReplicatorTests
    {
        /// <summary>WidgetSettingReplicator.exe (064): its first step stops IIS (w3svc) through ServiceController, which Mono does
        /// not implement, so the run ends in the code's own rollback: IIS is started again and the exit code is -1.</summary>
        [Fact]
        public void StopIisFailsSoTheRunRollsBack()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "wsr-" + Path.GetRandomFileName())).FullName;
            File.WriteAllText(Path.Combine(dir, "WidgetAccountReplicationSettings.ini"), "[Group1]\nSourceUserName=alice\nTargetUsers=bob\n");

            var (code, output) = ProgramRunner.Run("WidgetSettingReplicator.exe", "", workDir: dir);

            Assert.Equal(ProgramRunner.Code(-1), code);
            Assert.Contains("Unable to stop the IIS service.", output);
            Assert.Contains("Start IIS service...", output);
        }
    }
}
