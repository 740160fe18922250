/*
 * Reads a report template XML document and turns it into Template and ContentUnit objects.
 * GetTemplateObject drives the work: it takes TemplateName and Description and counts the
 * Contents/ContentUnit elements. It then builds units for priorities 1 through that count with
 * GetUnitAt, and finally hands the TemplateLayout element to the template's layout. Each accessor
 * runs its own XPath against the one shared XmlQuery, picking a unit by its priority attribute;
 * the int overloads just turn the number into a string. Single-valued accessors keep the last
 * match and return empty values when nothing matches. Enum and number attributes are parsed
 * strictly and throw on text they can't parse.
 */
using System.IO;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    using System;
    using System.Collections.Generic;
    using AlmeZo.CALLEDOR.Utilities.XmlUtility;
    using System.Xml.XPath;
    using System.Xml;

    public sealed class TemplateQuery
    {
        private string filePath = "";
        /// <summary>
        /// Shared by every accessor; it stays null when the path constructor is given an empty
        /// string.
        /// </summary>
        private XmlQuery xmlQuery;

        /// <summary>
        /// An empty path creates no XmlQuery, so such an instance must not be queried, because
        /// every accessor calls xmlQuery.Select.
        /// </summary>
        public TemplateQuery(string filepath)
        {
            filePath = filepath;
            if (filePath != string.Empty)
                xmlQuery = new XmlQuery(filePath);
        }

        /// <summary>
        /// Reads the template from XML text held in memory rather than from a file.
        /// </summary>
        public TemplateQuery(StringReader strReader)
        {
            xmlQuery = new XmlQuery(strReader);
        }

        /// <summary>
        /// Assumes units are numbered 1..N by their priority attribute. A unit whose priority lies
        /// outside that range is never read. If a number in the range has no unit, GetUnitAt gets
        /// an empty type, which Enum.Parse rejects with an exception.
        /// </summary>
        public Template GetTemplateObject()
        {
            Template output = new Template();
            output.Title = MyName;
            output.Description = Description;

            int TotalCount = TotalUnitCount;
            for (int i = 0; i < TotalCount; i++)
            {
                // i + 1 shifts the zero-based loop index to the one-based priority, e.g. three
                // units give priorities 1, 2 and 3.
                output.AddUnit(GetUnitAt(i + 1));
            }

            // The layout is built last, from the TemplateLayout element, and passed by reference
            // as the layout method requires.
            XmlDocument templateLayoutDOM = GetLayoutDocument();
            output.Layout.GenerateTemplateLayoutObject(ref templateLayoutDOM);
            return output;
        }

        // GetUnitAt
        public ContentUnit GetUnitAt(int priority)
        {
            return GetUnitAt(priority + "");
        }

        /// <summary>
        /// Builds one unit from the ContentUnit whose priority attribute equals the text.
        /// Int32.Parse throws on non-numeric input. The type attribute must match a ContentType
        /// name exactly, because this Enum.Parse overload is case-sensitive. StaticText units get
        /// only their message; every other type gets view ids, the three field lists with their
        /// titles, and the properties.
        /// </summary>
        public ContentUnit GetUnitAt(string priority)
        {
            ContentUnit output = new ContentUnit();
            output.Priority = Int32.Parse(priority);
            output.Title = GetName(priority);

            string type = string.Empty;
            type = GetUnitType(priority);
            output.MyType = (ContentType)Enum.Parse(typeof(ContentType), type);
            output.StyleDoc = GetStyleDocument(priority);

            if (output.MyType == ContentType.StaticText)
            {
                output.Message = GetMessage(priority);
            }
            else
            {

                output.ViewID = GetViewId(priority);
                output.CustomViewID = GetCustomViewId(priority);
                output.CreatorGuid = GetCreatorGuid(priority);

                // myTitle is reused for three out calls, so each title is copied right after its
                // own call, before the next call overwrites it.
                string myTitle; string mySubTitle;
                output.CategoryField = GetCategoryFieldList(priority, out myTitle, out mySubTitle);
                output.CategoryTitle = myTitle;
                output.SubCategoryTitle = mySubTitle;

                output.SeriesField = GetSeriesFieldList(priority, out myTitle);
                output.SeriesTitle = myTitle;

                output.DataField = GetDataFieldList(priority, out myTitle);
                output.ValueTitle = myTitle;

                output.MyProperties = GetProperty(priority);
            }
            return output;
        }

        /// <summary>
        /// Number of ContentUnit elements under Template/Contents, or 0 when the query returns no
        /// iterator. It counts elements, not the largest priority.
        /// </summary>
        public int TotalUnitCount
        {
            get
            {
                int total = 0;
                string sql = "Template/Contents/ContentUnit";
                new XmlQuery.EvalNodeIterator(delegate(XPathNodeIterator nodeIt)
                {
                    if (nodeIt != null)
                    {
                        total = nodeIt.Count;
                    }
                }).Invoke(xmlQuery.Select(sql));

                return total;
            }
        }

        /// <summary>
        /// Text of TemplateName; Value includes the text of any child elements. With several such
        /// elements the last wins, and with none the result is empty.
        /// </summary>
        public string MyName
        {
            get
            {
                string output = string.Empty;
                string sql = "Template/TemplateName";
                new XmlQuery.EvalNodeIterator(delegate(XPathNodeIterator nodeIt)
                {
                    if (nodeIt != null)
                    {
                        while (nodeIt.MoveNext())
                        {
                            XPathNavigator xpathNav = nodeIt.Current;
                            output = xpathNav.Value;
                        }
                    }

                }).Invoke(xmlQuery.Select(sql));
                return output;
            }
        }

        /// <summary>
        /// Text of Description, read the same way as MyName.
        /// </summary>
        public string Description
        {
            get
            {
                string output = string.Empty;
                string sql = "Template/Description";
                new XmlQuery.EvalNodeIterator(delegate(XPathNodeIterator nodeIt)
                {
                    if (nodeIt != null)
                    {
                        while (nodeIt.MoveNext())
                        {
                            XPathNavigator xpathNav = nodeIt.Current;
                            output = xpathNav.Value;
                        }
                    }

                }).Invoke(xmlQuery.Select(sql));
                return output;
            }
        }

        /// <summary>
        /// get name from XML file
        /// </summary>
        public string GetName(int priority)
        {
            return GetName(priority + "");
        }

        public string GetName(string priority)
        {
            string output = string.Empty;
            string sql = "Template/Contents/ContentUnit[@priority='?priority']/UnitName";
            // The priority is compared as text, so "01" would not match a unit whose attribute is
            // "1"; the int overloads always produce the plain form.
            sql = sql.Replace("?priority", priority);

            new XmlQuery.EvalNodeIterator(delegate(XPathNodeIterator nodeIt)
            {
                if (nodeIt != null)
                {
                    while (nodeIt.MoveNext())
                    {
                        XPathNavigator xpathNav = nodeIt.Current;
                        output = xpathNav.Value;
                    }
                }

            }).Invoke(xmlQuery.Select(sql));

            return output;
        }

        /// <summary>
        /// get message from XML file
        /// </summary>
        public string GetMessage(int priority)
        {
            return GetMessage(priority + "");
        }

        /// <summary>
        /// Returns an empty string for any unit whose type isn't exactly StaticText, at the cost of
        /// one extra query before the Message lookup. For a StaticText unit, the text of its last
        /// Message element is used.
        /// </summary>
        public string GetMessage(string priority)
        {
            if (GetUnitType(priority) != "StaticText")
                return string.Empty;
            string output = string.Empty;
            string sql = "Template/Contents/ContentUnit[@priority='?priority']/Message";
            sql = sql.Replace("?priority", priority);
            new XmlQuery.EvalNodeIterator(delegate(XPathNodeIterator nodeIt)
            {
                if (nodeIt != null)
                {
                    while (nodeIt.MoveNext())
                    {
                        XPathNavigator xpathNav = nodeIt.Current;
                        output = xpathNav.Value;
                    }
                }
            }).Invoke(xmlQuery.Select(sql));

            return output;
        }

        /// <summary>
        /// Type:Chart|Grid|StaticText
        /// </summary>
        public string GetUnitType(int priority)
        {
            return GetUnitType(priority + "");
        }

        /// <summary>
        /// Reads the lowercase type attribute of the unit. A missing unit or attribute yields an
        /// empty string, which callers that pass it to Enum.Parse turn into an exception.
        /// </summary>
        public string GetUnitType(string priority)
        {
            string output = string.Empty;
            string sql = "Template/Contents/ContentUnit[@priority='?priority']";
            sql = sql.Replace("?priority", priority);
            new XmlQuery.EvalNodeIterator(delegate(XPathNodeIterator nodeIt)
            {
                if (nodeIt != null)
                {
                    while (nodeIt.MoveNext())
                    {
                        XPathNavigator xpathNav = nodeIt.Current;
                        output = xpathNav.GetAttribute("type", "");
                    }
                }

            }).Invoke(xmlQuery.Select(sql));

            return output;
        }

        public XmlDocument GetStyleDocument(int priority)
        {
            return GetStyleDocument(priority + "");
        }

        /// <summary>
        /// Copies the unit's Style element into a document of its own. Each match reloads the
        /// document, so the last Style wins; with no match, the document comes back without a root
        /// element.
        /// </summary>
        public XmlDocument GetStyleDocument(string priority)
        {
            XmlDocument doc = new XmlDocument();
            // A null resolver keeps LoadXml from fetching external resources referenced by the
            // markup.
            doc.XmlResolver = null;
            string sql = "Template/Contents/ContentUnit[@priority='?priority']/Style";
            sql = sql.Replace("?priority", priority);
            new XmlQuery.EvalNodeIterator(delegate(XPathNodeIterator nodeIt)
            {
                if (nodeIt != null)
                {
                    while (nodeIt.MoveNext())
                    {
                        XPathNavigator xpathNav = nodeIt.Current;
                        doc.LoadXml(xpathNav.OuterXml);
                    }
                    // Because of this return, the load below runs only when Select produced no
                    // iterator at all.
                    return;
                }

                doc.LoadXml("<Style><Style/>");
            }).Invoke(xmlQuery.Select(sql));

            return doc;
        }

        /// <summary>
        /// Same copy as GetStyleDocument, for the template-wide TemplateLayout element.
        /// </summary>
        public XmlDocument GetLayoutDocument()
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            string sql = "Template/TemplateLayout";
            new XmlQuery.EvalNodeIterator(delegate(XPathNodeIterator nodeIt)
            {
                if (nodeIt != null)
                {
                    while (nodeIt.MoveNext())
                    {
                        XPathNavigator xpathNav = nodeIt.Current;
                        doc.LoadXml(xpathNav.OuterXml);
                    }
                    return;
                }

                doc.LoadXml("<TemplateLayout><TemplateLayout/>");
            }).Invoke(xmlQuery.Select(sql));

            return doc;
        }

        public string GetViewId(int priority)
        {
            return GetViewId(priority + "");
        }

        /// <summary>
        /// ViewId attribute of the unit's DataSourceViewDesign. GetAttribute returns an empty
        /// string when the attribute is absent, so such units get an empty id.
        /// </summary>
        public string GetViewId(string priority)
        {
            string output = string.Empty;
            string sql = "Template/Contents/ContentUnit[@priority='?priority']/DataSourceViewDesign";
            sql = sql.Replace("?priority", priority);
            new XmlQuery.EvalNodeIterator(delegate(XPathNodeIterator nodeIt)
            {
                if (nodeIt != null)
                {
                    while (nodeIt.MoveNext())
                    {
                        XPathNavigator xpathNav = nodeIt.Current;
                        output = xpathNav.GetAttribute("ViewId", "");
                    }

                }
            }).Invoke(xmlQuery.Select(sql));
            return output;
        }

        public string GetCustomViewId(int priority)
        {
            return GetCustomViewId(priority + "");
        }

        /// <summary>
        /// CustomViewId from the same DataSourceViewDesign element, read by a query of its own.
        /// </summary>
        public string GetCustomViewId(string priority)
        {
            string output = string.Empty;
            string sql = "Template/Contents/ContentUnit[@priority='?priority']/DataSourceViewDesign";
            sql = sql.Replace("?priority", priority);
            new XmlQuery.EvalNodeIterator(delegate(XPathNodeIterator nodeIt)
            {
                if (nodeIt != null)
                {
                    while (nodeIt.MoveNext())
                    {
                        XPathNavigator xpathNav = nodeIt.Current;
                        output = xpathNav.GetAttribute("CustomViewId", "");
                    }

                }
            }).Invoke(xmlQuery.Select(sql));
            return output;
        }

        /// <summary>
        /// 取得由 ContentUnit.CreatorGuid 所指定的 CreatorGuid
        /// </summary>
        public string GetCreatorGuid(int priority)
        {
            return GetCreatorGuid(priority + "");
        }

        /// <summary>
        /// CreatorGuid from the same element; because of the three separate queries, GetUnitAt
        /// reads that node three times.
        /// </summary>
        public string GetCreatorGuid(string priority)
        {
            string output = string.Empty;
            string sql = "Template/Contents/ContentUnit[@priority='?priority']/DataSourceViewDesign";
            sql = sql.Replace("?priority", priority);
            new XmlQuery.EvalNodeIterator(delegate(XPathNodeIterator nodeIt)
            {
                if (nodeIt != null)
                {
                    while (nodeIt.MoveNext())
                    {
                        XPathNavigator xpathNav = nodeIt.Current;
                        output = xpathNav.GetAttribute("CreatorGuid", "");
                    }

                }
            }).Invoke(xmlQuery.Select(sql));
            return output;
        }

        // GetAllCustomViewId
        public List<string> GetAllCustomViewId()
        {
            // Collects CustomViewId from every unit's DataSourceViewDesign in document order, so
            // duplicates are kept and a design without the attribute adds an empty string. Units
            // with no DataSourceViewDesign add nothing.
            List<string> output = new List<string>();
            string sql = "Template/Contents/ContentUnit/DataSourceViewDesign";
            new XmlQuery.EvalNodeIterator(delegate(XPathNodeIterator nodeIt)
            {
                if (nodeIt != null)
                {
                    while (nodeIt.MoveNext())
                    {
                        XPathNavigator xpathNav = nodeIt.Current;
                        output.Add(xpathNav.GetAttribute("CustomViewId", ""));
                    }

                }
            }).Invoke(xmlQuery.Select(sql));
            return output;
        }

        /// <summary>
        /// 取出 DataField 的值
        /// </summary>
        public List<ReportField> GetDataFieldList(int priority, out string title)
        {
            // An out parameter must be assigned before return; the string overload assigns it
            // again with the real title.
            title = string.Empty;
            return GetDataFieldList(priority + "", out title);
        }

        /// <summary>
        /// Reads the first DataFields element of the unit: its ValueTitle becomes the out title,
        /// and each element child becomes a Data ReportField keyed by FieldId. Optional attributes
        /// are applied only when present and non-empty; a child with FieldId "a" and SortedRank "2"
        /// yields field a with SortedRank 2 and defaults elsewhere. Present numbers go through
        /// int.Parse, and OrderBy goes through a case-sensitive Enum.Parse, so bad text throws and
        /// aborts the whole list.
        /// </summary>
        public List<ReportField> GetDataFieldList(string priority, out string title)
        {
            List<ReportField> output = new List<ReportField>();
            string outputTitle = string.Empty;
            string sql = "Template/Contents/ContentUnit[@priority='?priority']/DataSourceViewDesign/SelectedFields/DataFields";
            sql = sql.Replace("?priority", priority);
            new XmlQuery.EvalNodeIterator(delegate(XPathNodeIterator nodeIt)
            {
                if (nodeIt != null)
                {

                    // Only the first match is used, whereas the while loops of the single-value
                    // accessors keep the last.
                    if (nodeIt.MoveNext())
                    {
                        XPathNavigator xpathNav = nodeIt.Current;

                        outputTitle = xpathNav.GetAttribute("ValueTitle", "");

                        if (xpathNav.HasChildren)
                        {
                            // The navigator taken from Current is moved down to the children in
                            // place; the iterator isn't advanced afterwards, so nothing depends on
                            // its old position.
                            if (xpathNav.MoveToChild(XPathNodeType.Element))
                            {
                                do
                                {
                                    string fieldValue = xpathNav.GetAttribute("FieldId", "");

                                    ReportField field = new ReportField(FieldType.Data, fieldValue);

                                    if (xpathNav.GetAttribute("GroupBy", "") != string.Empty)
                                    {
                                        field.GroupType = ContentUnit.ToGroupType(xpathNav.GetAttribute("GroupBy", ""));
                                    }
                                    
                                    if (xpathNav.GetAttribute("FunctorIndex", "") != string.Empty)
                                    {
                                        field.FunctorIndex = int.Parse(xpathNav.GetAttribute("FunctorIndex", ""));
                                    }

                                    if (xpathNav.GetAttribute("CategorizedLevel", "") != string.Empty)
                                    {
                                        field.CategoriedLevel = int.Parse(xpathNav.GetAttribute("CategorizedLevel", ""));
                                    }
                                    if (xpathNav.GetAttribute("SortedRank", "") != string.Empty)
                                    {
                                        field.SortedRank = int.Parse(xpathNav.GetAttribute("SortedRank", ""));
                                    }
                                    if (xpathNav.GetAttribute("OrderBy", "") != string.Empty)
                                    {
                                        field.OrderBy = (OrderType)Enum.Parse(typeof(OrderType), xpathNav.GetAttribute("OrderBy", ""));
                                    }

                                    output.Add(field);

                                }
                                while (xpathNav.MoveToNext(XPathNodeType.Element));
                            }
                        }
                    }
                }
            }).Invoke(xmlQuery.Select(sql));
            // Assigned after Invoke because an anonymous method cannot write an out parameter, so
            // the title is collected in a local first.
            title = outputTitle;
            return output;
        }

        /// <summary>
        /// 取出 Category 的值
        /// </summary>
        public List<ReportField> GetCategoryFieldList(int priority, out string title, out string subtitle)
        {
            title = string.Empty;
            subtitle = string.Empty;
            return GetCategoryFieldList(priority + "", out title, out subtitle);
        }

        /// <summary>
        /// Same walk as GetDataFieldList over the first CategoryFields element, returning Category
        /// fields and reading both Title and SubTitle from that element.
        /// </summary>
        public List<ReportField> GetCategoryFieldList(string priority, out string title, out string subtitle)
        {
            List<ReportField> output = new List<ReportField>();
            string outputTitle = string.Empty;
            string outputSubTitle = string.Empty;
            string sql = "Template/Contents/ContentUnit[@priority='?priority']/DataSourceViewDesign/SelectedFields/CategoryFields";
            sql = sql.Replace("?priority", priority);
            new XmlQuery.EvalNodeIterator(delegate(XPathNodeIterator nodeIt)
            {
                if (nodeIt != null)
                {
                    if (nodeIt.MoveNext())
                    {
                        XPathNavigator xpathNav = nodeIt.Current;
                        outputTitle = xpathNav.GetAttribute("Title", "");
                        outputSubTitle = xpathNav.GetAttribute("SubTitle", "");

                        if (xpathNav.HasChildren)
                        {
                            if (xpathNav.MoveToChild(XPathNodeType.Element))
                            {
                                do
                                {
                                    string fieldValue = xpathNav.GetAttribute("FieldId", "");

                                    ReportField field = new ReportField(FieldType.Category, fieldValue);

                                    if (xpathNav.GetAttribute("GroupBy", "") != string.Empty)
                                    {
                                        field.GroupType = ContentUnit.ToGroupType(xpathNav.GetAttribute("GroupBy", ""));
                                    }

                                    if (xpathNav.GetAttribute("FunctorIndex", "") != string.Empty)
                                    {
                                        field.FunctorIndex = int.Parse(xpathNav.GetAttribute("FunctorIndex", ""));
                                    }

                                    if (xpathNav.GetAttribute("CategorizedLevel", "") != string.Empty)
                                    {
                                        field.CategoriedLevel = int.Parse(xpathNav.GetAttribute("CategorizedLevel", ""));
                                    }
                                    if (xpathNav.GetAttribute("SortedRank", "") != string.Empty)
                                    {
                                        field.SortedRank = int.Parse(xpathNav.GetAttribute("SortedRank", ""));
                                    }
                                    if (xpathNav.GetAttribute("OrderBy", "") != string.Empty)
                                    {
                                        field.OrderBy = (OrderType)Enum.Parse(typeof(OrderType), xpathNav.GetAttribute("OrderBy", ""));
                                    }
                                    output.Add(field);
                                }
                                while (xpathNav.MoveToNext(XPathNodeType.Element));
                            }
                        }
                    }
                }
            }).Invoke(xmlQuery.Select(sql));

            // Copied from locals for the same reason as in GetDataFieldList: the anonymous method
            // cannot assign out parameters.
            title = outputTitle;
            subtitle = outputSubTitle;
            return output;
        }

        /// <summary>
        /// 取出 Series 的值
        /// </summary>
        public List<ReportField> GetSeriesFieldList(int priority, out string title)
        {
            title = string.Empty;
            return GetSeriesFieldList(priority + "", out title);
        }

        /// <summary>
        /// Same walk over the first SeriesFields element, returning Series fields and that
        /// element's Title.
        /// </summary>
        public List<ReportField> GetSeriesFieldList(string priority, out string title)
        {
            List<ReportField> output = new List<ReportField>();
            string outputTitle = string.Empty;
            string sql = "Template/Contents/ContentUnit[@priority='?priority']/DataSourceViewDesign/SelectedFields/SeriesFields";
            sql = sql.Replace("?priority", priority);
            new XmlQuery.EvalNodeIterator(delegate(XPathNodeIterator nodeIt)
            {
                if (nodeIt != null)
                {

                    if (nodeIt.MoveNext())
                    {
                        XPathNavigator xpathNav = nodeIt.Current;
                        outputTitle = xpathNav.GetAttribute("Title", "");

                        if (xpathNav.HasChildren)
                        {
                            if (xpathNav.MoveToChild(XPathNodeType.Element))
                            {
                                do
                                {
                                    string fieldValue = xpathNav.GetAttribute("FieldId", "");

                                    ReportField field = new ReportField(FieldType.Series, fieldValue);

                                    if (xpathNav.GetAttribute("GroupBy", "") != string.Empty)
                                    {
                                        field.GroupType = ContentUnit.ToGroupType(xpathNav.GetAttribute("GroupBy", ""));
                                    }

                                    if (xpathNav.GetAttribute("FunctorIndex", "") != string.Empty)
                                    {
                                        field.FunctorIndex = int.Parse(xpathNav.GetAttribute("FunctorIndex", ""));
                                    }

                                    if (xpathNav.GetAttribute("CategorizedLevel", "") != string.Empty)
                                    {
                                        field.CategoriedLevel = int.Parse(xpathNav.GetAttribute("CategorizedLevel", ""));
                                    }
                                    if (xpathNav.GetAttribute("SortedRank", "") != string.Empty)
                                    {
                                        field.SortedRank = int.Parse(xpathNav.GetAttribute("SortedRank", ""));
                                    }
                                    if (xpathNav.GetAttribute("Orderby", "") != string.Empty)
                                    {
                                        field.OrderBy = (OrderType)Enum.Parse(typeof(OrderType), xpathNav.GetAttribute("Orderby", ""));
                                    }
                                    output.Add(field);

                                }
                                while (xpathNav.MoveToNext(XPathNodeType.Element));
                            }
                        }
                    }
                }
            }).Invoke(xmlQuery.Select(sql));
            title = outputTitle;

            return output;
        }

        /// <summary>
        /// 取出 Property 的值
        /// </summary>
        public List<Property> GetProperty(int priority)
        {
            return GetProperty(priority + "");
        }

        /// <summary>
        /// Builds one Property per Property element, in document order. Unlike in the field lists,
        /// every attribute here is required. SortedFieldType, SortedOn and OrderBy go through
        /// case-sensitive Enum.Parse, and DisplayQuantity goes through Int32.Parse, so a missing
        /// attribute reads as an empty string and throws.
        /// </summary>
        public List<Property> GetProperty(string priority)
        {
            List<Property> output = new List<Property>();
            string sql = "Template/Contents/ContentUnit[@priority='?priority']/DataSourceViewDesign/Properties/Property";
            sql = sql.Replace("?priority", priority);
            new XmlQuery.EvalNodeIterator(delegate(XPathNodeIterator nodeIt)
            {
                if (nodeIt != null)
                {
                    while(nodeIt.MoveNext())
                    {

                        XPathNavigator xpathNav = nodeIt.Current;
                        Property proterty = new Property((FieldType)Enum.Parse(typeof(FieldType), xpathNav.GetAttribute("SortedFieldType", "")));
                        proterty.TypeOfSortedOn = (SortedOn)Enum.Parse(typeof(SortedOn), xpathNav.GetAttribute("SortedOn", ""));
                        proterty.OrderBy = (OrderType)Enum.Parse(typeof(OrderType), xpathNav.GetAttribute("OrderBy", ""));
                        // DisplayQuantity becomes TopN, e.g. "10" gives TopN 10.
                        proterty.TopN = Int32.Parse(xpathNav.GetAttribute("DisplayQuantity", ""));

                        // Only the exact text "true" turns the flag on; "True", "1" or a missing
                        // attribute all give false. Aggregate below follows the same rule.
                        if (xpathNav.GetAttribute("EnableFilter", "") == "true")
                            proterty.IsFiltered = true;
                        else
                            proterty.IsFiltered = false;

                        if (xpathNav.GetAttribute("Aggregate", "") == "true")
                        { proterty.IsAggregated = true; }
                        else
                        { proterty.IsAggregated = false; }

                        output.Add(proterty);
                    }   
                }
            }).Invoke(xmlQuery.Select(sql));

            return output;
        }


    }
}
