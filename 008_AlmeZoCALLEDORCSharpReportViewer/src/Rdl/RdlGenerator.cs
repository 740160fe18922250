using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

// The RDL types DynamicReport uses (named as the RDL schema's generated classes name them) and the
// generator that loads a report definition, adds index lines and subreports to it and writes it out.
namespace Rdl
{
    public class ReportParameterType { public string Name; }
    public class ReportParametersType { public ReportParameterType[] ReportParameter = new ReportParameterType[0]; }
    public enum ItemsChoiceType10 { Omit, Value }
    public class ParameterType { public string Name; public object[] Items; public ItemsChoiceType10[] ItemsElementName; }
    public class ParametersType { public ParameterType[] Parameter = new ParameterType[0]; }
    public class SubreportType
    {
        public string Name; public object[] Items; public ParametersType Parameters;
        public int GroupIndex; public int NewPage; public string OutputFormatType;
    }

    public class RdlGenerator
    {
        XDocument m_doc;
        XNamespace ns;
        readonly List<object> m_subreports = new List<object>();
        public string Lang { get; set; }
        public double EndTop { get; set; }

        public void LoadReport(XmlReader reader, double endTop)
        {
            m_doc = XDocument.Load(reader);
            ns = m_doc.Root.Name.Namespace;
            EndTop = endTop;
        }

        public void WriteXml(Stream s) { m_doc.Save(s); }

        public ReportParametersType GetReportParameters()
        {
            return new ReportParametersType
            {
                ReportParameter = m_doc.Root.Descendants(ns + "ReportParameter")
                    .Select(p => new ReportParameterType { Name = (string)p.Attribute("Name") }).ToArray()
            };
        }

        public List<object> GetSubReportObjects() { return m_subreports; }

        public void CreateSubreport(string name, string reportName, int groupIndex, int newPage, ParametersType parameters, string outputFormat)
        {
            m_subreports.Add(new SubreportType { Name = name, Items = new object[] { reportName }, Parameters = parameters, GroupIndex = groupIndex, NewPage = newPage, OutputFormatType = outputFormat });
        }

        public void SetParameterField(string key, string value, string reportName)
        {
            foreach (SubreportType s in m_subreports.Where(o => ((SubreportType)o).Name == reportName))
                foreach (ParameterType p in s.Parameters.Parameter.Where(p => p.Name == key))
                    p.Items = new object[] { value };
        }

        XElement Items()
        {
            XElement body = m_doc.Root.Descendants(ns + "Body").First();
            XElement items = body.Element(ns + "ReportItems");
            if (items == null) body.AddFirst(items = new XElement(ns + "ReportItems"));
            return items;
        }

        string Top() { return EndTop.ToString(CultureInfo.InvariantCulture) + "cm"; }

        public void CreateIndex(int index, string value)
        {
            Items().Add(new XElement(ns + "Textbox", new XAttribute("Name", "index" + index),
                new XElement(ns + "Paragraphs", new XElement(ns + "Paragraph", new XElement(ns + "TextRuns",
                    new XElement(ns + "TextRun", new XElement(ns + "Value", value))))),
                new XElement(ns + "Top", Top())));
        }

        public void CreatePageBreakRectangle()
        {
            Items().Add(new XElement(ns + "Rectangle", new XAttribute("Name", "PageBreakRectangle"),
                new XElement(ns + "PageBreak", new XElement(ns + "BreakLocation", "End")), new XElement(ns + "Top", Top())));
        }

        public void SetBodyHeight(string height)
        {
            XElement body = m_doc.Root.Descendants(ns + "Body").First();
            body.SetElementValue(ns + "Height", height);
        }

        public void LoadSubReports()
        {
            foreach (SubreportType s in m_subreports)
                Items().Add(new XElement(ns + "Subreport", new XAttribute("Name", s.Name),
                    new XElement(ns + "ReportName", s.Items[0]),
                    new XElement(ns + "Parameters", s.Parameters.Parameter.Select(p => new XElement(ns + "Parameter",
                        new XAttribute("Name", p.Name), new XElement(ns + "Value", p.Items?[0])))),
                    new XElement(ns + "Top", Top())));
        }
    }
}
