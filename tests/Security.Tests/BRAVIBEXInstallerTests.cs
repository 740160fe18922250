using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
    /// <summary>BRAVIBEXInstaller.exe (071) with the Setup.exe and BRAVIBEXCfgApi stand-ins; the registry is Mono's.</summary>
    public class BRAVIBEXInstallerTests
    {
        const string StatusKey = @"SOFTWARE\AlmeZo\TVCS\Package\BRAVIBEX";

        /// <summary>A folder whose app/ holds the installer, its stand-ins and PackVersion.ini 1.2.3456; the Status key is removed.</summary>
        static (string dir, string app) CopyInstallerWithPackVersion()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "bravibex-" + Path.GetRandomFileName())).FullName;
            var app = Directory.CreateDirectory(Path.Combine(dir, "app")).FullName;
            foreach (var f in new[] { "BRAVIBEXInstaller.exe", "BRAVIBEXInstaller.exe.config", "INIFileParser.dll", "log4net.dll", "libBRAVIBEXCfgApi.so", "Setup.exe" })
                File.Copy(Path.Combine(ProgramRunner.Root, "bin", f), Path.Combine(app, f));
            File.WriteAllText(Path.Combine(app, "PackVersion.ini"), "[BRAVIBEX_VERSION]\nVersion=1.2\nBuild=3456\n");
            Registry.LocalMachine.DeleteSubKeyTree(StatusKey, false);
            return (dir, app);
        }

        [Fact]
        public void InstallRunsSetupIntoInstallPathAndWaitsForStatus999()
        {
            var (dir, app) = CopyInstallerWithPackVersion();
            var installPath = Path.Combine(dir, "Almezo dir");

            var (code, output) = ProgramRunner.Run(Path.Combine(app, "BRAVIBEXInstaller.exe"), $"Mode=Install \"InstallPath={installPath}\"", workDir: dir, timeoutMs: 30000);

            Assert.Equal(0, code);
            Assert.Contains("CheckBRAVIBEXInstallStatus: status = 999", output);
            Assert.StartsWith($"INSTALLDIR={installPath} STARTSERVICE=0 STATUSKEYPATH={StatusKey} /s", File.ReadAllText(Path.Combine(installPath, "bravibex_setup.log")));
        }

        [Fact]
        public void AFailedSetupEndsTheWaitForStatus999()
        {
            var (dir, app) = CopyInstallerWithPackVersion();
            // The install folder can't be made under a file, so the setup exits with 1 and writes no Status.
            var (_, output) = ProgramRunner.Run(Path.Combine(app, "BRAVIBEXInstaller.exe"), $"\"InstallPath={Path.Combine(app, "PackVersion.ini", "x")}\"", workDir: dir, timeoutMs: 30000);

            Assert.Contains("Command error code: 1", output);
            Assert.Contains("End Install BRAVIBEX", output);
        }

        [Fact]
        public void MissingPackVersionIniIsLoggedAndNothingRuns()
        {
            var installPath = Path.Combine(Path.GetTempPath(), "bravibex-" + Path.GetRandomFileName());

            var (code, output) = ProgramRunner.Run("BRAVIBEXInstaller.exe", $"\"InstallPath={installPath}\"");

            Assert.Equal(0, code);
            Assert.Contains("There is no ini file", output);
            Assert.False(Directory.Exists(installPath));
        }
    }
}
