/*
 * Renders the content units of one report template as an XML table page: one row per unit with a
 * checkbox, its 1-based position, its title linked to an edit page picked by the unit type, and
 * the type name. The template is loaded by ID through TemplateWrapper, started blank, or assigned
 * through MyTemplate. GetDocument, GetTemplateDoc, Name and Description all read that shared
 * m_template, so one of these must happen first. Only the constructors that take a connection
 * string build the connection and command objects.
 */
using System;
using System.Text;

using System.Data.SqlClient;

using System.Xml;

using AlmeZo.CALLEDOR.Utilities.Web;
using AlmeZo.CALLEDOR.Utilities.Configuration;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    /// <summary>
    /// This is the custom report tables' content table provider.
    /// </summary>
    public class ContentTableProvider : TableDataProvider
    {
        /// <summary>
        /// Template ID. For editing.
        /// </summary>
        private string m_tempID = string.Empty;

        /// <summary>
        /// Set by GetStortedFolder as a plain string concatenation, so the install path must end
        /// with a directory separator for the result to be a valid folder.
        /// </summary>
        private string strPhPath;

        private Template m_template;

        private IConnectionString m_iConnStr;

        /// <summary>
        /// Only sets the sort defaults and the folder; no connection is built and m_template stays
        /// null until MyTemplate is assigned.
        /// </summary>
        public ContentTableProvider()
        {
            GetStortedFolder();
            // Sort ascending on column 1, the order column.
            default_SortingASC = true;
            default_SortingFieldIndex = 1;
        }
        public void GetStortedFolder()
        {
            string cgi_PhysicalApplicationPath = ReportUtility.GetInstallPath();
            string WebUI_APP_Data = @"WebUI\WebApp\App_Data";
            strPhPath = cgi_PhysicalApplicationPath + WebUI_APP_Data;
        }
        /// <summary>
        /// Prepares the connection and command but does not open them, and starts from an empty
        /// Template to be filled in.
        /// </summary>
        public ContentTableProvider(IConnectionString connStr, string userGuid)
        {
            m_iConnStr = connStr;
            conn = new SqlConnection();
            conn.ConnectionString = m_iConnStr.GetConnectionString();
            cmd = new SqlCommand();
            cmd.Connection = conn;
            GetStortedFolder();
            m_template = new Template();
        }
        public ContentTableProvider(IConnectionString connStr, string userGuid, string tempid)
        {
            m_iConnStr = connStr;
            conn = new SqlConnection();
            conn.ConnectionString = m_iConnStr.GetConnectionString();
            cmd = new SqlCommand();
            cmd.Connection = conn;
            GetStortedFolder();
            // Must be stored before InitTemplate runs, because InitTemplate reads m_tempID to look
            // up the template.
            m_tempID = tempid;
            InitTemplate();
        }

        /// <summary>
        /// Get this template document object. 
        /// </summary>
        /// <returns></returns>
        public XmlDocument GetTemplateDoc()
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external entities and DTDs referenced by the stored template XML
            // are not fetched while parsing.
            doc.XmlResolver = null;
            doc.LoadXml(m_template.XmlDoc);
            return doc;
        }

        #region Properties
        public Template MyTemplate
        {
            get { return m_template; }
            set { m_template = value; }
        }

        public string TemplateID
        {
            get { return m_tempID; }
            set { m_tempID = value; }
        }

        public string Name
        {
            get { return m_template.Title; }
            set { m_template.Title = value; }
        }

        public string Description
        {
            get { return m_template.Description; }
            set { m_template.Description = value; }
        }

        #endregion


        /// <summary>
        /// Replaces the current template with whatever TemplateWrapper returns for m_tempID.
        /// </summary>
        private void InitTemplate()
        {
            TemplateWrapper w = new TemplateWrapper(m_iConnStr);
            m_template = w.GetTemplate(m_tempID);
        }


        /// <summary>
        /// Builds the whole page as one string and then parses it into an XmlDocument. The order is
        /// Page, the paging control, Table, the header row, and one Object per content unit.
        /// </summary>
        public override XmlDocument GetDocument(int perpage, int requestpage,
                                                string sorting, bool asc,
                                                string[] checkedlist)
        {
            // Fill Headers
            string[] strHeaders = new string[]{string.Empty,
                                               TableResource.TableHeader_Order,
                                               TableResource.TableHeader_Name,
                                               TableResource.TableHeader_Type};
            string[] strHeaderTypes = new string[] { TableHeaderType.CheckBox,
                                                     TableHeaderType.Data,
                                                     TableHeaderType.Data,
                                                     TableHeaderType.Data };
            // Only column 0 is listed as sortable; width holds one entry for each of the four
            // headers.
            int[] sortableCol = new int[]{0};
            int[] width = new int[]{0, 10, 200, 200};
            string url = "ContentTemplate.aspx";

            StringBuilder sbXmlOutput = new StringBuilder();
            sbXmlOutput.Append("<Page>" + GetPagingControlXml(perpage, requestpage) + "<Table> ");
            
            // The header marks default_SortingFieldIndex as the sorted column.
            sbXmlOutput.Append(GetHeaders(strHeaders, strHeaderTypes, sortableCol, width, url, default_SortingFieldIndex, asc, perpage));

            for (int i = 0; i < m_template.UnitCount; i++)
            {
               // Units are addressed by 1-based position: with three units the loop reads
               // positions 1, 2 and 3. Each pos is reused as the checkbox ID, the order value and
               // the p query parameter of the edit link.
               int pos = i + 1;

               ContentUnit cu =  m_template.GetUnitAt(pos);

               StringBuilder sb = new StringBuilder();
               sb.Append("<Object>");

               sb.Append("<Data " + RowAttribute.Type + "=\"checkbox\" " + RowAttribute.GroupName + "=\"" + m_CheckBoxName + "\" ID=\"" + pos + "\" " + RowAttribute.Check + "=\"none\" /> ");
               sb.Append("<Data " + RowAttribute.Type + "=\"" + TypeFieldValue.Data + "\" " + RowAttribute.Value + "=\"" + pos + "\" />");

               // StaticText units open Edit_StaticText.aspx; every other type opens
               // Edit_Views.aspx with the same type and p parameters.
               if (cu.MyType == ContentType.StaticText)
               {
                    // Only the title is sanitized because it is free text; the ampersand in the
                    // link is written as &amp; to keep the XML well formed.
                    sb.Append("<Data " + RowAttribute.Type + "=\"" + TypeFieldValue.Data + "\" " + RowAttribute.Value + "=\"" + SanitizeXmlAttribute(cu.Title) + "\" " + RowAttribute.HREF + "=\"Edit_StaticText.aspx?type=" + cu.TypeToString() + "&amp;p=" + pos + "\"/>");
               }
               else
               {

                    sb.AppendLine("<Data " + RowAttribute.Type + "=\"" + TypeFieldValue.Data + "\" " + RowAttribute.Value + "=\"" + SanitizeXmlAttribute(cu.Title) + "\" " + RowAttribute.HREF + "=\"Edit_Views.aspx?type=" + cu.TypeToString() + "&amp;p=" + pos + "\"/>");
               }
               sb.Append("<Data " + RowAttribute.Type + "=\"" + TypeFieldValue.Data + "\" " + RowAttribute.Value + "=\"" + cu.TypeToString() + "\" />");

               sb.Append("</Object> ");
               sbXmlOutput.Append(sb.ToString());
            }
            sbXmlOutput.AppendLine("</Table> ");
            sbXmlOutput.AppendLine("</Page>");

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            // Parsing throws if any concatenated value produced malformed XML.
            xmlDoc.LoadXml(sbXmlOutput.ToString());
            return xmlDoc;
        }


    }
}
