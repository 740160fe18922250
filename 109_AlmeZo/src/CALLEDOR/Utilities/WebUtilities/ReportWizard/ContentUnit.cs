using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    /// <summary>One content unit of a report template (Template/Contents/ContentUnit, as TemplateQuery reads it):
    /// declared by no part, written from its callers (TemplateQuery, TemplateWrapper, 117's report engine, 137).</summary>
    public class ContentUnit
    {
        public int Priority { get; set; }
        public string Title { get; set; }
        public ContentType MyType { get; set; }
        public XmlDocument StyleDoc { get; set; }
        public string Message { get; set; }
        public string ViewID { get; set; }
        public string CustomViewID { get; set; }
        public string CreatorGuid { get; set; }
        public List<ReportField> CategoryField { get; set; } = new List<ReportField>();
        public string CategoryTitle { get; set; }
        public string SubCategoryTitle { get; set; }
        public List<ReportField> SeriesField { get; set; } = new List<ReportField>();
        public string SeriesTitle { get; set; }
        public List<ReportField> DataField { get; set; } = new List<ReportField>();
        public string ValueTitle { get; set; }
        public List<Property> MyProperties { get; set; } = new List<Property>();

        public int CategoryCount { get { return CategoryField.Count; } }
        public int SeriesCount { get { return SeriesField.Count; } }
        public int DataCount { get { return DataField.Count; } }
        public ReportField GetCategoryFieldAt(int index) { return CategoryField[index]; }
        public ReportField GetSeriesFieldAt(int index) { return SeriesField[index]; }
        public ReportField GetDataFieldAt(int index) { return DataField[index]; }

        /// <summary>The sorting property of a field type; a unit without one gets the defaults (top 10).</summary>
        public Property GetProperties(FieldType type)
        {
            return MyProperties.Find(p => p.SortedFieldType == type) ?? new Property(type);
        }

        /// <summary>Data fields with a CategorizedLevel, in level order.</summary>
        public List<ReportField> GetCategorizedDataField()
        {
            List<ReportField> output = DataField.FindAll(f => f.IsCategorizedField);
            output.Sort((a, b) => a.CategoriedLevel.CompareTo(b.CategoriedLevel));
            return output;
        }

        /// <summary>Data fields with a SortedRank, in rank order.</summary>
        public List<ReportField> GetSortedDataField()
        {
            List<ReportField> output = DataField.FindAll(f => f.IsSortedField);
            output.Sort((a, b) => a.SortedRank.CompareTo(b.SortedRank));
            return output;
        }

        /// <summary>Category and series fields grouped by time (GroupBy hour/day/week/month), by field ID.</summary>
        public Dictionary<string, GroupType> TimeFields
        {
            get
            {
                Dictionary<string, GroupType> output = new Dictionary<string, GroupType>();
                foreach (ReportField f in CategoryField.Concat(SeriesField))
                    if (f.GroupType != GroupType.None && f.GroupType != GroupType.Unknown && !output.ContainsKey(f.Name))
                        output.Add(f.Name, f.GroupType);
                return output;
            }
        }

        public GroupType GetGroupTypeByField(string fieldId)
        {
            foreach (ReportField f in CategoryField.Concat(SeriesField).Concat(DataField))
                if (f.Name == fieldId) return f.GroupType;
            return GroupType.None;
        }

        public string TypeToString()
        {
            return MyType.ToString();
        }

        /// <summary>GroupBy is written as the enum's number (ReportField.OuterXml); a name parses too.</summary>
        public static GroupType ToGroupType(string groupBy)
        {
            return (GroupType)Enum.Parse(typeof(GroupType), groupBy, true);
        }

        /// <summary>The unit as TemplateQuery reads it back.</summary>
        public string OuterXml
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("<ContentUnit priority=\"{0}\" type=\"{1}\"><UnitName>{2}</UnitName>", Priority, MyType, Esc(Title));
                if (StyleDoc != null && StyleDoc.DocumentElement != null) sb.Append(StyleDoc.DocumentElement.OuterXml);
                if (MyType == ContentType.StaticText)
                    sb.AppendFormat("<Message>{0}</Message>", Esc(Message));
                else
                {
                    sb.AppendFormat("<DataSourceViewDesign ViewId=\"{0}\" CustomViewId=\"{1}\" CreatorGuid=\"{2}\"><SelectedFields>", Esc(ViewID), Esc(CustomViewID), Esc(CreatorGuid));
                    sb.AppendFormat("<CategoryFields Title=\"{0}\" SubTitle=\"{1}\">", Esc(CategoryTitle), Esc(SubCategoryTitle));
                    CategoryField.ForEach(f => sb.Append(f.OuterXml));
                    sb.AppendFormat("</CategoryFields><SeriesFields Title=\"{0}\">", Esc(SeriesTitle));
                    SeriesField.ForEach(f => sb.Append(f.OuterXml));
                    sb.AppendFormat("</SeriesFields><DataFields ValueTitle=\"{0}\">", Esc(ValueTitle));
                    DataField.ForEach(f => sb.Append(f.OuterXml));
                    sb.Append("</DataFields></SelectedFields><Properties>");
                    MyProperties.ForEach(p => sb.Append(p.OuterXml));
                    sb.Append("</Properties></DataSourceViewDesign>");
                }
                return sb.Append("</ContentUnit>").ToString();
            }
        }

        internal static string Esc(string s)
        {
            return System.Security.SecurityElement.Escape(s ?? string.Empty);
        }
    }

    /// <summary>A report template: name, description, content units (priority 1..UnitCount) and layout, with
    /// the row data of tb_ReportCustomTemplate. Declared by no part, written from its callers.</summary>
    public class Template
    {
        private readonly List<ContentUnit> m_units = new List<ContentUnit>();

        public string Title { get; set; }
        public string Description { get; set; }
        public string FileLocation { get; set; }
        public string Creator { get; set; }
        public string Modifier { get; set; }
        public TemplateLayout Layout { get; set; } = new TemplateLayout();

        public int UnitCount { get { return m_units.Count; } }

        public void AddUnit(ContentUnit unit)
        {
            m_units.Add(unit);
        }

        /// <summary>The unit at a 1-based position, as every caller loops 1..UnitCount.</summary>
        public ContentUnit GetUnitAt(int priority)
        {
            return m_units[priority - 1];
        }

        public void SetUnitAt(int priority, ContentUnit unit)
        {
            m_units[priority - 1] = unit;
        }

        /// <summary>Puts the units in layout order and numbers units and layout items 1..n alike.</summary>
        public void ResetUnitPriority()
        {
            List<ContentUnit> ordered = new List<ContentUnit>();
            foreach (TemplateLayout_Table table in Layout.GetAllTables())
                foreach (int id in table.GetAllContentUnitPriorityIDs())
                {
                    ContentUnit unit = m_units.Find(u => u.Priority == id);
                    if (unit != null && !ordered.Contains(unit)) ordered.Add(unit);
                }
            ordered.AddRange(m_units.FindAll(u => !ordered.Contains(u)));
            m_units.Clear();
            m_units.AddRange(ordered);
            for (int i = 0; i < m_units.Count; i++) m_units[i].Priority = i + 1;
            Layout.ResetPriority();
        }

        /// <summary>The template file's XML, as TemplateQuery reads it back.</summary>
        public string XmlDoc
        {
            get
            {
                StringBuilder sb = new StringBuilder("<Template>");
                sb.AppendFormat("<TemplateName>{0}</TemplateName><Description>{1}</Description><Contents>", ContentUnit.Esc(Title), ContentUnit.Esc(Description));
                m_units.ForEach(u => sb.Append(u.OuterXml));
                sb.Append("</Contents>").Append(Layout.GenerateTemplateLayoutDoc());
                return sb.Append("</Template>").ToString();
            }
        }
    }
}
