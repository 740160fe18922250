// Stands in for SAP Crystal Reports for .NET (CrystalDecisions.*; no package serves it): the members
// 007's CRWrapperCLR calls. ReportDocument.Load keeps the .rpt path and takes each "{?Name}" in the
// file as a parameter field; Export writes a plain text file listing the report, its parameter values,
// formulas, subreports and logon to the disk file named in the export options.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace CrystalDecisions.Shared
{
    public enum ExportFormatType { CrystalReport = 1, RichText = 4, PortableDocFormat = 31 }
    public enum ExportDestinationType { NoDestination, DiskFile }
    public enum ReportObjectKind { TextObject, SubreportObject }
    public enum Alignment { DefaultAlign, LeftAlign }
    public class ConnectionInfo { public string ServerName, DatabaseName, UserID, Password; }
    public class TableLogOnInfo { public ConnectionInfo ConnectionInfo; }
    public class DiskFileDestinationOptions { public string DiskFileName; }
    public class ExportOptions
    {
        public ExportFormatType ExportFormatType; public ExportDestinationType ExportDestinationType;
        public object DestinationOptions, ExportDestinationOptions;
    }
    public class ParameterField { public string ParameterFieldName, ReportName; public object Value; }
    public class ParameterFields : List<ParameterField> { }
}

namespace CrystalDecisions.CrystalReports.Engine
{
    using CrystalDecisions.Shared;
    using Ras = CrystalDecisions.ReportAppServer;

    public class Table
    {
        public TableLogOnInfo LogOnInfo = new TableLogOnInfo();
        public ConnectionInfo Applied;
        public void ApplyLogOnInfo(TableLogOnInfo info) { Applied = info.ConnectionInfo; }
    }
    public class Tables : List<Table> { }
    public class Database { public Tables Tables = new Tables(); }
    public class ObjectFormat { public bool EnableCloseAtPageBreak, EnableKeepTogether; public Alignment HorizontalAlignment; }
    public class SectionFormat { public bool EnableNewPageBefore, EnableKeepTogether; }
    public class ReportObject { public ReportObjectKind Kind; public string Name; public ObjectFormat ObjectFormat = new ObjectFormat(); }
    public class TextObject : ReportObject { public string Text; public TextObject() { Kind = ReportObjectKind.TextObject; } }
    public class SubreportObject : ReportObject
    {
        public string SubreportName, FileName;
        public SubreportObject() { Kind = ReportObjectKind.SubreportObject; }
        public ReportDocument OpenSubreport(string name) { var d = new ReportDocument(); d.Load(FileName, name); return d; }
    }
    public class ReportObjects : List<ReportObject> { }
    public class Section { public ReportObjects ReportObjects = new ReportObjects(); public SectionFormat SectionFormat = new SectionFormat(); }
    public class Sections : List<Section> { }
    public class Area { public Sections Sections = new Sections(); }
    public class ReportDefinition
    {
        public Sections Sections = new Sections();
        public List<Area> Areas = new List<Area> { new Area(), new Area(), new Area(), new Area(), new Area() };
    }
    public class FormulaFieldDefinition { public string Name, Text; }
    public class FormulaFieldDefinitions : List<FormulaFieldDefinition>
    {
        public FormulaFieldDefinition this[string name] => this.First(f => f.Name == name);
    }
    public class DataDefinition { public FormulaFieldDefinitions FormulaFields = new FormulaFieldDefinitions(); }

    public class ReportDocument : IDisposable
    {
        public string Name = "", FileName;
        public Database Database = new Database();
        public ReportDefinition ReportDefinition = new ReportDefinition();
        public DataDefinition DataDefinition = new DataDefinition();
        public ParameterFields ParameterFields = new ParameterFields();
        public ExportOptions ExportOptions = new ExportOptions();
        public Ras.ClientDoc.ISCDReportClientDocument ReportClientDocument;
        public ReportDocument() { ReportClientDocument = new Ras.ClientDoc.ISCDReportClientDocument(this); }

        public void Load(string file) { Load(file, ""); }
        internal void Load(string file, string name)
        {
            FileName = file;
            Name = name;
            foreach (Match m in Regex.Matches(File.ReadAllText(file), @"\{\?(\w+)\}"))
                ParameterFields.Add(new ParameterField { ParameterFieldName = m.Groups[1].Value, ReportName = name });
            Database.Tables.Add(new Table());
        }
        public ReportDocument OpenSubreport(string name)
        {
            return ReportDefinition.Sections.SelectMany(s => s.ReportObjects).OfType<SubreportObject>().First(o => o.SubreportName == name).OpenSubreport(name);
        }
        public void SetParameterValue(string name, object value) { SetParameterValue(name, value, ""); }
        public void SetParameterValue(string name, object value, string report)
        {
            ParameterField f = ParameterFields.FirstOrDefault(p => p.ParameterFieldName == name && p.ReportName == report);
            if (f == null) ParameterFields.Add(f = new ParameterField { ParameterFieldName = name, ReportName = report });
            f.Value = value;
        }
        public void Refresh() { }
        public void Close() { }
        public void Dispose() { }

        public void Export(ExportOptions options)
        {
            var sb = new StringBuilder("Crystal report " + FileName + " (" + options.ExportFormatType + ")\n");
            foreach (var p in ParameterFields) sb.AppendLine(p.ReportName + "." + p.ParameterFieldName + " = " + p.Value);
            foreach (var f in DataDefinition.FormulaFields) sb.AppendLine(f.Name + " := " + f.Text);
            foreach (var o in ReportDefinition.Sections.SelectMany(s => s.ReportObjects))
                sb.AppendLine(o.Kind + " " + o.Name + " " + (o as TextObject)?.Text + (o as SubreportObject)?.FileName);
            var c = Database.Tables.FirstOrDefault()?.Applied;
            if (c != null) sb.AppendLine("logon " + c.ServerName + "/" + c.DatabaseName + " as " + c.UserID);
            File.WriteAllText(((DiskFileDestinationOptions)options.ExportDestinationOptions).DiskFileName, sb.ToString());
        }
    }
}

namespace CrystalDecisions.ReportAppServer.ReportDefModel
{
    public enum CrAreaSectionKindEnum { crAreaSectionKindDetail = 3 }
    public class Section { public CrAreaSectionKindEnum Kind; public int Height; public CrystalDecisions.CrystalReports.Engine.Section Engine; }
    public class SectionClass : Section { }
    public class Area { public List<Section> Sections = new List<Section>(); public CrystalDecisions.CrystalReports.Engine.Area Engine; }
    public class ReportDefinition { public Area DetailArea; }
}

namespace CrystalDecisions.ReportAppServer.ClientDoc
{
    using CrystalDecisions.ReportAppServer.ReportDefModel;
    using Engine = CrystalDecisions.CrystalReports.Engine;

    public class ReportSectionController
    {
        readonly Engine.ReportDocument doc;
        public ReportSectionController(Engine.ReportDocument d) { doc = d; }
        public void Add(Section section, Area area, int position)
        {
            section.Engine = new Engine.Section();
            area.Sections.Add(section);
            area.Engine.Sections.Add(section.Engine);
            doc.ReportDefinition.Sections.Add(section.Engine);
        }
    }
    public class ReportDefController
    {
        public ReportDefinition ReportDefinition;
        public ReportSectionController ReportSectionController;
    }
    public class SubreportController
    {
        readonly Engine.ReportDocument doc;
        public SubreportController(Engine.ReportDocument d) { doc = d; }
        public void ImportSubreport(string name, string file, Section section)
        {
            var sub = new Engine.SubreportObject { Name = name, SubreportName = name, FileName = file };
            section.Engine.ReportObjects.Add(sub);
            doc.ParameterFields.AddRange(sub.OpenSubreport(name).ParameterFields);
        }
    }
    public class ISCDReportClientDocument
    {
        public ReportDefController ReportDefController;
        public SubreportController SubreportController;
        public ISCDReportClientDocument(Engine.ReportDocument doc)
        {
            SubreportController = new SubreportController(doc);
            ReportDefController = new ReportDefController
            {
                ReportDefinition = new ReportDefinition { DetailArea = new Area { Engine = doc.ReportDefinition.Areas[2] } },
                ReportSectionController = new ReportSectionController(doc)
            };
        }
    }
}
