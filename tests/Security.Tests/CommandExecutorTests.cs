using System.IO;
using Xunit;

namespace Security.Tests
{
    public class CommandExecutorTests
    {
        static string TempDir() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cmdexec-" + Path.GetRandomFileName())).FullName;

        [Fact]
        public void RunsCommandInWorkDirAndAppendsOutputToLog()
        {
            var dir = TempDir();
            File.WriteAllText(Path.Combine(dir, "in.txt"), "hello");
            var log = Path.Combine(dir, "run.log");

            var (code, _) = ProgramRunner.Run("CommandExecutor.exe", $"\"-c=cat in.txt && echo world\" \"-w={dir}\" \"-d={log}\"");

            Assert.Equal(0, code);
            Assert.Contains("[Output] helloworld", File.ReadAllText(log));
        }

        [Fact]
        public void FailingCommandReturnsMinus500WithItsErrorText()
        {
            var (code, output) = ProgramRunner.Run("CommandExecutor.exe", "\"-c=echo broken >&2; exit 3\"");
            Assert.Equal(ProgramRunner.Code(-500), code);
            Assert.Contains("Exit code: 3, Error message: broken", output);
        }

        [Fact]
        public void MissingWorkingDirectoryReturnsMinus500()
        {
            var (code, output) = ProgramRunner.Run("CommandExecutor.exe", "-c=ls -w=/no/such/dir");
            Assert.Equal(ProgramRunner.Code(-500), code);
            Assert.Contains("does not exists", output);
        }
    }
}
