// Stand-in for Microsoft.Web.Administration (IIS administration; no package is served and IIS is a
// host program): ServerManager over a small applicationHost.config-style XML file, the path in the
// environment variable APPLICATIONHOST_CONFIG (else ./applicationHost.config). Only the members the
// installer (072, 081) calls: sites with bindings, applications and virtual directories, application
// pools, config sections with their collections, and CommitChanges (writes the file).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public class ServerManager : IDisposable
    {
        readonly string path;
        readonly XDocument doc;

        public ServerManager()
        {
            path = Environment.GetEnvironmentVariable("APPLICATIONHOST_CONFIG") ?? "applicationHost.config";
            doc = File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement("configuration"));
        }

        XElement Node(string xpath)
        {
            var e = doc.Root;
            foreach (var name in xpath.Split('/'))
            {
                var c = e.Element(name);
                if (c == null) e.Add(c = new XElement(name));
                e = c;
            }
            return e;
        }

        public IEnumerable<Site> Sites => Node("system.applicationHost/sites").Elements("site").Select(e => new Site(e)).ToList();
        public ElementList<ApplicationPool> ApplicationPools => new ElementList<ApplicationPool>(Node("system.applicationHost/applicationPools"), "add", e => new ApplicationPool(e));
        public Configuration GetApplicationHostConfiguration() => new Configuration(this);
        public void CommitChanges() => doc.Save(path);
        public void Dispose() { }

        public class Configuration
        {
            readonly ServerManager server;
            internal Configuration(ServerManager server) { this.server = server; }
            public ConfigurationSection GetSection(string sectionPath) => new ConfigurationSection(server.Node(sectionPath));
        }
    }

    public class ConfigurationElement
    {
        internal readonly XElement Xml;
        internal ConfigurationElement(XElement xml) { Xml = xml; }
        public object this[string attributeName] => (string)Xml.Attribute(attributeName);
    }

    public class ConfigurationSection : ConfigurationElement
    {
        internal ConfigurationSection(XElement xml) : base(xml) { }
        public ElementList<ConfigurationElement> GetCollection() => new ElementList<ConfigurationElement>(Xml, "add", e => new ConfigurationElement(e));
    }

    /// <summary>A live list of child elements: removing one removes it from the file's tree.</summary>
    public class ElementList<T> : IEnumerable<T> where T : ConfigurationElement
    {
        readonly List<T> items;
        internal ElementList(XElement parent, string name, Func<XElement, T> make) { items = parent.Elements(name).Select(make).ToList(); }
        public T this[int index] => items[index];
        public int Count => items.Count;
        public void RemoveAt(int index) { items[index].Xml.Remove(); items.RemoveAt(index); }
        public void Remove(T item) { item.Xml.Remove(); items.Remove(item); }
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class ApplicationPool : ConfigurationElement
    {
        internal ApplicationPool(XElement xml) : base(xml) { }
        public string Name => (string)Xml.Attribute("name");
    }

    public class Site : ConfigurationElement
    {
        internal Site(XElement xml) : base(xml) { }
        public string Name => (string)Xml.Attribute("name");
        public long Id => (long)Xml.Attribute("id");
        public IEnumerable<Binding> Bindings => Xml.Elements("bindings").Elements("binding").Select(e => new Binding(e)).ToList();
        public ApplicationCollection Applications => new ApplicationCollection(Xml);
    }

    public class ApplicationCollection : ElementList<Application>
    {
        internal ApplicationCollection(XElement site) : base(site, "application", e => new Application(e)) { }
        public Application this[string path] => this.FirstOrDefault(a => a.Path == path);
    }

    public class Application : ConfigurationElement
    {
        internal Application(XElement xml) : base(xml) { }
        public string Path => (string)Xml.Attribute("path");
        public ElementList<VirtualDirectory> VirtualDirectories => new ElementList<VirtualDirectory>(Xml, "virtualDirectory", e => new VirtualDirectory(e));
    }

    public class VirtualDirectory : ConfigurationElement
    {
        internal VirtualDirectory(XElement xml) : base(xml) { }
        public string Path => (string)Xml.Attribute("path");
        public string PhysicalPath => (string)Xml.Attribute("physicalPath");
    }

    public class Binding : ConfigurationElement
    {
        internal Binding(XElement xml) : base(xml) { }
        public string Protocol => (string)Xml.Attribute("protocol");
        public string BindingInformation => (string)Xml.Attribute("bindingInformation");
        public IPEndPoint EndPoint
        {
            get
            {
                var p = BindingInformation.Split(':');
                return new IPEndPoint(p[0] == "*" || p[0] == "" ? IPAddress.Any : IPAddress.Parse(p[0]), int.Parse(p[1]));
            }
        }
    }
}
