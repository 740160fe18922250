// Stands in for the generated Settings.Designer.cs (absent): the two XML settings, read from the
// appSettings of DBSchemaExporter.exe.config, an empty <DBSchema/> where a value is not set.
using System.Configuration;
using System.Xml;

namespace DBSchemaExporter.Properties
{
    internal sealed class Settings
    {
        public static Settings Default { get; } = new Settings();
        public XmlDocument SchemaExceptions => Load("SchemaExceptions");
        public XmlDocument SchemaAddition => Load("SchemaAddition");

        static XmlDocument Load(string name)
        {
            var doc = new XmlDocument();
            doc.LoadXml(ConfigurationManager.AppSettings[name] ?? "<DBSchema/>");
            return doc;
        }
    }
}
