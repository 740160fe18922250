using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Security.Tests
{
    public class JSONMergerTests
    {
        [Fact]
        public void MergesSecondFileIntoBaseAndKeepsOldBase()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "jsonmerger-" + Path.GetRandomFileName())).FullName;
            var baseFile = Path.Combine(dir, "base.json");
            var mergeFile = Path.Combine(dir, "merge.json");
            File.WriteAllText(baseFile, "{\"a\":[1,2],\"o\":{\"x\":1},\"s\":\"old\"}");
            File.WriteAllText(mergeFile, "{\"a\":[2,3],\"o\":{\"y\":2},\"s\":\"new\"}");

            var (code, _) = ProgramRunner.Run("JSONMerger.NET.exe", $"\"{baseFile}\" \"{mergeFile}\"");

            Assert.Equal(0, code);
            var merged = JObject.Parse(File.ReadAllText(baseFile));
            Assert.Equal(new[] { 1, 2, 3 }, merged["a"].ToObject<int[]>());
            Assert.Equal(1, (int)merged["o"]["x"]);
            Assert.Equal(2, (int)merged["o"]["y"]);
            Assert.Equal("new", (string)merged["s"]);
            Assert.Equal("old", (string)JObject.Parse(File.ReadAllText(Path.Combine(dir, "NotificationMapping.json.Old")))["s"]);
        }

        [Fact]
        public void WrongArgumentCountPrintsHelp()
        {
            var (code, output) = ProgramRunner.Run("JSONMerger.NET.exe", "only-one.json");
            Assert.Equal(0, code);
            Assert.Contains("The syntax of this command is:", output);
        }
    }
}
