using Xunit;

namespace Security.Tests
{
    public class PHPMigrationToolTests
    {
        [Fact]
        public void NoArgumentsPrintsUsageAndFails()
        {
            var (code, output) = ProgramRunner.Run("PHPMigrationTool.exe", "");
            Assert.Equal(ProgramRunner.Code(-500), code);
            Assert.Contains("Usage: PHPMigrationTool.exe -srcIni=[Source path of php.ini] -backup=[Backup path of php.ini]", output);
        }
    }
}
