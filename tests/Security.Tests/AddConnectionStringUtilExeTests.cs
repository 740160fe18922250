using System.IO;
using System.Xml;
using Xunit;

namespace Security.Tests
{
    /// <summary>The tool runs in a web site's application domain: stubs/IisSite stands in for IIS.</summary>
    public class AddConnectionStringUtilExeTests
    {
        static string NewSite(string webConfig)
        {
            var site = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "site-" + Path.GetRandomFileName())).FullName;
            File.WriteAllText(Path.Combine(site, "web.config"), webConfig);
            return site;
        }

        static (int ExitCode, string Output) Run(string site, string args) =>
            ProgramRunner.Run("IisSite.exe", $"\"{site}\" AddConnectionStringUtilExe.exe {args}");

        [Fact]
        public void ReplacesNamedConnectionStringWithProvider()
        {
            var site = NewSite("<configuration><connectionStrings><add name=\"Db\" connectionString=\"old\"/><add name=\"Other\" connectionString=\"keep\"/></connectionStrings></configuration>");

            var (code, output) = Run(site, "/ \"Default Web Site\" Db \"Data Source=127.0.0.1;Initial Catalog=db\" System.Data.SqlClient");

            Assert.True(code == 0, output);
            var doc = new XmlDocument();
            doc.Load(Path.Combine(site, "web.config"));
            var db = (XmlElement)doc.SelectSingleNode("/configuration/connectionStrings/add[@name='Db']");
            Assert.Equal("Data Source=127.0.0.1;Initial Catalog=db", db.GetAttribute("connectionString"));
            Assert.Equal("System.Data.SqlClient", db.GetAttribute("providerName"));
            Assert.Single(doc.SelectNodes("//add[@name='Db']"));
            Assert.Equal("keep", doc.SelectSingleNode("//add[@name='Other']/@connectionString").Value);
        }

        [Fact]
        public void PathWithoutWebConfigFails()
        {
            var (code, _) = Run(NewSite("<configuration/>"), "/nosuchapp Site Db x");
            Assert.Equal(ProgramRunner.Code(-3), code);
        }

        [Fact]
        public void MissingConnectionStringPrintsUsage()
        {
            var (code, output) = Run(NewSite("<configuration/>"), "/ Site Db");
            Assert.Equal(ProgramRunner.Code(-1), code);
            Assert.Contains("Usage: AddConnectionStringUtilExe.exe <configFilePath> <Site Name>", output);
        }
    }
}
