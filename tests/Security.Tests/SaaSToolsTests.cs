using System.IO;
using Xunit;

namespace Security.Tests
{
    /// <summary>The SaaS setup and status tools (051, 076, 087, 088, 101), each started as its README says.</summary>
    public class SaaSToolsTests
    {
        [Fact]
        public void StatusCheckGivesGeneralCodeWhereServicesCannotBeQueried()
        {
            // Mono has no Windows services: ServiceController throws, Main's catch gives General (-99).
            var (code, output) = ProgramRunner.Run("TMCMStatusCheckTool.exe", "");
            Assert.Equal(ProgramRunner.Code(-99), code);
            Assert.Contains("Return code = -99", output);
        }
    }
}
