// The bundle's data file BootstrapperApplicationData.xml (WiX writes it beside the BA assembly):
// the bal conditions and the packages' display names, written from their callers (MainInstaller.cs, ProgressDialog).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace MainInstallerMBA
{
    public class BootstrapperApplicationData
    {
        public class BalCondition { public string Condition; public string Message; }
        public class Package { public string Id; public string DisplayName; }
        public class BundleData
        {
            public List<BalCondition> BalConditions = new List<BalCondition>();
            public List<Package> Packages = new List<Package>();
        }

        public BundleData Data { get; } = new BundleData();

        public BootstrapperApplicationData()
        {
            var file = Path.Combine(Path.GetDirectoryName(typeof(BootstrapperApplicationData).Assembly.Location), "BootstrapperApplicationData.xml");
            if (!File.Exists(file))
                return;
            var root = XDocument.Load(file).Root;
            XNamespace ns = root.Name.Namespace;
            Data.BalConditions.AddRange(root.Elements(ns + "WixBalCondition").Select(e => new BalCondition { Condition = (string)e.Attribute("Condition"), Message = (string)e.Attribute("Message") }));
            Data.Packages.AddRange(root.Elements(ns + "WixPackageProperties").Select(e => new Package { Id = (string)e.Attribute("Package"), DisplayName = (string)e.Attribute("DisplayName") }));
        }
    }
}
