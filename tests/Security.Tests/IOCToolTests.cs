using System.IO;
using Xunit;

namespace Security.Tests
{
    public class IOCToolTests
    {
        // IOCTool.exe reads openioc.xsd and mandiantioc.xsd from its own folder: run a copy beside small schemas.
        static string Setup()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ioctool-" + Path.GetRandomFileName())).FullName;
            File.Copy(Path.Combine(ProgramRunner.Root, "bin", "IOCTool.exe"), Path.Combine(dir, "IOCTool.exe"));
            const string xsd = "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' targetNamespace='{0}' elementFormDefault='qualified'>"
                + "<xs:element name='{1}'><xs:complexType><xs:sequence><xs:element name='criteria' type='xs:string'/></xs:sequence>"
                + "<xs:attribute name='id' type='xs:string' use='required'/></xs:complexType></xs:element></xs:schema>";
            File.WriteAllText(Path.Combine(dir, "openioc.xsd"), string.Format(xsd, "http://openioc.org/schemas/OpenIOC_1.1", "OpenIOC"));
            File.WriteAllText(Path.Combine(dir, "mandiantioc.xsd"), string.Format(xsd, "http://schemas.mandiant.com/2010/ioc", "ioc"));
            return dir;
        }

        [Fact]
        public void ValidatesAgainstOpenIocThenMandiantSchema()
        {
            var dir = Setup();
            var good = Path.Combine(dir, "good.xml");
            var bad = Path.Combine(dir, "bad.xml");
            File.WriteAllText(good, "<ioc xmlns='http://schemas.mandiant.com/2010/ioc' id='1'><criteria>x</criteria></ioc>");
            File.WriteAllText(bad, "<OpenIOC xmlns='http://openioc.org/schemas/OpenIOC_1.1'><criteria>x</criteria></OpenIOC>");

            var (_, output) = ProgramRunner.Run(Path.Combine(dir, "IOCTool.exe"), $"\"{good}\"");
            Assert.Contains("Use schema: mandiantioc.xsd", output);
            Assert.Contains("Parsing OK", output);

            (_, output) = ProgramRunner.Run(Path.Combine(dir, "IOCTool.exe"), $"\"{bad}\"");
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
