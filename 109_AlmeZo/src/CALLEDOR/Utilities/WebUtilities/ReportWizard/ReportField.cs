/*
 * Describes one field placed in a report layout: its field type, its identifier, and its grouping,
 * functor index, categorization level, sort rank and sort order. A field is built either from
 * given values or from the attributes of an XML node, and OuterXml writes the same attributes back
 * as one element. A rank or level of zero means the field is not sorted or not categorized.
 */
using System;
using System.Xml;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    public class ReportField
    {
        private string m_name = string.Empty;
        private FieldType m_fieldType;
        private GroupType m_groupType;
        private int m_functorIndex;
        private int m_categoriedLevel;
        private int m_sortedRank;
        private OrderType m_OrderBy;

        public ReportField(FieldType fType, string name)
        {
            m_fieldType = fType;
            m_name = name;
        }

        /// <summary>
        /// FieldId must be present, because its Value is read without a null check. Each other
        /// attribute is optional, and when it is absent its member stays at zero or the enum's
        /// default. Numeric attributes go through Int32.Parse and OrderBy through Enum.Parse, so
        /// malformed text throws instead of being skipped.
        /// </summary>
        public ReportField(FieldType fType, XmlNode aNode)
        {
            m_fieldType = fType;
            m_name = aNode.Attributes["FieldId"].Value;
            if (aNode.Attributes["GroupBy"] != null)
                m_groupType = ContentUnit.ToGroupType(aNode.Attributes["GroupBy"].Value);
            if (aNode.Attributes["FunctorIndex"] != null)
                m_functorIndex = Int32.Parse(aNode.Attributes["FunctorIndex"].Value);
            if (aNode.Attributes["CategorizedLevel"] != null)
                m_categoriedLevel = Int32.Parse(aNode.Attributes["CategorizedLevel"].Value);
            if (aNode.Attributes["SortedRank"] != null)
                m_sortedRank = Int32.Parse(aNode.Attributes["SortedRank"].Value);
            if (aNode.Attributes["OrderBy"] != null)
                m_OrderBy = (OrderType)Enum.Parse(typeof(OrderType), aNode.Attributes["OrderBy"].Value);  
        }

        public ReportField(FieldType fType, string name, int ftIndex)
        {
            m_fieldType = fType;
            m_name = name;
            m_functorIndex = ftIndex;
        }

        public ReportField(FieldType fType, string name, GroupType gType)
        {
            m_fieldType = fType;
            m_name = name;
            m_groupType = gType;
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public GroupType GroupType
        {
            get { return m_groupType; }
            set { m_groupType = value; }
        }

        public int FunctorIndex
        {
            get { return m_functorIndex; }
            set { m_functorIndex = value; }
        }

        public int CategoriedLevel
        {
            get { return m_categoriedLevel; }
            set { m_categoriedLevel = value; }
        }

        public int SortedRank
        {
            get { return m_sortedRank; }
            set { m_sortedRank = value; }
        }

        public OrderType OrderBy
        {
            get { return m_OrderBy; }
            set { m_OrderBy = value; }
        }

        public bool IsSortedField
        {
            get 
            {
                // Any nonzero rank, including a negative one, marks the field as sorted.
                if (m_sortedRank == 0)
                    return false;
                else
                    return true;            
            }
        }

        public bool IsCategorizedField
        {
            get
            {
                // Any nonzero level, including a negative one, counts as categorized.
                if (m_categoriedLevel == 0)
                    return false;
                else
                    return true;            
            }
        }

        public FieldType FieldType
        {
            get { return m_fieldType; }
            set { m_fieldType = value; }
        }

        public string OuterXml
        {
            get
            {
                // The element name is the field type's name with Field appended. GroupBy is
                // written as the enum's integer value, while OrderBy is written by name, the form
                // that Enum.Parse reads back in the XML constructor.
                return string.Format("<{0} FieldId=\"{1}\" GroupBy=\"{2}\" FunctorIndex=\"{3}\" CategorizedLevel=\"{4}\" SortedRank=\"{5}\" OrderBy=\"{6}\"/>",
                    m_fieldType.ToString() + "Field", m_name, (int)m_groupType, m_functorIndex, m_categoriedLevel, m_sortedRank, m_OrderBy.ToString());
            }
        }
    }
}
