using System;
using System.Globalization;
using System.IO;
using Xunit;

namespace Security.Tests
{
    public class PHPHelperTests
    {
        // The program runs in the same machine zone and region as this test (both under Mono).
        static readonly string Std = TimeZone.CurrentTimeZone.StandardName;
        static readonly string Region = RegionInfo.CurrentRegion.TwoLetterISORegionName;

        static string Setup(string mapZones)
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "phphelper-" + Path.GetRandomFileName())).FullName;
            File.WriteAllText(Path.Combine(dir, "windowsZones.xml"),
                "<supplementalData><windowsZones><mapTimezones>" + mapZones + "</mapTimezones></windowsZones></supplementalData>");
            File.WriteAllText(Path.Combine(dir, "php.ini"), "[PHP]\nengine = On\n\n[Date]\n;date.timezone =\ndate.timezone = Old/Zone\n\n[Session]\nsession.name = PHPSESSID\n");
            return dir;
        }

        [Fact]
        public void SetsDateTimezoneOfGivenPhpIniFromRegionEntry()
        {
            var dir = Setup($"<mapZone other='{Std}' territory='001' type='Etc/UTC'/><mapZone other='{Std}' territory='{Region}' type='Etc/GMT Etc/Zulu'/>");

            var (_, output) = ProgramRunner.Run("PHPHelper.exe", "-settz -s windowsZones.xml -phpini php.ini", workDir: dir);

            Assert.Contains("Olson time zone = Etc/GMT", output);
            Assert.Contains("Write date.timezone=Etc/GMT in section Date successfully!", output);
            Assert.Equal("[PHP]\nengine = On\n\n[Date]\n;date.timezone =\ndate.timezone=Etc/GMT\n\n[Session]\nsession.name = PHPSESSID\n",
                File.ReadAllText(Path.Combine(dir, "php.ini")));
        }

        [Fact]
        public void FindsZoneByRegistryStdNameAndPhpIniByInstallDir()
        {
            // The test's own registry (MONO_REGISTRY_PATH); Mono keeps key names lower-cased: the zone id here is lower-case.
            var dir = Setup("<mapZone other='phphelper test time' territory='001' type='Etc/UTC'/>");
            void Key(string path, string name, string value) => File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(dir, "reg", "LocalMachine", path)).FullName, "values.xml"),
                $"<values><value name=\"{name}\" type=\"string\">{value}</value></values>");
            Key("software/microsoft/windows nt/currentversion/time zones/phphelper test time", "Std", Std);
            Key("software/almezo/php", "InstallDir", dir + "/");

            var (_, output) = ProgramRunner.Run("PHPHelper.exe", "-settz -s windowsZones.xml", workDir: dir, registry: Path.Combine(dir, "reg"));

            Assert.Contains($"PHP ini path = {dir}/php.ini", output);
            Assert.Contains("date.timezone=Etc/UTC\n", File.ReadAllText(Path.Combine(dir, "php.ini")));
        }

        [Fact]
        public void WrongArgumentCountPrintsHelp()
        {
            var (_, output) = ProgramRunner.Run("PHPHelper.exe", "-settz -s");
            Assert.Contains("Ex: PHPHelper.exe -settz -s windowsZones.xml", output);
        }
    }
}
