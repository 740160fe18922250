using System.IO;
using Xunit;

namespace Security.Tests
{
    public class IOCToolTests
    {
        [Fact]
        public void ValidatesAgainstOpenIocThenMandiantSchema()
        {
            // bin/IOCTool.exe reads openioc.xsd and mandiantioc.xsd from its own folder, where its project puts them
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ioctool-" + Path.GetRandomFileName())).FullName;
            var good = Path.Combine(dir, "good.xml");
            var bad = Path.Combine(dir, "bad.xml");
            File.WriteAllText(good, "<ioc xmlns='http://schemas.mandiant.com/2010/ioc' id='1'><criteria>x</criteria></ioc>");
            File.WriteAllText(bad, "<OpenIOC xmlns='http://openioc.org/schemas/OpenIOC_1.1'><criteria>x</criteria></OpenIOC>");

            var (_, output) = ProgramRunner.Run("IOCTool.exe", $"\"{good}\"");
            Assert.DoesNotContain("File Not Found", output);
            Assert.Contains("Use schema: mandiantioc.xsd", output);
            Assert.Contains("Parsing OK", output);

            (_, output) = ProgramRunner.Run("IOCTool.exe", $"\"{bad}\"");
            Assert.Contains("ERROR: The required attribute 'id' is missing.", output);
            Assert.DoesNotContain("Parsing OK", output);
        }

        [Fact]
        public void MissingArgumentOrFileGivesItsMessage()
        {
            Assert.Contains("Please input: IOCTool.exe IOC_FILE", ProgramRunner.Run("IOCTool.exe", "").Output);
            Assert.Contains("File Not Found nothere.xml", ProgramRunner.Run("IOCTool.exe", "nothere.xml").Output);
        }
    }
}
