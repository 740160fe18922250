using System.IO;
using System.Linq;
using Xunit;

namespace Security.Tests
{
    /// <summary>SOPusher.exe (068), started in a folder holding the exporter stand-in and its config.</summary>
    public class SOPusherTests
    {
        const string Section = "<section name=\"{0}\" type=\"System.Configuration.AppSettingsSection, System.Configuration, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a\" />";

        static string Folder(string outputFile)
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sopusher-" + Path.GetRandomFileName())).FullName;
            File.Copy(Path.Combine(ProgramRunner.Root, "bin", "SuspiciousObjectExporter.exe"), Path.Combine(dir, "SuspiciousObjectExporter.exe"));
            File.WriteAllText(Path.Combine(dir, "SuspiciousObjectExporter.exe.config"), "<configuration><configSections>"
                + string.Format(Section, "SOPusher") + string.Format(Section, "OutputSettings") + "</configSections>"
                + "<appSettings><add key=\"SuspiciousObjectSource\" value=\"so.xml\" /></appSettings>"
                + "<SOPusher><add key=\"Sender\" value=\"/bin/sh\" /><add key=\"Arguments\" value=\"rec.sh %type% %value%\" /></SOPusher>"
                + "<OutputSettings><add key=\"outputRootFloderPath\" value=\"out\" /><add key=\"outputFloderName\" value=\"SO\" />"
                + "<add key=\"outputFile\" value=\"" + outputFile + "\" /></OutputSettings></configuration>");
            File.WriteAllText(Path.Combine(dir, "rec.sh"), "echo \"$1=$2\" >> sent.txt\n");
            File.WriteAllText(Path.Combine(dir, "so.xml"), "<SuspiciousObjects><SuspiciousObject type=\"IP\" value=\"10.0.0.1\" />"
                + "<SuspiciousObject type=\"URL\" value=\"http://a b/\" /></SuspiciousObjects>");
            return dir;
        }

        [Fact]
        public void PushesEachExportedObjectThroughSenderAndKeepsExportAsTxt()
        {
            var dir = Folder("export.xml");

            var (code, output) = ProgramRunner.Run("SOPusher.exe", "SOMigration", workDir: dir);

            Assert.Equal(0, code);
            Assert.Contains("Exit code from process : 0", output);
            Assert.Contains("Total execution time:", output);
            Assert.Equal(new[] { "IP=10.0.0.1", "URL=http://a b/" }, File.ReadAllLines(Path.Combine(dir, "sent.txt")).OrderBy(l => l));
            Assert.True(File.Exists(Path.Combine(dir, "out", "SO", "export.txt")));
            Assert.False(File.Exists(Path.Combine(dir, "out", "SO", "export.xml")));
        }

        [Fact]
        public void ExporterGetsASecondConfigPathHoldingASpace()
        {
            var dir = Folder("export.xml");
            Directory.CreateDirectory(Path.Combine(dir, "my exports"));
            File.Move(Path.Combine(dir, "SuspiciousObjectExporter.exe.config"), Path.Combine(dir, "my exports", "SuspiciousObjectExporter.exe.config"));
            File.Copy(Path.Combine(ProgramRunner.Root, "bin", "SOPusher.exe"), Path.Combine(dir, "SOPusher.exe"));
            File.WriteAllText(Path.Combine(dir, "SOPusher.exe.config"), "<configuration><configSections>" + string.Format(Section, "SOMigration")
                + "</configSections><SOMigration><add key=\"ConfigFilePath\" value=\"my exports/SuspiciousObjectExporter.exe.config\" /></SOMigration></configuration>");

            var (code, output) = ProgramRunner.Run(Path.Combine(dir, "SOPusher.exe"), "SOMigration", workDir: dir);

            Assert.Equal(0, code);
            Assert.Contains("Exit code from process : 0", output);
            Assert.True(File.Exists(Path.Combine(dir, "out", "SO", "export.txt")));
        }

        [Fact]
        public void EmptyOutputSettingIsReported()
        {
            var dir = Folder("");

            var (_, output) = ProgramRunner.Run("SOPusher.exe", "SOMigration", workDir: dir);

            Assert.Contains("Please ensure that the “SOPusher.exe.config” settings are correct.", output);
            Assert.Contains("Please ensure that the configuration file exists.", output);
            Assert.False(Directory.Exists(Path.Combine(dir, "out")));
        }
    }
}
