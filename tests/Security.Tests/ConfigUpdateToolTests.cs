using System.IO;
using Xunit;

namespace Security.Tests
{
    public class ConfigUpdateToolTests
    {
        static string NewXml()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cfgupd-" + Path.GetRandomFileName())).FullName;
            var file = Path.Combine(dir, "a.config");
            File.WriteAllText(file, "<configuration><appSettings><add key=\"Port\" value=\"80\"/></appSettings><x><v>old</v></x></configuration>");
            return file;
        }

        [Fact]
        public void SetsNodeTextAndFallsBackToAdd()
        {
            var file = NewXml();
            Assert.Equal(0, ProgramRunner.Run("ConfigUpdateTool.exe", $"-f \"{file}\" -x /configuration/x/v -v new").ExitCode);
            var (code, output) = ProgramRunner.Run("ConfigUpdateTool.exe", $"-f \"{file}\" -x /configuration/x/w -v new -xa /configuration/x -va \"<w>added</w>\"");
            Assert.Equal(0, code);
            Assert.Contains("XPath(/configuration/x/w) cannot be found.", output);
            var text = File.ReadAllText(file);
            Assert.Contains("<v>new</v>", text);
            Assert.Contains("<w>added</w>", text);
        }

        [Fact]
        public void AppendsElementOnlyOnce()
        {
            var file = NewXml();
            var args = $"-f \"{file}\" -x /configuration/appSettings -a \"<add key='Host' value='h' />\"";
            Assert.Equal(0, ProgramRunner.Run("ConfigUpdateTool.exe", args).ExitCode);
            Assert.Equal(0, ProgramRunner.Run("ConfigUpdateTool.exe", args).ExitCode);
            var text = File.ReadAllText(file);
            Assert.Equal(text.IndexOf("key=\"Host\""), text.LastIndexOf("key=\"Host\""));
            Assert.Contains("key=\"Port\"", text);
        }

        [Fact]
        public void ValueWithoutFlagIsInvalidParameter()
        {
            var (code, output) = ProgramRunner.Run("ConfigUpdateTool.exe", "stray -f a.xml");
            Assert.Equal(ProgramRunner.Code(-500), code);
            Assert.Contains("Invalid parameter: Incorrect format. Parameter value: stray", output);
        }

        [Fact]
        public void MissingFileArgumentIsError()
        {
            var (code, output) = ProgramRunner.Run("ConfigUpdateTool.exe", "-x /a -v 1");
            Assert.Equal(ProgramRunner.Code(-500), code);
            Assert.Contains("Error: The given key '-f' was not present in the dictionary.", output);
        }
    }
}
