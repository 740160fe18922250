using System.IO;
using System.Xml;
using Xunit;

namespace Security.Tests
{
    /// <summary>The tool runs in a web site's application domain: stubs/IisSite stands in for IIS.</summary>
    public class ModifyAuthenticationModeUtilExeTests
    {
        static string NewSite(string webConfig)
        {
            var site = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "site-" + Path.GetRandomFileName())).FullName;
            File.WriteAllText(Path.Combine(site, "web.config"), webConfig);
            return site;
        }

        static (int ExitCode, string Output) Run(string site, string args) =>
            ProgramRunner.Run("IisSite.exe", $"\"{site}\" ModifyAuthenticationModeUtilExe.exe {args}");

        [Fact(Skip = "Mono 6.8's IdentitySection overrides Unmerge with an empty body, so Configuration.Save drops the identity element")]
        public void SwitchesToWindowsAuthenticationWithCredentials()
        {
            var site = NewSite("<configuration><system.web><identity impersonate=\"false\"/></system.web></configuration>");

            Assert.Equal(0, Run(site, "/ \"Default Web Site\" WA user secret").ExitCode);

            var doc = new XmlDocument();
            doc.Load(Path.Combine(site, "web.config"));
            var identity = (XmlElement)doc.SelectSingleNode("/configuration/system.web/identity");
            Assert.Equal("true", identity.GetAttribute("impersonate").ToLowerInvariant());
            Assert.Equal("user", identity.GetAttribute("userName"));
        }

        [Fact]
        public void UnreadableWebConfigFails()
        {
            var (code, output) = Run(NewSite("<configuration><system.web>"), "/ Site SQL");
            Assert.Equal(ProgramRunner.Code(-3), code);
            Assert.Contains("Unexpected end of file", output);
        }

        [Fact]
        public void WrongArgumentCountOrLowerCaseModePrintsUsage()
        {
            var site = NewSite("<configuration/>");
            foreach (var args in new[] { "/ Site", "/ Site wa" })
            {
                var (code, output) = Run(site, args);
                Assert.Equal(ProgramRunner.Code(-1), code);
                Assert.Contains("Usage: ModifyAuthenticationModeUtilExe.exe <configFilePath> <Site Name> SQL|WA", output);
            }
        }
    }
}
