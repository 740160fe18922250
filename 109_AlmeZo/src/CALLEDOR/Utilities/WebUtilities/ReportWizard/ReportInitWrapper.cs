using System.IO;
using AlmeZo.CALLEDOR.Utilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{/// <summary>
    /// a wrapper class to handle the ReportInit.xml
    /// </summary>
    public class ReportInitWrapper
    {
        private XmlQuery m_xmlQuery;
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="filefullpath">file path</param>
        public ReportInitWrapper(string filefullpath)
        {
            if (File.Exists(filefullpath))
            {
                m_xmlQuery = new XmlQuery(filefullpath);
            }
            else
                throw new TemplateProfileQueryException("Cannot find the ReportInitFile.xml at <" + filefullpath + ">");
        }
        /// <summary>
        /// to get the <name,path> pair by id
        /// </summary>
        /// <param name="id">Web page id</param>
        /// <returns>a report item pair</returns>
        public ReportItemPair GetItemByID(string id)
        {
            string myvalue = string.Empty;
            // The id goes into the XPath unescaped, so an id containing a single quote breaks the
            // expression.
            string xpath = string.Format("Document/MSG/Group/P[@Name='{0}']", id);
            
            // If more than one node matches, the last value reported wins.
            XmlQuery.EvalString getvalue = delegate(string value)
            {
                myvalue = value;
            };
            var collections = m_xmlQuery.Select(xpath);

            m_xmlQuery.Select(collections, "@Value", getvalue);
            // The Value attribute must have the form name;path; when no item matches, myvalue
            // stays empty and reading param[1] throws IndexOutOfRangeException.
            string[] param = myvalue.Split(';');
            ReportItemPair pair = new ReportItemPair()
            {
                Name = param[0],
                Path = param[1]
            };
            return pair;


        }
    }
}
