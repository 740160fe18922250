/*
 * Holds report-content metadata shared by the chart and text content types: title, content type,
 * style XML, date range, field counts, identifiers, output format and an error message. Every
 * member is a plain get/set pair over a protected field, so derived classes can also set the
 * fields directly, as TextData does for m_CType.
 */
using System;
using System.Xml;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    public class ContentData
    {
        /// <summary>
        /// Left at the enum's default value unless a derived class or a caller sets it.
        /// </summary>
        protected ContentType m_CType;

        /// <summary>
        /// Null until assigned through Style; this class never reads or parses it.
        /// </summary>
        protected XmlDocument m_Style;

        /// <summary>
        /// Both dates default to DateTime.MinValue and are not checked against each other.
        /// </summary>
        protected DateTime m_DateFrom;
        protected DateTime m_DateTo;
        /// <summary>
        /// Field counts default to zero and are only stored and returned.
        /// </summary>
        protected int m_SeriesFieldCount;
        protected int m_CategoryFieldCount;

        protected string m_Title = string.Empty;
        /// <summary>
        /// Content counts as having data unless a caller clears the flag; HasData is virtual so a
        /// derived class can replace this flag with its own rule.
        /// </summary>
        protected bool hasData = true;
        /// <summary>
        /// Empty until a caller stores an error text; no step in this class writes it.
        /// </summary>
        protected string m_EroorMessage = string.Empty;
        protected string m_ViewID = string.Empty;
        protected string m_TemplateID = string.Empty;

        protected string m_Format = string.Empty;
        protected string m_InstID = string.Empty;

        public ContentData()
        {
        }
        public string InstID
        {
            get
            {
                return m_InstID;
            }
            set
            {
                m_InstID = value;
            }
        }
        public string ReportFormat
        {
            get
            {
                return m_Format;
            }
            set
            {
                m_Format = value;
            }
        }
        public string Title
        {
            get
            {
                return m_Title;
            }
            set
            {
                m_Title = value;
            }
        }
        public ContentType Type
        {
            get
            {
                return m_CType;
            }
            set
            {
                m_CType = value;
            }
        }
        public XmlDocument Style
        {
            get
            {
                return m_Style;
            }
            set
            {
                m_Style = value;
            }
        }
        public string ViewID
        {
            get
            {
                return m_ViewID;
            }
            set
            {
                m_ViewID = value;
            }
        }
        public DateTime DateFrom
        {
            get
            {
                return m_DateFrom;
            }
            set
            {
                m_DateFrom = value;
            }
        }
        public DateTime DateTo
        {
            get
            {
                return m_DateTo;
            }
            set
            {
                m_DateTo = value;
            }
        }
        public int NumOfSeriesFields
        {
            get
            {
                return m_SeriesFieldCount;
            }
            set
            {
                m_SeriesFieldCount = value;
            }
        }
        public int NumOfCategoryFields
        {
            get
            {
                return m_CategoryFieldCount;
            }
            set
            {
                m_CategoryFieldCount = value;
            }
        }
        public virtual bool HasData
        {
            get
            {
                return hasData;
            }
            set
            {
                hasData = value;
            }
        }
        public string EroorMessage
        {
            get
            {
                return m_EroorMessage;
            }
            set
            {
                m_EroorMessage = value;
            }
        }
        public string TemplateID
        {
            get
            {
                return m_TemplateID;
            }
            set
            {
                m_TemplateID = value;
            }
        }
    }
}
