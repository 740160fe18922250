/*
 * Stores custom report templates as XML files under the report template directory and tracks each
 * one as a row in tb_ReportCustomTemplate, keeping file and row in step. All methods share one
 * SqlConnection and one SqlCommand made in the constructor. Each method opens the connection
 * itself and closes it in a finally block, so a method that opens it must not run while it is
 * already open. GetTemplate feeds the copy, delete and export paths. The XmlDocument overload of
 * SaveNewTemplate is the common write path for new, copied and imported templates, and copy and
 * import also recreate each unit's saved query under the acting user. Export writes templates and
 * their queries into one XML file that ImportTemplate reads back, and further methods list
 * templates and map them to subscriptions.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Xml;
using System.Text;
using System.Xml.Schema;
using System.IO;
using log4net;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Services;
using System.Collections.Generic;
using Microsoft.Win32;
using AlmeZo.TMCM.Utilities.WebUtilities;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    #region Custom template manage window
    public class TemplateWrapper
    {
        private static readonly log4net.ILog m_logger = log4net.LogManager.GetLogger(typeof(TemplateWrapper));

        /// <summary>
        /// Single connection shared by every method; each one opens it and closes it again, so it
        /// is closed between calls, and opening it while already open makes SqlConnection throw.
        /// </summary>
        private SqlConnection m_Conn;
        /// <summary>
        /// Single command bound to m_Conn in the constructor and reused by most methods, which
        /// overwrite CommandText and clear Parameters before adding their own.
        /// </summary>
        private SqlCommand m_Scmd;
        /// <summary>
        /// Absolute template directory; stored relative locations are appended to it with no
        /// separator added, so the full paths rely on this value ending in one.
        /// </summary>
        private string strPhPath;
        /// <summary>
        /// Subfolder, relative to strPhPath, that new template files and the export file go into;
        /// the database stores locations in this relative form, e.g. Custom\&lt;ID&gt;.xml.
        /// </summary>
        private string strTmpPath;
        private IConnectionString m_ConnStr;
        /// <summary>
        /// Owner GUID used only to filter the template list in GenCustomTemplateList; set from the
        /// user by the second constructor or through UserGuid.
        /// </summary>
        private string m_userGuid;
        /// <summary>
        /// Acting user handed to the menu permission check; stays null when the first constructor
        /// is used.
        /// </summary>
        private TMCM_MembershipUser m_User;
        private string m_Msg = string.Empty;
        
        /// <summary>
        /// Builds the wrapper without a user, so m_User and UserGuid stay null until UserGuid is
        /// set; the import, export, copy and delete methods take the user GUID as an argument
        /// instead.
        /// </summary>
        public TemplateWrapper(IConnectionString ConnString) {
            m_ConnStr = ConnString;
            m_Conn = new SqlConnection();
            m_Conn.ConnectionString = m_ConnStr.GetConnectionString();
            m_Scmd = new SqlCommand();
            m_Scmd.Connection = m_Conn;
            GetStoredFolder();
        }

        /// <summary>
        /// Same setup as the first constructor, but it also keeps the user for permission checks;
        /// user must not be null because its UserGuid is read here.
        /// </summary>
        public TemplateWrapper(IConnectionString ConnString, TMCM_MembershipUser user) {
            m_User = user;
            m_ConnStr = ConnString;
            m_Conn = new SqlConnection();
            m_Conn.ConnectionString = m_ConnStr.GetConnectionString();
            m_Scmd = new SqlCommand();
            m_Scmd.Connection = m_Conn;
            m_userGuid = m_User.UserGuid;
            GetStoredFolder();
        }

        /// <summary>
        /// Sets both folder fields; each constructor calls it, and calling it again re-reads the
        /// template directory from ReportUtility.
        /// </summary>
        public void GetStoredFolder()
        {
            strTmpPath = @"Custom\";
            strPhPath = ReportUtility.GetTemplateDirectory();
        }

        #region ' Properties '
        /// <summary>
        /// Report connection
        /// </summary>
        public SqlConnection Connection
        {
            get { return m_Conn; }
            // Replacing the connection does not rebind m_Scmd, which keeps the connection given to
            // it in the constructor, while the methods open and close m_Conn.
            set { m_Conn = value; }
        }

        /// <summary>
        /// Connection string for report to connect DB's
        /// </summary>
        public string ConnectionString
        {
            get { return m_Conn.ConnectionString; }
            // Changes the string on the shared connection, so it affects every later call;
            // SqlConnection only accepts a new string while the connection is closed.
            set { m_Conn.ConnectionString = value; }
        }

        /// <summary>
        /// SQL command text
        /// </summary>
        public string SqlCommandText
        {
            get { return m_Scmd.CommandText; }
            // Every query method assigns its own CommandText, so a value set here is replaced by
            // the next call.
            set { m_Scmd.CommandText = value; }
        }

        /// <summary>
        /// SQL command instance
        /// </summary>
        public SqlCommand Command
        {
            get { return m_Scmd; }
            set { m_Scmd = value; }
        }
        public string UserGuid
        {
            get { return m_userGuid; }
            set { m_userGuid = value; }
        }
        #endregion ' End of [ Properties ] '

        #region ' Functions '

        /// <summary>
        /// Loads one template by ID: reads its row, parses the XML file at the stored relative
        /// location, then fills FileLocation and the creator fields from the row. When no row
        /// matches, a Template from the parameterless constructor comes back rather than null.
        /// </summary>
        public Template GetTemplate(string tempid)
        {
            Template atempl = new Template();

            try {
                m_Scmd.CommandText = "SELECT * FROM tb_ReportCustomTemplate Where RPT_TemplateID = @tmpId";
                // Clears parameters left on the shared command by an earlier method before adding
                // this one.
                m_Scmd.Parameters.Clear();
                m_Scmd.Parameters.Add(
                    "@tmpId", SqlDbType.Char, 36).Value = tempid;
                m_Conn.Open();
                using (SqlDataReader nReader = m_Scmd.ExecuteReader())
                {
                    if (nReader.Read() && nReader.HasRows) {
                        string location = String.Empty;
                        // Columns are read by position, with 3 holding the relative file location.
                        // A NULL column gives DBNull, whose ToString is empty, so GetString is
                        // only called on a real value.
                        if (nReader[3].ToString() != String.Empty) {
                            location = nReader.GetString(3);
                        }

                        // Revised template when loading one custom template
                        if (location.Length > 0)
                        {
                            // The template object comes wholly from the file at strPhPath +
                            // location, e.g. strPhPath + Custom\<ID>.xml; FileLocation keeps the
                            // relative form so DeleteTemplate can rebuild the path.
                            TemplateQuery aTQuery = new TemplateQuery(strPhPath + location);
                            atempl = aTQuery.GetTemplateObject();
                            atempl.FileLocation = location;
                        }
                        if (nReader[4].ToString() != String.Empty)
                        {
                            atempl.Creator = nReader.GetString(4);
                        }
                        if (nReader[4].ToString() != String.Empty) {
                            atempl.Modifier = nReader.GetString(4);
                        }
                    }

                }
            } catch(Exception ex) {
                // Any failure, including a missing or malformed template file, is rethrown with
                // the ID and the original as inner exception.
                throw new Exception(string.Format("Cannot get template instance, ID={0}", tempid), ex);
            } finally {
                // Runs even after an exception, which lets callers open the shared connection
                // again right after this call.
                m_Conn.Close();
            }

            return atempl;
        }

        /// <summary>
        /// Renumbers unit priorities on the object, which the ref caller also sees, before
        /// serialising it and saving it through the XmlDocument overload.
        /// </summary>
        public bool SaveNewTemplate(ref Template aTemplate, string creator, string modifier )
        {
            aTemplate.ResetUnitPriority();
            XmlDocument tCreateDoc = new XmlDocument();
            // No resolver, so DTDs and external entities in the template XML are not fetched while
            // loading.
            tCreateDoc.XmlResolver = null;
            tCreateDoc.LoadXml(aTemplate.XmlDoc);
            return SaveNewTemplate(tCreateDoc, aTemplate.Title, aTemplate.Description, creator, modifier);
        }

        /// <summary>
        /// Writes the XML to a new file named after a fresh ID, then inserts the row through
        /// sp_RPT_InsertCustomTemplate; returns true only when the insert reports a positive
        /// affected-row count. The new ID is not returned to the caller.
        /// </summary>
        public bool SaveNewTemplate(XmlDocument template, string name, string description, string creator, string modifier)
        {
            int nRetV = 0;
            // Uppercase 36-character GUID used both as the template ID and as the file name, so
            // the row and the file share one key.
            string tmpid = System.Guid.NewGuid().ToString().ToUpper();
            string file = strTmpPath + tmpid + ".xml";        // relative to Template folder
            // The file write happens before the try, so an IO failure here throws straight to the
            // caller with no DB row made and no file to clean up.
            template.Save(strPhPath + file);                  // write template file    
            try
            {
                m_Conn.Open();
                m_Scmd.Parameters.Clear();
                m_Scmd.CommandText = "exec sp_RPT_InsertCustomTemplate @tmpId, @name , @description, @location, @creator, @modifier";
                m_Scmd.Parameters.Add("@tmpId", SqlDbType.VarChar, 36).Value = tmpid;
                m_Scmd.Parameters.Add("@name", SqlDbType.NVarChar, 256).Value = name;
                m_Scmd.Parameters.Add("@description", SqlDbType.NVarChar, 256).Value = description;
                m_Scmd.Parameters.Add("@location", SqlDbType.NVarChar, 256).Value = file;
                m_Scmd.Parameters.Add("@creator", SqlDbType.NVarChar, 256).Value = creator;
                m_Scmd.Parameters.Add("@modifier", SqlDbType.NVarChar, 256).Value = modifier;
                nRetV = m_Scmd.ExecuteNonQuery();
            }
            catch (SqlException ye){
                // delete the template if update db failed.
                try
                {
                	// A failed insert must not leave a file with no row, so the file is deleted
                	// before the SQL error is reported; if that deletion fails, the IO error is
                	// reported instead.
                	if(File.Exists(strPhPath + file))
                	{
                    	File.Delete(strPhPath + file);
                    }
                }
                catch (IOException xe){
                    throw new ReportTemplateException("{Insert new template, DB operation failed but cannot delete existing file.}" + xe.Message);
                }
                
                throw new ReportTemplateException("{Insert new template, DB operation failed. }" + ye.Message);
            }
            finally
            {
            	if(m_Conn != null){
                	m_Conn.Close();
            	}
            }
            if (nRetV > 0) return true;
            return false; //save operation not success
        }


        /// <summary>
        /// there is no function use nowadays, but won't remove it to keep best agility in the future
        /// </summary>
        /// <param name="aTemplate"></param>
        /// <param name="templateId"></param>
        /// <param name="creator"></param>
        /// <returns></returns>
        public bool UpdateTemplate(ref Template aTemplate, string templateId, string creator)
        {
            aTemplate.ResetUnitPriority();
            XmlDocument tCreateDoc = new XmlDocument();
            tCreateDoc.XmlResolver = null;
            tCreateDoc.LoadXml(aTemplate.XmlDoc);
            // The creator argument is passed on as the modifier written by the update procedure.
            return UpdateTemplate(tCreateDoc, aTemplate.Title, aTemplate.Description, templateId, creator);
        }

		/// <summary>
		/// Overwrites an existing template in place: looks up its relative file location, rewrites
		/// that file, then updates name, description and modifier in the DB. If no row or no
		/// location is found, nothing is written and false is returned.
		/// </summary>
		public bool UpdateTemplate(XmlDocument template, string name, string description, string templateId, string modifier)
		{
            string strLocation = "";
            int nRetV = 0;
            try {
                m_Scmd.Parameters.Clear();
                m_Scmd.CommandText = "Select RPT_TemplateLocation from tb_ReportCustomTemplate  Where RPT_TemplateID = @tmpId ";
                m_Scmd.Parameters.Add("@tmpId", SqlDbType.VarChar, 36).Value = templateId; 
                m_Conn.Open();
                SqlDataReader aReader = m_Scmd.ExecuteReader();
                if (aReader.HasRows && aReader.Read()) {
                    strLocation = aReader[0].ToString();
                }
                // The reader is closed before the next command runs on this connection, which
                // cannot run a command while a reader is open unless MARS is enabled.
                aReader.Close();

                // Should not fail, which depends on the template saved into file system
                if (strLocation != null && strLocation.Length > 0)
                {
                    // Same file path as before, so the template's ID and stored location stay
                    // unchanged.
                    strLocation = strPhPath + strLocation;
                    template.Save(strLocation);
                    m_Scmd.Parameters.Clear();
                    m_Scmd.CommandText = "exec sp_RPT_UpdatetCustomTemplate @tmpId, @name, @description, @modifier";
                    m_Scmd.Parameters.Add("@name", SqlDbType.NVarChar, 256).Value = name;
                    m_Scmd.Parameters.Add("@description", SqlDbType.NVarChar, 256).Value = description;                                        
                    m_Scmd.Parameters.Add("@tmpId", SqlDbType.VarChar, 36).Value = templateId;
                    // Parameters bind by name, so adding them in an order different from the EXEC
                    // text does not matter.
                    m_Scmd.Parameters.Add("@modifier", SqlDbType.VarChar, 36).Value = modifier;

                    nRetV = m_Scmd.ExecuteNonQuery();
                }
            } catch (SqlException sqlE) {
                // Only SQL and XML errors are wrapped, keeping just their messages; other
                // exceptions, such as IO errors from Save, pass through unchanged, and the finally
                // still closes the connection.
                throw new ReportUtilityException("{Update template DB record}: " + sqlE.Message);
            } catch (XmlException xmlE) {
                throw new ReportUtilityException("{Update template, writing XML}: " + xmlE.Message);
            } finally {
                m_Conn.Close();
            }

            if (nRetV > 0) return true;
            return false; // not success
		}

        /// <summary>
        /// When importing the template, make sure the template import successfully, needn't to consider whether save normally.
        /// 
        /// * 'Upload'function needn't to consider the permission for the template
        /// </summary>
        /// <param name="FileContent"></param>
        /// <returns></returns>
        public bool ImportTemplate( string userGuid,string username, Stream FileContent, string strModifierName )
        {
            // Imports templates from an export file: each child of the root holds one template,
            // whose non-static units get their saved queries recreated under userGuid before it is
            // stored under a free copy name. Returns false on the first failure, and templates
            // saved in earlier iterations remain.
            XmlDocument importDoc = new XmlDocument();
            importDoc.XmlResolver = null;
            // Loading is outside the try, so malformed input throws to the caller instead of
            // returning false.
            importDoc.Load(FileContent);
            // The root's children are the numbered wrappers written by ExportReportTemplate, e.g.
            // <Export><_1>...</_1><_2>...</_2></Export>, so FirstChild must be the Export element.
            XmlNodeList xTemplates = importDoc.FirstChild.ChildNodes;   // <Export> => _i

            try {
                foreach (XmlNode eachTemplate in xTemplates) // _i
                {
                    Template aTemplate = new Template();
                    ContentUnit aCUnit = new ContentUnit();

                    // A wrapper's InnerXml is the Template element itself, which is parsed back
                    // into an object.
                    TemplateQuery aTQuery = new TemplateQuery(new StringReader(eachTemplate.InnerXml));
                    aTemplate = aTQuery.GetTemplateObject();

                    // XML unit nodes and template units are paired by position: node n matches
                    // GetUnitAt(n + 1), as units are numbered from 1, so for the second node n is
                    // 1 and unit 2 is read.
                    XmlNodeList xUnits = eachTemplate.SelectNodes("Template/Contents/ContentUnit");
                    int n = 0;
                    foreach (XmlNode eachUnit in xUnits)
                    {
                        aCUnit = aTemplate.GetUnitAt(n + 1);
                        if( aCUnit.MyType != ContentType.StaticText) // We do not support static text for now
                        {
                            AdHocQuery.QueryDocWrapper savedQuery = new AdHocQuery.QueryDocWrapper();
                            XmlElement nCustomElement = (XmlElement)eachUnit.SelectSingleNode("tb_CustomViews");
                            savedQuery.ViewID = nCustomElement.GetAttribute("CV_BasedViewID");
                            savedQuery.Name = nCustomElement.GetAttribute("CV_Name");
                            // Missing or unknown attribute values make Enum.Parse or
                            // Convert.ToBoolean throw, and a unit without tb_CustomViews throws on
                            // the null element; the outer catch turns each of these into false.
                            savedQuery.ViewType = (AdHocQuery.ViewType)Enum.Parse(typeof(AdHocQuery.ViewType), nCustomElement.GetAttribute("CV_ViewType"));
                            savedQuery.OnlyCALLEDORSelected = Convert.ToBoolean(nCustomElement.GetAttribute("CV_TMCMOnly"));
                            // The exported view ID is dropped and the importing user is set as
                            // owner before the query is stored again.
                            savedQuery.Guid = string.Empty;
                            savedQuery.UserGuid = userGuid;

                            foreach (XmlNode eachCriteria in eachUnit.SelectNodes("tb_CustomCriteria"))
                            {
                                AdHocQuery.Criterion nCriterion = new AdHocQuery.Criterion();
                                XmlElement aElement = (XmlElement)eachCriteria;
                                nCriterion.Guid = aElement.GetAttribute("CC_ID");
                                nCriterion.FieldId = aElement.GetAttribute("CC_FieldID");
                                nCriterion.OperatorID = aElement.GetAttribute("CC_OperatorID");
                                nCriterion.__Value = aElement.GetAttribute("CC_Value");
                                nCriterion.FieldType = aElement.GetAttribute("CC_ValueType");
                                nCriterion.CriterionType = aElement.GetAttribute("CC_Type");
                                nCriterion.MatchCondition = aElement.GetAttribute("CC_MatchCondition");
                                savedQuery.AddCriterion(nCriterion);
                            }
                            // The ID returned by CreateSavedQueryDoc replaces the unit's old view
                            // reference, and the unit is written back at the same position.
                            aCUnit.CustomViewID = AdHocQuery.AdHocQuery.CreateSavedQueryDoc(savedQuery, ResourceACLType.Report, m_ConnStr);
                            aCUnit.CreatorGuid = userGuid;
                            aTemplate.SetUnitAt(n + 1, aCUnit);
                        }
                        n++;
                    }

                    // Revise the upload template name.
                    string strTempName = GetNewTemplateName("UploadTemplate", aTemplate.Title);
                    // The stored title is always a candidate from GetNewTemplateName's copy
                    // patterns, even when the original title is unused; the first argument there
                    // only labels log messages.
                    aTemplate.Title = strTempName;
                    // An empty name means the name lookup hit a SQL error.
                    if (aTemplate.Title == string.Empty)
                    {
                        m_logger.Debug(string.Format("Error on ImportTemplate ID, Cannot retrive new name."));
                        return false;
                    }

                    XmlDocument strXmlDoc = new XmlDocument();
                    strXmlDoc.XmlResolver = null;
                    strXmlDoc.LoadXml(aTemplate.XmlDoc);
                    if (!SaveNewTemplate(strXmlDoc, aTemplate.Title, aTemplate.Description, username, strModifierName))
                    {
                        m_logger.Debug(string.Format("Error on ImportTemplate ID, Cannot save new Templates."));
                        // Deletes the views created for this template, so a template that was not
                        // saved leaves no saved queries owned by the importer.
                        RemoveCustomViews(userGuid, aTemplate, m_ConnStr);
                        return false;
                    }
                }
            } catch (Exception e) {
                // Any exception ends the import with false after logging; views and templates
                // already stored are kept.
                m_logger.Error(string.Format("Cannot Import template , ID:{0}", e.Message));
                return false;
            } finally {
                m_Conn.Close();
            }
            return true;
        }

        /// <summary>
        /// export report template in xml format, all the related custom queries
        /// </summary>
        /// <param name="userGuid"></param>
        /// <param name="templateIdList"></param>
        /// <param name="m_ConnStrReader"></param>
        /// <returns></returns>
        public string ExportReportTemplate( string userGuid,string[] templateIdList, IConnectionString m_ConnStrReader )
        {
            // Writes every selected template, with the saved query behind each unit, into one file
            // Custom\ExportedTemplate.xml under the template directory and returns its path; every
            // export reuses this same file.
            string strLocation = strPhPath + strTmpPath + "ExportedTemplate.xml"; // refernce to Temp folder
            
            // Create doc for export. <Export><_\d></_\d></Export>
            XmlDocument exDoc = new XmlDocument();
            exDoc.XmlResolver = null;
            XmlElement aElement = exDoc.CreateElement("Export");

            // Stored on the root; an empty string is the fallback when the Language value is
            // absent.
            string language = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS", "Language", "");
            aElement.SetAttribute("Language", language);
            
            exDoc.AppendChild(aElement);
                        
            // Deleted up front so a previous export is never returned; if the export below fails,
            // the returned path may point to no file.
            if (new FileInfo(strLocation).Exists) File.Delete(strLocation);

            try
            {
                for (int i = 0; i < templateIdList.Length; i++)
                {
                    // Entries equal to selectall are skipped; others hold the template ID before
                    // the first ';', so 'ID;rest' exports template ID.
                    if (templateIdList[i] != "selectall")
                    {
                        string[] param = templateIdList[i].Split(';');
                        Template aTemplate = GetTemplate(param[0]);
                        XmlDocument tmpDoc = new XmlDocument();
                        tmpDoc.XmlResolver = null;
                        tmpDoc.LoadXml(aTemplate.XmlDoc);
                        XmlNodeList xUnits = tmpDoc.SelectNodes("Template/Contents/ContentUnit");
                        
                        // Units and XML ContentUnit nodes are paired by index, unit j + 1 with
                        // node j, the same pairing ImportTemplate uses when reading back.
                        for (int j = 0; j < aTemplate.UnitCount; j++)
                        {
                            ContentUnit aCUnit = aTemplate.GetUnitAt(j + 1);

                            if (aCUnit.MyType != ContentType.StaticText)
                            {
                                // Loads the untranslated form of the unit's saved query; a unit
                                // whose query comes back null is exported without query data.
                                AdHocQuery.QueryDocWrapper aQuery = AdHocQuery.AdHocQuery.LoadUntranslatedSavedQueryDoc(userGuid, aCUnit.CustomViewID, m_ConnStrReader);
                                XmlNode xUnit = xUnits[j];
                                if (xUnit != null && aQuery != null)
                                {
                                    // These attribute names are the ones ImportTemplate reads, so
                                    // both sides must change together.
                                    XmlElement cusViewEle = tmpDoc.CreateElement("tb_CustomViews");
                                    cusViewEle.SetAttribute("CV_ID", aQuery.Guid);
                                    cusViewEle.SetAttribute("CV_UserGuid", aQuery.UserGuid);
                                    cusViewEle.SetAttribute("CV_BasedViewID", aQuery.ViewID);
                                    cusViewEle.SetAttribute("CV_Name", aQuery.Name);
                                    cusViewEle.SetAttribute("CV_ViewType", aQuery.ViewType.ToString());
                                    cusViewEle.SetAttribute("CV_TMCMOnly", aQuery.OnlyCALLEDORSelected.ToString());
                                    xUnit.AppendChild(cusViewEle);

                                    foreach (AdHocQuery.Criterion aCriterion in aQuery.WhereClause)
                                    {
                                        XmlElement cusCrnEle = tmpDoc.CreateElement("tb_CustomCriteria");
                                        cusCrnEle.SetAttribute("CC_ID", aCriterion.Guid);
                                        cusCrnEle.SetAttribute("CC_CustomViewID", aQuery.Guid);
                                        cusCrnEle.SetAttribute("CC_FieldID", aCriterion.FieldId);
                                        cusCrnEle.SetAttribute("CC_OperatorID", aCriterion.OperatorID);
                                        cusCrnEle.SetAttribute("CC_Value", aCriterion.__Value);
                                        cusCrnEle.SetAttribute("CC_ValueType", aCriterion.FieldType);
                                        cusCrnEle.SetAttribute("CC_Type", aCriterion.CriterionType);
                                        cusCrnEle.SetAttribute("CC_MatchCondition", aCriterion.MatchCondition);
                                        xUnit.AppendChild(cusCrnEle);
                                    }
                                }
                            }
                        }
                        // Wrapper names follow the position in templateIdList, not a count of
                        // exported templates: with ['selectall', 'A', 'B'] the wrappers are _2 and
                        // _3.
                        XmlNode nEle = exDoc.CreateNode(XmlNodeType.Element, "_" + (i + 1).ToString(), "");
                        nEle.InnerXml = tmpDoc.InnerXml;    // <_1>..<Template>..</Template>..</_1>
                        exDoc.FirstChild.AppendChild(nEle); // <export>.                 .</export>
                    }
                }
                exDoc.Save(strLocation);
            }
            catch (Exception e)
            {
                // Errors are only logged and the path is returned anyway, so the return value does
                // not show whether the file was written.
                m_logger.Error(string.Format("Error on Export Template , ID:{0}", e.Message));
            }
            finally
            {
                m_Conn.Close();
            }
            return strLocation;
        }

        /// <summary>
        /// copy report template directly: tb_reportcustomtemplate
        /// 
        /// * No permission control on 'save as'function
        /// </summary>
        /// <param name="userGuid"></param>
        /// <param name="templateId"></param>
        /// <param name="m_ConnStrReader"></param>
        /// <param name="strModifierName"></param>
        /// <param name="newTemplateName"></param>
        /// <returns></returns>
        public bool CopyTemplate(string userGuid,string username, string templateId, IConnectionString m_ConnStrReader, string strModifierName, out string newTemplateName)
        {
            string tmpid = System.Guid.NewGuid().ToString().ToUpper();
            newTemplateName = string.Empty;

            // Copies a template: each non-static unit whose query loads gets a fresh copy of that
            // query owned by userGuid, then the template is saved as a new file and row under a
            // free copy name. If saving reports no row, the new views are deleted and false is
            // returned.
            Template atempl = GetTemplate(templateId);
            List<string> createdViewIds = new List<string>();


            for (int j = 0; j < atempl.UnitCount; j++)
            {
                // write new views
                ContentUnit aCUnit = atempl.GetUnitAt(j + 1);

                if (aCUnit.MyType != ContentType.StaticText)
                {
                    // When the query cannot be loaded, the unit keeps its original view ID, so the
                    // copy refers to the same view as the source.
                    AdHocQuery.QueryDocWrapper aQuery = AdHocQuery.AdHocQuery.LoadUntranslatedSavedQueryDoc(userGuid, aCUnit.CustomViewID, m_ConnStrReader);
                    if (aQuery != null)
                    {
                        // The cleared Guid and the new owner go to CreateSavedQueryDoc, whose
                        // returned ID replaces the unit's reference and is recorded so it can be
                        // deleted later.
                        aQuery.Guid = string.Empty;
                        aQuery.UserGuid = userGuid;
                        aCUnit.CustomViewID = AdHocQuery.AdHocQuery.CreateSavedQueryDoc(aQuery, ResourceACLType.Report, m_ConnStrReader);
                        createdViewIds.Add(aCUnit.CustomViewID);
                        aCUnit.CreatorGuid = userGuid;
                        atempl.SetUnitAt(j + 1, aCUnit);
                    }
                }
            }

            // Check the dulplicated name
            try
            {
                // The source ID only labels log messages in GetNewTemplateName; an empty result
                // means a SQL error there.
                newTemplateName = GetNewTemplateName(templateId, atempl.Title);
                atempl.Title = newTemplateName;
                if (atempl.Title == string.Empty)
                {
                    m_logger.Debug(string.Format("Error on ConyTemplate ID={0}, Cannot tetrive new name", templateId));
                    return false;
                }                
                                

                XmlDocument strXmlDoc = new XmlDocument();
                strXmlDoc.XmlResolver = null;
                strXmlDoc.LoadXml(atempl.XmlDoc);
                bool bResult = SaveNewTemplate(strXmlDoc, atempl.Title, atempl.Description, username, strModifierName);
                if (bResult)
                {
                    return bResult;
                }
                else
                {
                    // Deletes the views created above, so a failed save leaves no copied queries
                    // behind.
                    foreach (string viewId in createdViewIds)
                    {
                        AdHocQuery.CustomViewTable.DeleteCustomViewByGuid(userGuid, viewId, ResourceACLType.Report, m_ConnStrReader);
                    }
                    return bResult;
                }
            } catch (Exception e) {
                // Errors from naming or saving are rethrown with the source ID; errors from
                // creating the views above occur before this try and pass through unwrapped.
                throw new Exception(string.Format("Cannot copy template, ID={0}", templateId), e);
            } finally {
                m_Conn.Close();
            }            
        }

        /// <summary>
        /// Remove related custom views.
        /// </summary>
        /// <param name="aTemp"></param>
        private void RemoveCustomViews( string userGuid, Template aTemp, IConnectionString m_ConnStrReader ) {
            // Deletes the saved query of every non-static unit, using each unit's current
            // CustomViewID.
            for (int i = 0; i < aTemp.UnitCount; i++) {
                ContentUnit aCUnit = aTemp.GetUnitAt(i+1);
                if (aCUnit.MyType != ContentType.StaticText) {
                    m_logger.Debug(string.Format("Remove unused custome view ID = {0}", aCUnit.CustomViewID));
                    AdHocQuery.CustomViewTable.DeleteCustomViewByGuid(userGuid, aCUnit.CustomViewID, ResourceACLType.Report, m_ConnStrReader);
                }
            }
        }

        /// <summary>
        /// Find available unused copied template name
        /// 
        /// ex.Copy of SELECT.
        ///    2 copies of SELECT.
        /// </summary>
        /// <param name="oldname"></param>
        /// <returns></returns>
        private string GetNewTemplateName( string templateId, string oldname )
        {
            // Finds the first unused copy name by counting rows with each candidate name:
            // candidate 0 is CopyOf1 with the old name, and candidate n is CopyOf2 with n and the
            // old name, giving CopyOf1(name), CopyOf2(1, name), CopyOf2(2, name) and so on. It
            // opens the shared connection itself, so it must be called while the connection is
            // closed.
            string strTempName = string.Empty;
            try
            {
                m_Conn.Open();
                int n = 0;
                while (true)
                {
                    if (n == 0)
                    {
                        strTempName = string.Format(UtilityRes.CopyOf1, oldname);
                    }
                    else
                    {
                        strTempName = string.Format(UtilityRes.CopyOf2, n.ToString(), oldname);
                    }
                    m_Scmd.Parameters.Clear();
                    m_Scmd.CommandText = " Select count(*) from tb_ReportCustomTemplate Where RPT_TemplateName=@tmpName";
                    m_Scmd.Parameters.Add("@tmpName", SqlDbType.NVarChar, 256).Value = strTempName;
                    using (SqlDataReader nReader = m_Scmd.ExecuteReader())
                    {
                        int existed = 0;
                        if (nReader.HasRows && nReader.Read()) {
                            existed = nReader.GetInt32(0);
                            nReader.Close();
                        }

                        // A count of zero ends the loop; n has no upper bound.
                        if (existed == 0) break;

                        n++;
                    }
                }
            }
            catch (SqlException ye)
            {
                // SQL errors give an empty name, which both callers treat as failure.
                m_logger.Error(string.Format("Error on annot get new template name ID={0}", templateId), ye);
                return string.Empty;
            }
            finally
            {
                m_Conn.Close();
            }

            return strTempName;
        }


        /// <summary>
        /// Delete specific template
        /// </summary>
        /// <returns></returns>
        public bool DeleteTemplate(string userGuid, string templateId, IConnectionString m_ConnStrReader, out string tempName)
        {
            // Deletes the template's row, then its saved queries and its file; returns true only
            // if a row was deleted, though the cleanup runs even when no row matched. tempName
            // receives the template's title.
            int nRetV = 0;
            try {
                tempName = string.Empty;
                // GetTemplate opens and closes the connection itself, so it must run before the
                // connection is opened here.
                Template atempl = this.GetTemplate(templateId);
                tempName = atempl.Title;
                m_Conn.Open();
                
                StringBuilder deleteCmdText = new StringBuilder();
                deleteCmdText.Append("Delete from tb_ReportCustomTemplate ");
                deleteCmdText.Append(" Where RPT_TemplateID = @tmpId ");
                // A separate command on the same open connection, so the text and parameters of
                // m_Scmd are left as they were.
                using (SqlCommand tmpCmd = new SqlCommand(deleteCmdText.ToString(), m_Conn))
                {
                    tmpCmd.Parameters.Add("@tmpId", SqlDbType.VarChar, 36).Value = templateId;
                
                    nRetV = tmpCmd.ExecuteNonQuery();
                
                    // Delete query doc before deleting template
                    try {
                        // View deletion uses the unit IDs read by GetTemplate before the row was
                        // deleted.
                        RemoveCustomViews(userGuid, atempl, m_ConnStrReader); // For now, we do not need to have custom queries in untranslated format
                        m_logger.Debug(string.Format("Delete Template ID={0} file at {1}", templateId, strPhPath + atempl.FileLocation));

                        // An empty location means there is no file to delete; File.Delete does not
                        // throw for a missing file, but a missing directory raises
                        // DirectoryNotFoundException, which is wrapped below.
                        if (atempl.FileLocation.Length > 0) // Delete when only relative path is available
                        {
                            File.Delete(strPhPath + atempl.FileLocation);
                        }

                    } catch( DirectoryNotFoundException ex) {
                        throw new ReportUtilityException(string.Format("Error!! Cannot delete Template ID={0} file at {1}. ", templateId, strPhPath + atempl.FileLocation)+ex.Message);
                    }
                }
            } catch(SqlException sqlex) {
                throw new ReportUtilityException(string.Format("Error!! Cannot delete template ID={0} record in DB. ", templateId)+sqlex.Message);
            } finally {
                m_Conn.Close();
            }

            if (nRetV > 0) return true;
            return false;
        }

        public XmlWriter myXmlWriter(string filename)
        {
            // The caller owns the returned writer and must close it; a null encoding makes
            // XmlTextWriter write UTF-8.
            XmlTextWriter writer = new XmlTextWriter(filename, null);
            writer.Formatting = Formatting.Indented;
            return writer;
        }

        // generate xml string that list all available templates
        public void GenCustomTemplateList(ref XmlDocument xDoc)
        {
            try
            {
                // Fills xDoc with a version 5.0 TemplateSet holding one Template element with name
                // and ID per template, sorted by name. On SQL or XML errors xDoc gets an empty
                // TemplateSet instead, and other exceptions propagate.
                m_Conn.Open();
                m_Scmd.CommandText = "Select RPT_TemplateID, RPT_TemplateName from tb_ReportCustomTemplate RCT WITH(NOLOCK) ";
                // Only a permission result of 1 restricts the list; any other value lists every
                // template.
                var userMenuPermission = new PermissionControlService(m_Conn.ConnectionString).GetMenuPemission(new List<string>(){"4040", "4050"}, m_User);
                if (userMenuPermission == 1)
                {
                    // Restricted users see templates whose creator account matches UserGuid, plus
                    // those whose creator is 'System'; the LEFT JOIN keeps 'System' rows that have
                    // no matching account. Each text fragment carries its own trailing space so
                    // the joined SQL stays valid.
                    m_Scmd.CommandText += "LEFT JOIN tb_Account acc ON RCT.RPT_Creator = acc.ID WHERE acc.Guid=@userGuid OR RPT_Creator = 'System' ";
                    m_Scmd.Parameters.Clear();
                    m_Scmd.Parameters.Add("@userGuid", SqlDbType.NVarChar, 256).Value = UserGuid ?? string.Empty;
                }
                
                m_Scmd.CommandText += "order by RPT_TemplateName ASC ";
                using (SqlDataReader aReader = m_Scmd.ExecuteReader())
                {
                    StringBuilder strXml = new StringBuilder();
                    strXml.AppendLine("<TemplateSet version=\"5.0\">");
                    while (aReader.HasRows && aReader.Read()) {
                        // The name passes through ReviseXMLInput before it goes into the
                        // attribute; the ID is inserted as read.
                        strXml.Append("<Template name=\"" + ReportUtility.ReviseXMLInput(aReader.GetString(1)) +"\" ");
                        strXml.AppendLine(" ID=\"" + aReader.GetString(0) + "\" />");
                    }
                    strXml.Append("</TemplateSet>");
                    xDoc.LoadXml(strXml.ToString());
                }
            }
            catch (SqlException sqlEx)
            {
                xDoc.LoadXml("<TemplateSet version=\"5.0\"></TemplateSet>");
                m_logger.Error("SQL error occurs!! Cannot get all custom of templates", sqlEx);
            }
            catch (XmlException xmlEx)
            {
                xDoc.LoadXml("<TemplateSet version=\"5.0\"></TemplateSet>");
                m_logger.Error("XML format error!! Cannot load list of custom templates", xmlEx);
            }
            finally {
            	if(m_Conn != null){
                	m_Conn.Close();
            	}
            }
        }

        // for subscription: the function is available to singular template now
        public string GetCustomTemplateBySubscription(string subid)
        {
            // Returns the subscription's template IDs joined by commas, e.g. rows A and B give A,B
            // and no rows give an empty string. The connection is opened before the try, so a
            // failure to open throws to the caller.
            m_Conn.Open();

            m_Scmd.Parameters.Clear();
            m_Scmd.CommandText = "select RPT_TemplateID from tb_ReportSubscriptionToTemplates  where RPT_SubscriptionID = @subid";
            m_Scmd.Parameters.Add("@subid", SqlDbType.Char, 36).Value = subid;
            
            StringBuilder resultIDs = new StringBuilder("");
            try {
                DataTable dt = new DataTable();
                using (SqlDataAdapter sda = new SqlDataAdapter(m_Scmd))
                {
                    sda.Fill(dt);
                    for (int i = 0; i < dt.Rows.Count; i++) {
                        resultIDs.Append(dt.Rows[i][0].ToString()+",");
                    }
                }
            } catch(Exception e) {
                m_logger.Error(string.Format("Cannot get list of templates, subscription ID={0}",subid), e);
            } finally {
                // Closes only if still open; errors above are only logged, so the string built so
                // far is returned.
                if (m_Conn.State == ConnectionState.Open) 
                    m_Conn.Close();
            }
            return resultIDs.ToString().TrimEnd(',');
        }

        /// <summary>
        /// Replaces all template mappings of a subscription in one transaction: deletes the old
        /// ones, then inserts one row per comma-separated ID. On any failure the transaction is
        /// disposed uncommitted, which rolls it back, and the error is rethrown wrapped.
        /// </summary>
        public bool UpdateTemplateMap(string subid, string tmpids)
        {
            int mCount = 0;
            try {
                m_Conn.Open();

                m_Scmd.Parameters.Clear();
                m_Scmd.Parameters.Clear();
                using (SqlTransaction tran = m_Conn.BeginTransaction())
                {
                    // The shared command must be enlisted in the transaction before it can run on
                    // a connection with a pending local transaction.
                    m_Scmd.Transaction = tran;
                    m_Scmd.CommandText = "exec sp_RPT_DeleteMappingBySub @subid";
                    m_Scmd.Parameters.Add("@subid", SqlDbType.Char, 36).Value = subid;
                    mCount = m_Scmd.ExecuteNonQuery();

                    m_Scmd.CommandText = "exec sp_RPT_InsertSubTmpMapping @subid, @tmpid";
                    // Split keeps empty entries: 'A,B' inserts two rows, while an empty string
                    // still inserts one row with an empty ID.
                    string[] tmpidArray = tmpids.Split(',');
                    for (int i = 0; i < tmpidArray.Length; i++)
                    {
                        m_Scmd.Parameters.Clear();
                        m_Scmd.Parameters.Add("@subid", SqlDbType.Char, 36).Value = subid;
                        m_Scmd.Parameters.Add("@tmpid", SqlDbType.Char, 36).Value = tmpidArray[i];
                        mCount += m_Scmd.ExecuteNonQuery();
                    }

                    tran.Commit();
                }
            } catch (Exception e) {
                throw new Exception(string.Format("Cannot update mapping between template and subscription, subscription ID={0}", subid), e);
            } finally {
                if (m_Conn.State == ConnectionState.Open) 
                    m_Conn.Close();
            }
            // mCount adds the delete count to every insert count; only a negative total gives
            // false.
            if (mCount < 0)
                return false;
            else 
                return true;
        }
        #endregion
    }
    #endregion
}
