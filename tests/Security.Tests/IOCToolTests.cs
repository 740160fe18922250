using System.IO;
using Xunit;

namespace Security.Tests
{
    public class IOCToolTests
    {
        [Fact]
        public void ValidatesAgainstOpenIocThenMandiantSchema()
        {
            // bin/IOCTool.exe reads openioc.xsd and mandiantioc.xsd (the web app's OpenIOC 1.1 and 1.0 schemas) from its own folder, where its project puts them
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ioctool-" + Path.GetRandomFileName())).FullName;
            const string item = "<Indicator id='i' operator='OR'><IndicatorItem id='j' condition='is'><Context document='FileItem' search='FileItem/Md5sum'/><Content type='md5'>00</Content></IndicatorItem></Indicator>";
            foreach (var (name, xml) in new[] {
                ("openioc.xsd", "<OpenIOC xmlns='http://openioc.org/schemas/OpenIOC_1.1' id='1'><metadata/><criteria>" + item + "</criteria></OpenIOC>"),
                ("mandiantioc.xsd", "<ioc xmlns='http://schemas.mandiant.com/2010/ioc' id='1'><definition>" + item + "</definition></ioc>") })
            {
                File.WriteAllText(Path.Combine(dir, "good.xml"), xml);
                var (_, good) = ProgramRunner.Run("IOCTool.exe", $"\"{Path.Combine(dir, "good.xml")}\"");
                Assert.DoesNotContain("File Not Found", good);
                Assert.Contains("Use schema: " + name, good);
                Assert.Contains("Parsing OK", good);
            }

            var bad = Path.Combine(dir, "bad.xml");
            File.WriteAllText(bad, "<OpenIOC xmlns='http://openioc.org/schemas/OpenIOC_1.1' id='1'><criteria>x</criteria></OpenIOC>");
            var (_, output) = ProgramRunner.Run("IOCTool.exe", $"\"{bad}\"");
            Assert.Contains("ERROR: The element 'OpenIOC' in namespace 'http://openioc.org/schemas/OpenIOC_1.1' has invalid child element 'criteria'", output);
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
