using System;
using System.IO;
using System.Reflection;
using System.Xml;
using Xunit;

namespace Security.Tests
{
    public class XMLModifyNETTests
    {
        static string NewDir()
        {
            // The program logs to %SystemDrive%\XMLModify.NET.exe.log: point SystemDrive at a temp folder.
            Environment.SetEnvironmentVariable("SystemDrive", Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "systemdrive")).FullName);
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "xmlmodify-" + Path.GetRandomFileName())).FullName;
        }

        [Fact]
        public void SetsAttributesOnEveryMatchInNamespacedFile()
        {
            var file = Path.Combine(NewDir(), "ProductInfo.xml");
            File.WriteAllText(file, "<ProductInfo xmlns=\"urn:x\"><Product Id=\"A\" version=\"1.0\"/><Product Id=\"B\"/></ProductInfo>");

            Assert.Equal(0, ProgramRunner.Run("XMLModify.NET.exe", $"\"{file}\" ProductInfo/Product version=5.5 Extra=x").ExitCode);

            var doc = new XmlDocument();
            doc.Load(file);
            foreach (XmlElement p in doc.DocumentElement.ChildNodes)
            {
                Assert.Equal("5.5", p.GetAttribute("version"));
                Assert.Equal("x", p.GetAttribute("Extra"));
            }
            Assert.Equal(2, doc.DocumentElement.ChildNodes.Count);
        }

        [Fact]
        public void SetsValueFromFileOrLiteral()
        {
            var dir = NewDir();
            var file = Path.Combine(dir, "Jobs.xml");
            var valueFile = Path.Combine(dir, "value.txt");
            File.WriteAllText(file, "<Jobs><Job><JobStep name=\"a\">old</JobStep></Job></Jobs>");
            File.WriteAllText(valueFile, "<b>from file</b>");

            Assert.Equal(0, ProgramRunner.Run("XMLModify.NET.exe", $"\"{file}\" Job/JobStep[@name=\\\"a\\\"] \"{valueFile}\"").ExitCode);
            Assert.Equal("<b>from file</b>", LoadStep(file).InnerXml);
            Assert.Equal(0, ProgramRunner.Run("XMLModify.NET.exe", $"\"{file}\" Job/JobStep[@name=\\\"a\\\"] literal").ExitCode);
            Assert.Equal("literal", LoadStep(file).InnerXml);
        }

        [Fact]
        public void MissingStepIsCreatedOnceWithItsPredicateAttribute()
        {
            var file = Path.Combine(NewDir(), "Jobs.xml");
            File.WriteAllText(file, "<Jobs><Job/></Jobs>");

            for (int i = 0; i < 2; i++)
                Assert.Equal(0, ProgramRunner.Run("XMLModify.NET.exe", $"\"{file}\" Job/JobStep[@name=\\\"b\\\"] state=on").ExitCode);

            var step = (XmlElement)LoadStep(file);
            Assert.Equal(1, step.ParentNode.SelectNodes("JobStep").Count);
            Assert.Equal("b", step.GetAttribute("name"));
            Assert.Equal("on", step.GetAttribute("state"));
        }

        static XmlNode LoadStep(string file)
        {
            var doc = new XmlDocument();
            doc.Load(file);
            return doc.SelectSingleNode("/Jobs/Job/JobStep");
        }

        [Fact]
        public void ReadsAttributeAndValueThroughTheLibraryClass()
        {
            var type = Assembly.LoadFrom(Path.Combine(ProgramRunner.Root, "bin", "XMLModify.NET.exe")).GetType("XMLModify.NET.XmlSectionByXPath");
            var doc = new XmlDocument();
            doc.LoadXml("<r><e k=\"v\"><i/></e></r>");
            var section = Activator.CreateInstance(type, "r/e", doc);
            XmlNode node = doc.DocumentElement.FirstChild;
            Assert.Equal("v", type.GetMethod("GetAttribute").Invoke(section, new object[] { node, "k" }));
            Assert.Equal("<i />", type.GetMethod("GetValue").Invoke(section, new object[] { node }));
        }

        [Fact]
        public void MissingParentSectionFailsWithLogAndKeepsFile()
        {
            var file = Path.Combine(NewDir(), "Jobs.xml");
            File.WriteAllText(file, "<Jobs/>");

            var (code, output) = ProgramRunner.Run("XMLModify.NET.exe", $"\"{file}\" Nope/Step value");

            Assert.Equal(ProgramRunner.Code(-500), code);
            Assert.Contains("Nope section are not found", output);
            Assert.Contains("Nope section are not found", File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("SystemDrive"), "XMLModify.NET.exe.log")));
            Assert.Equal("<Jobs/>", File.ReadAllText(file));
        }

        [Fact]
        public void TooFewArgumentsPrintsHelp()
        {
            var (code, output) = ProgramRunner.Run("XMLModify.NET.exe", "only.xml ProductInfo/Product");
            Assert.Equal(1, code);
            Assert.Contains("Update attribute in XML file: [XML FileName] [XPath] [Key-Value pair]", output);
        }
    }
}
