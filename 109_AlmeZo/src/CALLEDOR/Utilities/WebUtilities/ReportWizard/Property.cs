/*
 * Holds the sorting, filtering, top-N and aggregation settings for one report field type and
 * writes them out as a single Property XML element. The constructors that take strings parse them
 * with Enum.Parse, so an unknown name throws ArgumentException. Any setting not passed in keeps
 * its default: descending order, ten items, filtering on, no aggregation and sorting on Name. The
 * sort basis can be changed only through TypeOfSortedOn, since no constructor sets it.
 */
using System;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    public class Property
    {
        public bool IsAggregated = false;
        private FieldType m_SortedFieldType;
        private OrderType m_SortedBy = OrderType.DESC;
        public int TopN = 10;
        public bool IsFiltered = true;
        private SortedOn m_SortedOn = SortedOn.Name;

        public Property(string name)
        {
            m_SortedFieldType = (FieldType)Enum.Parse(typeof(FieldType), name);
        }
        public Property(FieldType type)
        {
            m_SortedFieldType = type;
        }
        public Property(string name, string sorting, int topn, bool filter, bool aggre)
        {
            m_SortedFieldType = (FieldType)Enum.Parse(typeof(FieldType), name);
            m_SortedBy = (OrderType)Enum.Parse(typeof(OrderType), sorting);
            TopN = topn;
            IsFiltered = filter;
            IsAggregated = aggre;
        }
        public Property(FieldType type, string sorting, int topn, bool filter, bool aggre)
        {
            m_SortedFieldType = type;
            m_SortedBy = (OrderType)Enum.Parse(typeof(OrderType), sorting);
            TopN = topn;
            IsFiltered = filter;
            IsAggregated = aggre;
        }

        public FieldType SortedFieldType
        {
            get { return m_SortedFieldType; }
            set { m_SortedFieldType = value; }
        }

        public SortedOn TypeOfSortedOn
        {
            get { return m_SortedOn; }
            set { m_SortedOn = value; }
        }

        public OrderType OrderBy
        {
            get { return m_SortedBy; }
            set { m_SortedBy = value; }
        }

        /// <summary>
        /// Each enum is written by its name and TopN as a decimal number. With all defaults, the
        /// OrderBy, EnableFilter, DisplayQuantity and Aggregate attributes read DESC, true, 10 and
        /// false.
        /// </summary>
        public string OuterXml
        {
            get
            {
                return string.Format("<Property SortedFieldType=\"{0}\" SortedOn=\"{1}\" OrderBy=\"{2}\" EnableFilter=\"{3}\" DisplayQuantity=\"{4}\" Aggregate=\"{5}\"></Property>",
                    m_SortedFieldType.ToString(), m_SortedOn.ToString(), m_SortedBy.ToString(), this.GetBoolString(IsFiltered), TopN.ToString(), this.GetBoolString(IsAggregated));
            }
        }

        /// <summary>
        /// Produces lowercase text, unlike bool.ToString, which returns True or False.
        /// </summary>
        private string GetBoolString(bool value)
        {
            if (value)
                return "true";
            else
                return "false";
        }

    }
}
