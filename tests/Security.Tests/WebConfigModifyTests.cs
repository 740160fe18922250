using System;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
    public class WebConfigModifyTests
    {
        const string WebConfig = "<configuration><appSettings><add key=\"A\" value=\"1\"/></appSettings><system.web>"
            + "<sessionState mode=\"InProc\" timeout=\"20\"/><compilation><assemblies><add assembly=\"Foo, Version=1.0.0.0\"/></assemblies></compilation>"
            + "<httpHandlers/></system.web></configuration>";

        static string NewWebConfig()
        {
            // The program logs to %SystemDrive%\WebConfigModify.exe.log and reads IIS 6's %SystemRoot%\system32\inetsrv\MetaBase.xml.
            Environment.SetEnvironmentVariable("SystemDrive", Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "systemdrive")).FullName);
            Environment.SetEnvironmentVariable("SystemRoot", Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "systemroot")).FullName);
            var file = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "webcfgmod-" + Path.GetRandomFileName())).FullName, "web.config");
            File.WriteAllText(file, WebConfig);
            return file;
        }

        static XmlDocument Run(string file, string args)
        {
            Assert.Equal(0, ProgramRunner.Run("WebConfigModify.exe", $"\"{file}\" {args}").ExitCode);
            var doc = new XmlDocument();
            doc.Load(file);
            return doc;
        }

        static void SetIisVersion(int major)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\InetStp"))
            {
                key.SetValue("MajorVersion", major);
                key.SetValue("MinorVersion", 0);
            }
        }

        [Fact]
        public void SetsAppSettingAndGlobalization()
        {
            var file = NewWebConfig();
            Run(file, "0 A 2");
            Run(file, "0 B new");
            var doc = Run(file, "1 requestEncoding utf-8");
            Assert.Equal("2", doc.SelectSingleNode("//appSettings/add[@key='A']/@value").Value);
            Assert.Equal("new", doc.SelectSingleNode("//appSettings/add[@key='B']/@value").Value);
            Assert.Equal("utf-8", doc.SelectSingleNode("/configuration/system.web/globalization/@requestEncoding").Value);
        }

        [Fact]
        public void AddsEmulateIE7HeaderToWebConfigOnIis7Up()
        {
            var file = NewWebConfig();
            SetIisVersion(10);
            Run(file, "2");
            var doc = Run(file, "2");
            Assert.Equal("IE=EmulateIE7", doc.SelectSingleNode("/configuration/system.webServer/httpProtocol/customHeaders/add[@name='X-UA-Compatible']/@value").Value);
            Assert.Single(doc.SelectNodes("//customHeaders/add"));
            Assert.Equal("clear", doc.SelectSingleNode("//customHeaders").FirstChild.Name);
        }

        [Fact]
        public void AddsEmulateIE7HeaderToMetabaseOnIis6WithBackup()
        {
            var file = NewWebConfig();
            SetIisVersion(6);
            var inetsrv = Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("SystemRoot"), "system32", "inetsrv")).FullName;
            foreach (var old in Directory.GetFiles(inetsrv)) File.Delete(old);
            var metabase = Path.Combine(inetsrv, "MetaBase.xml");
            File.WriteAllText(metabase, "<configuration xmlns=\"urn:microsoft-catalog:XML_Metabase_V64_0\"><MBProperty>"
                + "<IIsWebVirtualDir Location=\"/LM/W3SVC/1/Root/WebApp\" AppFriendlyName=\"WebApp\" HttpCustomHeaders=\"X-Powered-By: ASP.NET\"/></MBProperty></configuration>");

            var (code, output) = ProgramRunner.Run("WebConfigModify.exe", $"\"{file}\" 2");

            Assert.Equal(0, code);
            Assert.Contains("IIS Ver = 6.0", output);
            Assert.Contains("X-Powered-By: ASP.NET\n\t\t\tX-UA-Compatible: IE=EmulateIE7", File.ReadAllText(metabase).Replace("\r", ""));
            Assert.Equal(2, Directory.GetFiles(inetsrv, "MetaBase.xml*").Length);
            Assert.DoesNotContain("system.webServer", File.ReadAllText(file));
        }

        [Fact]
        public void ChangesSessionTimeout()
        {
            var file = NewWebConfig();
            var (code, output) = ProgramRunner.Run("WebConfigModify.exe", $"\"{file}\" 3 60");
            Assert.Equal(0, code);
            Assert.Contains("Change timeout value SUCCESSFULLY", output);
            Assert.Contains("timeout=\"60\"", File.ReadAllText(file));
        }

        [Fact]
        public void AddsAndUpdatesElementsByXPath()
        {
            var file = NewWebConfig();
            Run(file, "4 system.web/httpHandlers/add verb=* path=T.aspx type=X.H");
            Run(file, "4 system.web/httpHandlers/add verb=* path=T.aspx type=X.H");
            var doc = Run(file, "6 system.web/httpHandlers/add type=Y.H");
            var handler = (XmlElement)doc.SelectSingleNode("//httpHandlers/add");
            Assert.Single(doc.SelectNodes("//httpHandlers/add"));
            Assert.Equal("T.aspx", handler.GetAttribute("path"));
            Assert.Equal("Y.H", handler.GetAttribute("type"));
        }

        [Fact]
        public void KeepsTheWholeValueAfterTheFirstEqualsSign()
        {
            var doc = Run(NewWebConfig(), "4 system.web/httpHandlers/add path=T.aspx \"type=X.H, X, Version=1.0.0.0, Culture=neutral\"");
            Assert.Equal("X.H, X, Version=1.0.0.0, Culture=neutral", doc.SelectSingleNode("//httpHandlers/add/@type").Value);
        }

        [Fact]
        public void ReplacesAssemblyByPartOfItsName()
        {
            var doc = Run(NewWebConfig(), "5 Foo \"Foo, Version=2.0.0.0\"");
            Assert.Equal("Foo, Version=2.0.0.0", doc.SelectSingleNode("//assemblies/add/@assembly").Value);
        }

        [Fact]
        public void MissingTimeoutValuePrintsHelp()
        {
            var file = NewWebConfig();
            var (code, output) = ProgramRunner.Run("WebConfigModify.exe", $"\"{file}\" 3");
            Assert.Equal(0, code);
            Assert.Contains("[3: change timeout value] [Value of timeout]", output);
            Assert.DoesNotContain("Change timeout value as", output);
            Assert.Contains("timeout=\"20\"", File.ReadAllText(file));
        }
    }
}
