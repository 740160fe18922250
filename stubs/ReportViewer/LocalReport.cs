// Stands in for Microsoft.Reporting.WinForms (the ReportViewer runtime; NuGet serves no package of it here):
// LocalReport takes the RDL definition, parameters and data sources the code hands it, raises
// SubreportProcessing once per <Subreport> of the definition, and Render writes a plain text listing
// of what it got (title texts, parameters, data rows) as the "rendered" file.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Microsoft.Reporting.WinForms
{
    public class ReportParameter
    {
        public ReportParameter() { }
        public ReportParameter(string name, string value) { Name = name; Values.Add(value); }
        public string Name { get; set; }
        public List<string> Values { get; } = new List<string>();
    }

    public class ReportDataSource
    {
        public ReportDataSource() { }
        public ReportDataSource(string name, object value) { Name = name; Value = value; }
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class Warning { }

    public class SubreportProcessingEventArgs : EventArgs
    {
        public SubreportProcessingEventArgs(string name) { ReportPath = name; }
        public string ReportPath { get; }
        public IList<ReportDataSource> DataSources { get; } = new Collection<ReportDataSource>();
    }

    public delegate void SubreportProcessingEventHandler(object sender, SubreportProcessingEventArgs e);

    public class LocalReport
    {
        XDocument def;
        readonly Dictionary<string, XDocument> subs = new Dictionary<string, XDocument>();
        readonly List<ReportParameter> parameters = new List<ReportParameter>();
        public event SubreportProcessingEventHandler SubreportProcessing;
        public IList<ReportDataSource> DataSources { get; } = new Collection<ReportDataSource>();
        public bool EnableExternalImages { get; set; }
        public void ExecuteReportInCurrentAppDomain(System.Security.Policy.Evidence evidence) { }
        public void AddTrustedCodeModuleInCurrentAppDomain(string assemblyName) { }
        public void LoadReportDefinition(Stream s) { def = XDocument.Load(s); }
        public void LoadSubreportDefinition(string name, Stream s) { subs[name] = XDocument.Load(s); }
        public void SetParameters(IEnumerable<ReportParameter> ps) { parameters.AddRange(ps); }

        public byte[] Render(string format, string deviceInfo, out string mimeType, out string encoding,
            out string fileNameExtension, out string[] streams, out Warning[] warnings)
        {
            mimeType = "text/plain"; encoding = "utf-8"; fileNameExtension = format.ToLowerInvariant();
            streams = new string[0]; warnings = new Warning[0];
            var sb = new StringBuilder("Report (" + format + ")\n");
            foreach (var t in def.Descendants().Where(e => e.Name.LocalName == "Value" && e.Parent.Name.LocalName == "TextRun"))
                if (!t.Value.StartsWith("=")) sb.AppendLine(t.Value);
            foreach (var p in parameters) sb.AppendLine(p.Name + " = " + string.Join(",", p.Values));
            Write(sb, DataSources);
            foreach (var s in def.Descendants().Where(e => e.Name.LocalName == "Subreport"))
            {
                var name = s.Elements().FirstOrDefault(e => e.Name.LocalName == "ReportName")?.Value;
                sb.AppendLine("[" + name + "]");
                var e2 = new SubreportProcessingEventArgs(name);
                SubreportProcessing?.Invoke(this, e2);
                Write(sb, e2.DataSources);
            }
            return Encoding.UTF8.GetBytes(sb.ToString());
        }

        static void Write(StringBuilder sb, IEnumerable<ReportDataSource> sources)
        {
            foreach (var ds in sources)
                if (ds.Value is DataTable dt)
                    foreach (DataRow r in dt.Rows)
                        sb.AppendLine(ds.Name + ": " + string.Join(" | ", r.ItemArray));
        }
    }
}
