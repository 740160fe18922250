/*
 * Builds and parses the XML parameter document that the report wizard sends to the server, and
 * tracks which report templates are selected. TemplateParamWrapper holds report-level settings
 * plus a dictionary of ParamItem objects keyed by template ID. Each ParamItem renders its own P
 * elements through GetInnerXml and also builds a flat "name:value;" string. SetSelectedItem fills
 * the dictionary from a profile query for 3.0 templates or from the report init files for 2.5
 * templates, while SetTemplateParam rebuilds it from a stored document through ReadGroup.
 * GetTemplateParam first pushes the wrapper's IP range and group settings into every item and then
 * writes the whole document, so those wrapper values must be set before it is called.
 */
using System;
using System.Xml;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Web.Security.AntiXss;
using log4net;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    /// <summary>
    /// Param Item inside one Template Param Wrapper, such as: 
    /// '<Group> .. </Group>'
    /// </summary>
    public class ParamItem
    {
        /// <summary>
        /// Template ID, taken from the group's TypeID parameter in ReadGroup; the wrapper also
        /// stores this item under this ID as its key.
        /// </summary>
        public string ID;
        public string Title;
        /// <summary>
        /// English title; when it is non-empty, Template30Parameters reports it instead of Title.
        /// </summary>
        public string enTitle;
        public bool HasGroup; // ID_GROUP_PERIOD
        public bool HasTopN;     // ID_TOP_N
        /// <summary>
        /// Input ID that the user picks a group value with: the item ID plus "_TOP_N" or
        /// "_GROUP_PERIOD", as ReadGroup sets it. SetGroupValue strips that suffix again to find
        /// the item.
        /// </summary>
        public string GroupKey;
        /// <summary>
        /// Shared by the group period and top N options: GetInnerXml writes it as ID_Group when
        /// HasGroup is set and as ID_TOP_N when HasTopN is set.
        /// </summary>
        public string GroupValue;
        /// <summary>
        /// When set, GetInnerXml writes IPEnd and IPFrom, with each part padded to three digits.
        /// </summary>
        public bool HasIP;
        public string IPFrom;
        public string IPEnd;
        /// <summary>
        /// Report file path, written as this item's own RPTFilePathName parameter.
        /// </summary>
        public string Filepath;
        public bool HasGroupImportant; // ID_GROUP_IMPORTANT
        public bool HasGroupType; // ID_GROUP_TYPE
        /// <summary>
        /// Written as ID_GROUP_IMPORTANT only when HasGroupImportant is set; GetTemplateParam
        /// overwrites it with the wrapper's value before rendering.
        /// </summary>
        public string GroupImportant;
        public string GroupType;

        /// <summary>
        /// Holds the flat string from the most recent GetInnerXml call. It is current only after
        /// that method has run, which is why TemplateParameters calls it first.
        /// </summary>
        private string m_TemplateParameters = string.Empty;

        /// <summary>
        /// Parameters whose names no typed field handles. They are written after the fixed ones,
        /// and a repeated name replaces the earlier value through AddToOther.
        /// </summary>
        private Dictionary <string/*tag name*/,string/*value*/> Others;
        public ParamItem()
        {
            Others = new Dictionary<string,string>();
        }
        
        private string ReformatIP(string input)
        {
            // In DB each IP number is consisted of 3 digits, so add 0 before them
            string[] splittedString = input.Split('.');
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < splittedString.Length; i++)
            {
                int j = 3 - splittedString[i].Length;
                for (int x = 0; x < j; x++)
                {
                    result.Append("0");
                }
                result.Append(splittedString[i] + ".");
            }

            // Each part was appended with a trailing dot; trimming removes the dot after the last
            // part.
            return result.ToString().TrimEnd('.');
        }
        
        private string ReviseIP(string input)
        {
            string[] splittedString = input.Split('.');
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < splittedString.Length; i++)
            {
                int j=3-splittedString[i].Length;
                for (int x=0;x<j;x++)
                {
                    result.Append("0");
                }
                result.Append(splittedString[i] + ".");
            }

            return result.ToString().TrimEnd('.');
        }


        public string TemplateParameters
        {
            get
            {
                GetInnerXml();
                return m_TemplateParameters;
            }
        }

        /// <summary>
        /// Rebuilds the P elements on every read, so field changes show up without an explicit
        /// refresh.
        /// </summary>
        public string InnerXml
        {
            get { return GetInnerXml(); }
        }

        
        /// <summary>
        /// Builds the item's P elements and, alongside them, the flat string kept in
        /// m_TemplateParameters. Optional parameters come first in a fixed order: group important,
        /// group type, group period, top N, then IP end and IP from. NextPage, RPTFilePathName and
        /// SubReportTitle follow in the XML only, and then every entry of Others. XML attribute
        /// values are encoded with AntiXssEncoder.XmlEncode, while the flat string holds the raw
        /// values.
        /// </summary>
        private string GetInnerXml()
        {
            StringBuilder buffer = new StringBuilder();
            StringBuilder templateParameters = new StringBuilder();
            if (HasGroupImportant)
            {
                buffer.Append(string.Format("<P Name=\"ID_GROUP_IMPORTANT\" Value=\"{0}\"></P>",AntiXssEncoder.XmlEncode(GroupImportant)));
                templateParameters.Append(string.Format("ID_GROUP_IMPORTANT:{0};",GroupImportant));
            }
            if (HasGroupType)
            {
                buffer.Append(string.Format("<P Name=\"ID_GROUP_TYPE\" Value=\"{0}\"></P>", AntiXssEncoder.XmlEncode(this.GroupType)));
                templateParameters.Append(string.Format("ID_GROUP_TYPE:{0};", this.GroupType));

            }
            if (HasGroup)
            {
                buffer.Append(string.Format("<P Name=\"ID_Group\" Value=\"{0}\"></P>",AntiXssEncoder.XmlEncode(GroupValue)));
                templateParameters.Append(string.Format("ID_Group:{0};", GroupValue));
            }
            if (HasTopN)
            {
                // Top N reuses GroupValue, the same field that the group period writes under
                // ID_Group.
                buffer.Append(string.Format("<P Name=\"ID_TOP_N\" Value=\"{0}\"></P>",AntiXssEncoder.XmlEncode(GroupValue)));
                templateParameters.Append(string.Format("ID_TOP_N:{0};", GroupValue));
            }
            if (HasIP)
            {
                // IP values are padded here, the inverse of the zero stripping the wrapper applies
                // when reading.
                buffer.Append(string.Format("<P Name=\"IPEnd\" Value=\"{0}\"></P>",AntiXssEncoder.XmlEncode(ReviseIP(IPEnd))));
                templateParameters.Append(string.Format("IPEnd:{0};", ReviseIP(IPEnd)));
                buffer.Append(string.Format("<P Name=\"IPFrom\" Value=\"{0}\"></P>",AntiXssEncoder.XmlEncode(ReviseIP(IPFrom))));
                templateParameters.Append(string.Format("IPFrom:{0};", ReviseIP(IPFrom)));
            }
            buffer.Append(string.Format("<P Name=\"NextPage\" Value=\"1\"></P>"));
            buffer.Append(string.Format("<P Name=\"RPTFilePathName\" Value=\"{0}\"></P>",AntiXssEncoder.XmlEncode(Filepath)));
            buffer.Append(string.Format("<P Name=\"SubReportTitle\" Value=\"{0}\"></P>",AntiXssEncoder.XmlEncode(Title)));
            if (Others.Count > 0)
            {
                foreach (string tag in Others.Keys)
                {
                    // Names are encoded as well as values, since Others keys come from parsed
                    // documents or from AddToOther callers.
                    buffer.Append(string.Format("<P Name=\"{0}\" Value=\"{1}\"></P>",AntiXssEncoder.XmlEncode(tag),AntiXssEncoder.XmlEncode(Others[tag])));
                    templateParameters.Append(string.Format("{0}:{1};", tag, Others[tag]));

                }
            }

            // Cached so that TemplateParameters can return it after this call.
            m_TemplateParameters = templateParameters.ToString();

            return buffer.ToString();
        }

        /// <summary>
        /// Inserts or replaces, so calling it twice with the same key keeps only the last value.
        /// </summary>
        public void AddToOther(string key, string value)
        {
            if (Others.ContainsKey(key))
            {
                Others[key] = value;
            }
            else
            {
                Others.Add(key, value);
            }
        }
        /// <summary>
        /// Returns the live dictionary, not a copy; GetTemplateIDandParamsMap copies it before
        /// handing it out.
        /// </summary>
        public Dictionary<string, string> GetOthers()
        {
            return this.Others;
        }
    }

    /// <summary>
    /// parameters used by client when querying data from server side
    /// </summary>
    public class TemplateParamWrapper
    {
        private ILog m_Log = LogManager.GetLogger(typeof(TemplateParamWrapper));
        /// <summary>
        /// System configuration, read in the default constructor to get the endpoint top N
        /// override.
        /// </summary>
        private SystemConfigurationXmlWrapper m_SysConfig = new SystemConfigurationXmlWrapper();
        /// <summary>
        /// Configured top N value for ID_CTD_N_ENDPOINT; when it is non-empty it replaces the
        /// user's or the stored value in SetGroupValue and ReadGroup. Only the default constructor
        /// loads it, so with the two-argument constructor it stays empty and the override is off.
        /// </summary>
        private string m_ID_CTD_N_ENDPOINT_TOP_N = string.Empty;
        /// <summary>
        /// Previous 2.5 template ID, kept so SetSelectedItem can tell whether the selection
        /// changed.
        /// </summary>
        private string m_OldTemplate25Name = string.Empty;
        private string strNotificationSubject = string.Empty;
        private string strNotificationBody = string.Empty;
        /// <summary>
        /// Wrapper-wide IP range. GetTemplateParam copies it into every item, replacing the values
        /// ReadGroup stored there.
        /// </summary>
        private string ipFrom = string.Empty;
        private string ipTo = string.Empty;
        /// <summary>
        /// Onetime period choice; GetTemplateParam uses it only when frequency is
        /// ScheduleType.Onetime.
        /// </summary>
        public OnetimePeriodType frequencyOption = OnetimePeriodType.Custom;
        /// <summary>
        /// Schedule frequency and period; GetTemplateParam combines them into the issue date range
        /// for scheduled reports.
        /// </summary>
        public Shared.TirggerFrequency scheduleTriggerFrequency = Shared.TirggerFrequency.Daily;
        public Shared.TirggerPeriod scheduleTriggerPeriod = Shared.TirggerPeriod.One;
        public int FrequencyEveryX = 1; //Defalut value : 1 day.

        /// <summary>
        /// Wrapper-level values. GetTemplateParam copies them into every item, and SetTemplateParam
        /// fills them from the groups' P nodes.
        /// </summary>
        private string GroupImportant = string.Empty;
        private string GroupType = string.Empty;

        /// <summary>
        /// The default constructor leaves query null; SetSelectedItem and ReadGroup fetch it from
        /// ReportUtility on first use.
        /// </summary>
        public TemplateParamWrapper()
        {
            this.m_SysConfig.LoadFromFile("");
            this.m_ID_CTD_N_ENDPOINT_TOP_N = this.m_SysConfig.GetValueByParameterName("m_ID_CTD_N_ENDPOINT_TOP_N").Trim();
            this.m_Log.DebugFormat("__TemplateParamWrapper__:TemplateParamWrapper>> m_ID_CTD_N_ENDPOINT_TOP_N = {0}", m_ID_CTD_N_ENDPOINT_TOP_N);
            items = new Dictionary<string, ParamItem>();
            // Sets strFilePath, the base folder that every report and init file path below is
            // built on.
            GetStortedFolder();
        }

        /// <summary>
        /// Uses a profile query built from the given paths instead of the shared one, and skips the
        /// configuration lookup.
        /// </summary>
        public TemplateParamWrapper(string dirpath, string profilepath)
        {
            query = new TemplateProfileQuery(dirpath, profilepath);
            items = new Dictionary<string, ParamItem>();
            GetStortedFolder();
        }

		/// <summary>
		/// Selected template ID. For 2.5 templates SetSelectedItem compares it with the new
		/// selection, and GetTemplateParam writes it as ID_REPORT_TEMPLATE_ID.
		/// </summary>
		string template_ID;
		public string TemplateID{
			get{return template_ID;}
			set{template_ID = value;}
		}

        /// <summary>
        /// Currently selected items keyed by template ID; SetSelectedItem and ReadGroup rebuild it.
        /// </summary>
        Dictionary<string, ParamItem> items;
        
        /// <summary>
        /// newly added
        /// </summary>
        Dictionary<string, ParamItem> newItems;
        

        TemplateProfileQuery query;
        /// <summary>
        /// Written as the DateTo parameter and read back from it.
        /// </summary>
        public string DataTo;
        public string DestinationType; // such as report read, send to email
        public string ExportFormatType; //export file type, such as WORD, TXT
        public string Description;
        public string Title;
        public string IsUsingCalendarDay;
        public string IssueUser;
        public string IssueUserGUID;        
        /// <summary>
        /// Report file path written as the document-level RPTFilePathName. SetSelectedItem sets it
        /// according to the template version, and SetTemplateParam restores it.
        /// </summary>
        string rptFilePathName;
        public string TemplateName;
        public string Template25BIFName;
        /// <summary>
        /// True after SetSelectedItem picks a non-empty 2.5 template that differs from the previous
        /// one.
        /// </summary>
        public bool ChangeTemplate25Flag = false;
        string strExportPath;
        string strFilePath;
        /// <summary>
        /// Onetime or scheduled; decides which period fields GetTemplateParam maps to a date range.
        /// </summary>
        public ScheduleType frequency;
        
        /// <summary>
        /// Replaces the selection for the given template version. For 3.0 the comma-separated IDs
        /// are loaded through query, and the report file depends on a configuration switch. For 2.5
        /// the single ID is looked up in the report init files to get the report path, name and BIF
        /// name. In every case items is emptied first, and for 2.5 it stays empty.
        /// </summary>
        public void SetSelectedItem(TemplateVersion ver, string seletionList)
        {
			if (query == null) {
                query = ReportUtility.GetTemplateProfileQuery();
			}
            
            //saves a copy of previous items
            newItems = new Dictionary<string, ParamItem>(items);
            
            //clears items
            items.Clear();

            if (ver == TemplateVersion.CM30)
            {
                SystemConfigurationXmlWrapper rpt = new SystemConfigurationXmlWrapper();
                rpt.LoadFromFile("");
                // A value of "0" selects the RDLC main report; any other value selects the Crystal
                // Reports file.
                if (rpt.GetValueByParameterName("m_MSReportSwitchBackToCrystalReport") == "0")
                {
                    rptFilePathName = strFilePath + "Reports\\MainReport.rdlc";
                }
                else
                {
                    rptFilePathName = strFilePath + "Reports\\MainReport.rpt";
                }
                Set30TemplateList(seletionList);
            }
            else if (ver == TemplateVersion.CM25)
            {
                // The current ID is remembered as the old one only when it is set; otherwise the
                // previous old name is kept for the comparison below.
                if (!string.IsNullOrEmpty(template_ID))
                {
                    this.m_OldTemplate25Name = template_ID;
                    this.m_Log.DebugFormat("__{0}__: {1} >> old template name = {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, this.m_OldTemplate25Name);
                }
                // With old name "A", selection "B" sets the flag, while selection "A" or an empty
                // selection clears it.
                if (!string.IsNullOrEmpty(seletionList) && this.m_OldTemplate25Name != seletionList)
                {
                    this.m_Log.DebugFormat("__{0}__: {1} >> new template name = {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, seletionList);
                    ChangeTemplate25Flag = true;
                }
                else
                {
                    ChangeTemplate25Flag = false;
                }
                template_ID = seletionList;
                // An empty selection leaves the path, name and BIF name unchanged.
                if (template_ID != string.Empty)
                {
                    string xmlFilePath = strFilePath + "Reports\\ReportInitFile.xml";
                    ReportInitWrapper ReportTemplateInfo = new ReportInitWrapper(xmlFilePath);
                    ReportItemPair rp = ReportTemplateInfo.GetItemByID(template_ID);
                    // Report paths in the init file are relative to strFilePath.
                    rptFilePathName = strFilePath + rp.Path;
                    TemplateName = rp.Name;
                    
                    string initBIFfile = strFilePath + "Reports\\ReportInitFile.bif.xml";
                    // Without a separate BIF init file, the BIF name is looked up in the main init
                    // file instead.
                    if (!File.Exists(initBIFfile))
                    {
                        initBIFfile = xmlFilePath;
                    }

                    this.m_Log.DebugFormat("__{0}__: {1} >> initBIFfile = {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, initBIFfile);

                    ReportInitWrapper initBIF = new ReportInitWrapper(initBIFfile);
                    ReportItemPair rpBIF = initBIF.GetItemByID(template_ID);
                    Template25BIFName = rpBIF.Name.Trim();
                    this.m_Log.DebugFormat("__{0}__: {1} >> Template25BIFName = {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, Template25BIFName);
                }
            }
        }
        
        /// <summary>
        /// generate Group params
        /// </summary>
        /// <param name="selectedList"></param>
        private void Set30TemplateList(string selections)
        {
            //copy previous records first
            Dictionary<string,ParamItem> oldIdx = new Dictionary<string,ParamItem>(newItems);

            //clear all records
            newItems.Clear();

            // On entry newItems holds the previous selection, copied into oldIdx, and it is
            // refilled with only the IDs absent from that copy. Previous A,B and selections "B,C"
            // give items B,C and newItems C. A list that repeats an ID makes Dictionary.Add throw
            // ArgumentException.
            string[] selectedIDs = selections.Split(',');
            for (int i = 0; i < selectedIDs.Length; i++)
            {
                this.m_Log.DebugFormat("__{0}__: {1} >> list name = {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, selectedIDs[i]);
                // Each item comes from query rather than from the previous selection's dictionary,
                // so values set on an old item are not carried over here.
                ParamItem item = query.GetParamItemByID(selectedIDs[i]);
                items.Add(selectedIDs[i], item);
                //compare
                if (!oldIdx.ContainsKey(selectedIDs[i]))
                {
                    newItems.Add(selectedIDs[i], item);
                }
            }

            //print
            foreach (KeyValuePair<string,ParamItem> t in newItems)
            {
                this.m_Log.DebugFormat("__{0}__: {1} >> item name = {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, t.Key);
            }
        }

        /// <summary>
        /// Get template param for 3.0 version. Returns a list of tuples that contains 
        /// 1. id, 2. title and 3. parameters
        /// </summary>
        public List<Tuple<string, string, string>> Template30Parameters
        {
            get
            {
                // The title part is enTitle when non-empty, otherwise Title; the parameter part is
                // rebuilt from the item's current fields on every read.
                List<Tuple<string, string, string>> ret = new List<Tuple<string, string, string>>();
                foreach (string key in items.Keys)
                {
                    this.m_Log.DebugFormat("__{0}__: {1} >> id = {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, key);
                    ret.Add(new Tuple<string, string, string>(key, string.IsNullOrEmpty(items[key].enTitle) ? items[key].Title : items[key].enTitle, items[key].TemplateParameters));
                }

                return ret;
            }
        }

        /// <summary>
        /// Get item id list
        /// </summary>
        public List<string> SelectedItemIDs
        {
            get
            {
                // Returns a new list, so callers can change it without affecting the selection.
                List<string> ret = new List<string>();
                foreach (string key in items.Keys)
                {
                    this.m_Log.DebugFormat("__{0}__: {1} >> id = {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, key);
                    ret.Add(key);
                }

                return ret;
            }
        }

        /// <summary>
        /// Get new items id list
        /// </summary>
        public List<string> NewSelectedItemIDs
        {
            get
            {
                // newItems is assigned only in SetSelectedItem, so reading this property before
                // that call fails on a null dictionary.
                List<string> ret = new List<string>();
                foreach (string key in newItems.Keys)
                {
                    this.m_Log.DebugFormat("__{0}__: {1} >> new id = {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, key);
                    ret.Add(key);
                }

                return ret;
            }
        }

        /// <summary>
        /// Return: [ID_] such as "ID_CTD_botnet_host_name",thus we know which elements don't need groupValue
        /// </summary>
        /// <returns></returns>
        public List<string> GroupValueNeededList()
        {
            // GroupKey is the user-facing input ID, such as "ID_X_TOP_N", which SetGroupValue
            // later accepts; items with neither option are left out.
            List<string> ret = new List<string>();
            foreach (string key in items.Keys)
            {
                if (items[key].HasGroup || items[key].HasTopN)
                {
                    ret.Add(items[key].GroupKey);
                }
            }

            return ret;
        }

        /// <summary>
        /// Return Dictionary<key,value>?
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetGroupValueWithKey()
        {
            // Maps each group or top N input ID to its current value. Group important and group
            // type are stored once under fixed keys, taking the first item in enumeration order
            // that has them. Two items with the same GroupKey would make Add throw.
            Dictionary<string, string> ret = new Dictionary<string, string>();
            foreach (string key in items.Keys)
            {
                if (items[key].HasGroup || items[key].HasTopN)
                {
                    ret.Add(items[key].GroupKey, items[key].GroupValue);
                }
                if (items[key].HasGroupImportant && !ret.ContainsKey("ID_OVL_N_MostInfected_GROUP_IMPORTANT"))
                {
                    ret.Add("ID_OVL_N_MostInfected_GROUP_IMPORTANT", items[key].GroupImportant);
                }
                if (items[key].HasGroupType && !ret.ContainsKey("ID_OVL_N_MostInfected_GROUP_TYPE"))
                {
                    ret.Add("ID_OVL_N_MostInfected_GROUP_TYPE", items[key].GroupType);
                }
            }

            return ret;
        }

        public void SetGroupValue(string id, string value)
        {
            // Strips the suffix to get the item key: "ID_X_GROUP_PERIOD" gives "ID_X", and
            // "ID_CTD_N_ENDPOINT_TOP_N" gives "ID_CTD_N_ENDPOINT". An id containing neither suffix
            // makes IndexOf return -1 and Substring throw, and a key missing from items throws
            // KeyNotFoundException.
            string key = string.Empty;
            if (id.Contains("_GROUP_PERIOD"))
            {
                key = id.Substring(0, id.IndexOf("_GROUP_PERIOD"));
            }
            else
            {
                key = id.Substring(0, id.IndexOf("_TOP_N"));
            }

            this.m_Log.DebugFormat("__TemplateParamWrapper__:SetGroupValue>>id={0}", id);
            this.m_Log.DebugFormat("__TemplateParamWrapper__:SetGroupValue>>value={0}", value);
            this.m_Log.DebugFormat("__TemplateParamWrapper__:SetGroupValue>>key={0}", key);
            this.m_Log.DebugFormat("__TemplateParamWrapper__:SetGroupValue>>m_ID_CTD_N_ENDPOINT_TOP_N={0}", this.m_ID_CTD_N_ENDPOINT_TOP_N);

            // When the configured endpoint top N value is set, it replaces the caller's value.
            // Only the stripped key is compared, so the group period suffix is covered as well.
            if (key == "ID_CTD_N_ENDPOINT" && !string.IsNullOrEmpty(this.m_ID_CTD_N_ENDPOINT_TOP_N))
            {
                items[key].GroupValue = this.m_ID_CTD_N_ENDPOINT_TOP_N;
            }
            else
            {
                items[key].GroupValue = value;
            }
            
            this.m_Log.DebugFormat("__TemplateParamWrapper__:SetGroupValue>>items[key].GroupValue={0}", items[key].GroupValue);
        }
        /// <summary>
        /// Accessors for the wrapper-level group values that GetTemplateParam pushes into each
        /// item.
        /// </summary>
        public string _GroupImportant
        {
            get { return this.GroupImportant; }
            set { this.GroupImportant = value; }
        }
        public string _GroupType
        {
            get { return this.GroupType; }
            set { this.GroupType = value; }
        }
        /// <summary>
        /// Written as ID_RPT_NotificationSubject and restored by SetTemplateParam.
        /// </summary>
        public string MailSubject
        {
            get { return this.strNotificationSubject; }
            set { this.strNotificationSubject = value; }
        }

        public string MailBody
        {
            get { return this.strNotificationBody; }
            set { this.strNotificationBody = value; }
        }

        public string RPTFilePathName
        {
            get { return this.rptFilePathName; }
            set { this.rptFilePathName = value; }
        }
        /// <summary>
        /// get template param
        /// </summary>
        /// <returns></returns>
        public string GetTemplateParam()
        {
            // Builds the full document: one Group element per item, numbered from 1 through its
            // Type attribute in enumeration order, followed by the report-level P elements.
            // SetTemplateParam and ReadGroup parse this same layout back. Each item's InnerXml is
            // built fresh twice, once for the log and once for the output.
            StringBuilder buffer=new StringBuilder();
            buffer.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" ?> ");
            buffer.Append("<Document DstID=\"NULL\" SrcID=\"NULL\" DstType=\"NULL\" SrcType=\"NULL\" Version=\"NULL\">");
            buffer.Append("<MSG Type=\"NULL\">");
            int i = 1;
            foreach (string key in items.Keys)
            {
                this.m_Log.DebugFormat("__TemplateParamWrapper__:GetTemplateParam>> id = {0}", key);
                // Every item receives the same wrapper IP range, whatever ReadGroup stored on it;
                // the range appears in the output only for items whose HasIP is set.
                items[key].IPFrom = IPFrom;
                items[key].IPEnd = IPTo;
                // These copies happen before InnerXml is built, so the XML in this call carries
                // the wrapper's current GroupImportant and GroupType.
                items[key].GroupImportant = GroupImportant;
                items[key].GroupType = this.GroupType;
                buffer.Append("<Group Type=\""+i.ToString()+"\">");
                buffer.Append("<P Name=\"TypeID\" Value=\"" + AntiXssEncoder.XmlEncode(key) + "\"></P>");
                this.m_Log.DebugFormat("__TemplateParamWrapper__:GetTemplateParam>> items[id].InnerXml = {0}", items[key].InnerXml);
                buffer.Append(items[key].InnerXml);
                buffer.Append("</Group>");
                i++;
            }
            // Maps the schedule to the date range written as ID_RPT_IssueDateInX. For scheduled
            // reports, daily periods One to Six map to one to six days and weekly periods One and
            // Two map to one or two weeks. Monthly always maps to one month, and anything else
            // falls back to CustomRange. Weekly with period Two, for example, gives TwoWeeks.
            Shared.QueryCriteriaTimeRange qctime;
            if(frequency!=ScheduleType.Onetime)
            {
                if(scheduleTriggerFrequency==Shared.TirggerFrequency.Daily)
                {
                    switch (scheduleTriggerPeriod)
                    {
                        case Shared.TirggerPeriod.One:
                            qctime = Shared.QueryCriteriaTimeRange.OneDay;
                            break;
                        case Shared.TirggerPeriod.Two:
                            qctime = Shared.QueryCriteriaTimeRange.TwoDays;
                            break;
                        case Shared.TirggerPeriod.Three:
                            qctime = Shared.QueryCriteriaTimeRange.ThreeDays;
                            break;
                        case Shared.TirggerPeriod.Four:
                            qctime = Shared.QueryCriteriaTimeRange.FourDays;
                            break;
                        case Shared.TirggerPeriod.Five:
                            qctime = Shared.QueryCriteriaTimeRange.FiveDays;
                            break;
                        case Shared.TirggerPeriod.Six:
                            qctime = Shared.QueryCriteriaTimeRange.SixDays;
                            break;
                        default:
                            qctime = Shared.QueryCriteriaTimeRange.CustomRange;
                            break;
                    }
                }
                else if(scheduleTriggerFrequency==Shared.TirggerFrequency.Weekly)
                {
                    if(scheduleTriggerPeriod==Shared.TirggerPeriod.One)
                    {
                        qctime = Shared.QueryCriteriaTimeRange.OneWeek;
                    }
                    else if(scheduleTriggerPeriod==Shared.TirggerPeriod.Two)
                    {
                        qctime = Shared.QueryCriteriaTimeRange.TwoWeeks;
                    }
                    else
                    {
                        qctime = Shared.QueryCriteriaTimeRange.CustomRange;
                    }
                }
                else if (scheduleTriggerFrequency == Shared.TirggerFrequency.Monthly)
                {
                    qctime = Shared.QueryCriteriaTimeRange.OneMonth;
                }
                else
                {
                    qctime = Shared.QueryCriteriaTimeRange.CustomRange;
                }
            }
            else
            {
                // Onetime choices are mapped separately: AMonth maps to ThirtyDays rather than
                // OneMonth, and FullHours maps to OneDay.
                switch (frequencyOption)
                {
                    case OnetimePeriodType.FullHours:
                        qctime = Shared.QueryCriteriaTimeRange.OneDay;
                        break;
                    case OnetimePeriodType.Today:
                        qctime = Shared.QueryCriteriaTimeRange.Today;
                        break;
                    case OnetimePeriodType.AWeek:
                        qctime = Shared.QueryCriteriaTimeRange.OneWeek;
                        break;
                    case OnetimePeriodType.TwoWeeks:
                        qctime = Shared.QueryCriteriaTimeRange.TwoWeeks;
                        break;
                    case OnetimePeriodType.AMonth:
                        qctime = Shared.QueryCriteriaTimeRange.ThirtyDays;
                        break;
                    default:
                        qctime = Shared.QueryCriteriaTimeRange.CustomRange;
                        break;
                }
            }

            // The DataTo field is written under the name DateTo, the same name SetTemplateParam
            // reads it back from.
            buffer.Append("<P Name=\"DateTo\" Value=\"" + AntiXssEncoder.XmlEncode(DataTo) + "\"></P>");
            buffer.Append("<P Name=\"ID_DestinationType\" Value=\"" + AntiXssEncoder.XmlEncode(DestinationType) + "\"></P>");
            buffer.Append("<P Name=\"ID_ExportFormatType\" Value=\"" + AntiXssEncoder.XmlEncode(ExportFormatType) + "\"></P>");
            buffer.Append("<P Name=\"ID_REPORT_DESCRIPTION\" Value=\"" + AntiXssEncoder.XmlEncode(Description) + "\"></P>");
            buffer.Append("<P Name=\"ID_REPORT_TEMPLATE_ID\" Value=\"" + AntiXssEncoder.XmlEncode(template_ID) + "\"></P>");
            buffer.Append("<P Name=\"ID_REPORT_TITLE\" Value=\"" + AntiXssEncoder.XmlEncode(Title) + "\"></P>");
            buffer.Append("<P Name=\"ID_RPT_IsUsingCalendarDay\" Value=\"" + AntiXssEncoder.XmlEncode(IsUsingCalendarDay) + "\"></P>");
            buffer.Append("<P Name=\"ID_RPT_IssueUser\" Value=\"" + AntiXssEncoder.XmlEncode(IssueUser) + "\"></P>");
            buffer.Append("<P Name=\"ID_RPT_IssueUserGUID\" Value=\"" + AntiXssEncoder.XmlEncode(IssueUserGUID) + "\"></P>");
            buffer.Append("<P Name=\"RPTFilePathName\" Value=\"" + AntiXssEncoder.XmlEncode(rptFilePathName) + "\"></P>");
            buffer.Append("<P Name=\"ID_RPT_NotificationSubject\" Value=\"" + AntiXssEncoder.XmlEncode(strNotificationSubject) + "\"></P>");
            buffer.Append("<P Name=\"ID_RPT_NotificationBody\" Value=\"" + AntiXssEncoder.XmlEncode(strNotificationBody) + "\"></P>");
            // The range is written as its integer enum value, not as its name.
            buffer.Append("<P Name=\"ID_RPT_IssueDateInX\" Value=\"" + (int)qctime + "\"></P>");
            buffer.Append("</MSG>");
            buffer.Append("</Document>");
            this.m_Log.DebugFormat("__TemplateParamWrapper__GetTemplateParam>> sb = {0}", buffer.ToString());
            return buffer.ToString();
        }

        public string GetTemplateNameList()
        {
            // Returns an HTML list such as "1. TitleA<br/>2. TitleB<br/>", numbered in enumeration
            // order; it is empty when nothing is selected.
            StringBuilder ret = new StringBuilder();
            if (items.Count>0)
            {
                int i = 1;
                foreach (string key in items.Keys)
                {
                    ret.Append(i.ToString() + ". " + items[key].Title + "<br/>");
                    i++;
                }
            }
            return ret.ToString();
        }

        public void SetTemplateParam(string inputxml)
        {
            // Restores the wrapper from a document in the layout GetTemplateParam writes.
            // ReadGroup runs first and rebuilds items. Report-level P nodes then set the matching
            // fields, skipping unknown names, and finally the group P nodes supply the
            // wrapper-level group important and group type. Every P node needs Name and Value
            // attributes, since a missing attribute yields null and the access throws.
            XmlDocument doc = new XmlDocument();
            // With no resolver, external resources referenced by the input are not fetched during
            // loading.
            doc.XmlResolver = null;
            doc.LoadXml(inputxml);
            ReadGroup(ref doc);
            
            // read report setting area
            string XPath = "Document/MSG/P";
            // Document/MSG/P matches only direct children of MSG, so the per-group P nodes are not
            // seen here.
            XmlNodeList allNode = doc.SelectNodes(XPath);
            for (int i = 0; i < allNode.Count; i++)
            {
                switch (allNode[i].Attributes["Name"].Value)
                {
                    case "DateTo":
                        DataTo = allNode[i].Attributes["Value"].Value;
                        break;
                    case "ID_DestinationType":
                        DestinationType = allNode[i].Attributes["Value"].Value;
                        break;
                    case "ID_ExportFormatType":
                        ExportFormatType = allNode[i].Attributes["Value"].Value;
                        break;
                    case "ID_REPORT_DESCRIPTION":
                        Description = allNode[i].Attributes["Value"].Value;
                        break;
                    case "ID_REPORT_TEMPLATE_ID":
                        template_ID = allNode[i].Attributes["Value"].Value;
                        break;
                    case "ID_REPORT_TITLE":
                        Title = allNode[i].Attributes["Value"].Value;
                        break;
                    case "ID_RPT_IsUsingCalendarDay":
                        IsUsingCalendarDay = allNode[i].Attributes["Value"].Value;
                        break;
                    case "ID_RPT_IssueUser":
                        IssueUser = allNode[i].Attributes["Value"].Value;
                        break;
                    case "ID_RPT_IssueUserGUID":
                        IssueUserGUID = allNode[i].Attributes["Value"].Value;
                        break;
                    case "RPTFilePathName":
                        rptFilePathName = allNode[i].Attributes["Value"].Value;
                        break;
                    case "ID_RPT_NotificationSubject":
                        this.strNotificationSubject = allNode[i].Attributes["Value"].Value;
                        break;
                    case "ID_RPT_NotificationBody":
                        this.strNotificationBody = allNode[i].Attributes["Value"].Value;
                        break;
                    default:
                        break;
                }
            }
            // When several groups carry these parameters, the last one read wins.
            XPath = "Document/MSG/Group/P";
            allNode = doc.SelectNodes(XPath);
            for (int i = 0; i < allNode.Count; i++)
            {
                switch (allNode[i].Attributes["Name"].Value)
                {
                    case "ID_GROUP_IMPORTANT":
                        GroupImportant = allNode[i].Attributes["Value"].Value;
                        break;
                    case "ID_GROUP_TYPE":
                        this.GroupType = allNode[i].Attributes["Value"].Value;
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// read group information
        /// </summary>
        /// <param name="doc"></param>
        private void ReadGroup(ref XmlDocument doc)
        {
            // Rebuilds items from the Group elements, creating one ParamItem per group keyed by
            // its TypeID. Known names fill typed fields and set the matching Has flag. Any other
            // name goes into Others, which GetInnerXml writes back. IP values are stored with
            // their leading zeros stripped.
            this.m_Log.Debug("__TemplateParamWrapper__:ReadGroup>> Enter Function");
			if (query == null) {
                query = ReportUtility.GetTemplateProfileQuery();
			}
            // Previous items are dropped, so nothing from an earlier selection survives.
            items.Clear();
            string XPath = "Document/MSG/Group";
            XmlNodeList allNode = doc.SelectNodes(XPath);
            for (int i = 0; i < allNode.Count; i++)
            {
                ParamItem item=new ParamItem();
                for (int j = 0; j < allNode[i].ChildNodes.Count; j++)
                {
                    XmlNode node = allNode[i].ChildNodes[j];
                    // Every child is expected to be an element with Name and Value attributes.
                    switch (node.Attributes["Name"].Value)
                    {
                        case "SubReportTitle":
                            item.Title = node.Attributes["Value"].Value;
                            break;
                        case "RPTFilePathName":
                            item.Filepath = node.Attributes["Value"].Value;
                            break;
                        case "ID_Group":
                            item.HasGroup = true;
                            item.GroupValue = node.Attributes["Value"].Value;
                            break;
                        case "ID_TOP_N":
                            item.HasTopN = true;
                            item.GroupValue = node.Attributes["Value"].Value;
                            break;
                        case "ID_GROUP_IMPORTANT":
                            item.HasGroupImportant = true;
                            item.GroupImportant = node.Attributes["Value"].Value;
                            break;
                        case "ID_GROUP_TYPE":
                            item.HasGroupType = true;
                            item.GroupType = node.Attributes["Value"].Value;
                            break;
                        case "IPFrom":
                            item.HasIP = true;
                            item.IPFrom = ReviseIP(node.Attributes["Value"].Value);
                            break;
                        case "IPEnd":
                            item.HasIP = true;
                            item.IPEnd = ReviseIP(node.Attributes["Value"].Value);
                            break;
                        case "TypeID":
                            item.ID = node.Attributes["Value"].Value;
                            this.m_Log.DebugFormat("__TemplateParamWrapper__:ReadGroup>> item.ID = {0}", item.ID);
                            break;
                        default:
                            item.AddToOther(node.Attributes["Name"].Value, node.Attributes["Value"].Value);
                            break;
                    }
                }
                this.m_Log.DebugFormat("__TemplateParamWrapper__:ReadGroup>> item.Title = {0}", item.Title);
                this.m_Log.DebugFormat("__TemplateParamWrapper__:ReadGroup>> item.ID = {0}", item.ID);
                // Top N takes precedence, so a group with both ID_TOP_N and ID_Group gets the
                // _TOP_N key. ID "ID_CTD_N_ENDPOINT" gives GroupKey "ID_CTD_N_ENDPOINT_TOP_N",
                // which SetGroupValue maps back to the same ID.
                if (item.HasTopN)
                {
                    this.m_Log.Debug("__TemplateParamWrapper__:ReadGroup>> Attribute Name is ID_TOP_N");
                    // With the config override set, the read value is replaced by the configured
                    // value, as SetGroupValue does.
                    if (item.ID == "ID_CTD_N_ENDPOINT" && !string.IsNullOrEmpty(m_ID_CTD_N_ENDPOINT_TOP_N))
                    {
                        this.m_Log.Debug("__TemplateParamWrapper__:ReadGroup>> Type ID is ID_CTD_N_ENDPOINT");
                        item.GroupValue = m_ID_CTD_N_ENDPOINT_TOP_N;
                    }
                    this.m_Log.DebugFormat("__TemplateParamWrapper__:ReadGroup>> item.GroupValue= {0}", item.GroupValue);
                    item.GroupKey = item.ID + "_TOP_N";
                }
                else if (item.HasGroup)
                {
                    item.GroupKey = item.ID + "_GROUP_PERIOD";
                }
                
                // Two groups with the same TypeID make Add throw ArgumentException; a group
                // without a TypeID leaves ID null, and Add rejects a null key.
                items.Add(item.ID, item);
            }
        }
        /// <summary>
        /// Removes the leading zeros of each IP number, e.g. 001.010.001.001 becomes 1.10.1.1
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private string ReviseIP(string input)
        {
            // Each part loses its leading zeros independently, and the dot after the last part is
            // then trimmed.
            string[] splittedString = input.Split('.');
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < splittedString.Length; i++)
            {
                result.Append(splittedString[i].TrimStart('0') + ".");
            }
            return result.ToString().TrimEnd('.');
        }

        public string IPFrom
        {
            // Set this before calling GetTemplateParam, which copies it into every item.
            get { return this.ipFrom; }
            set { this.ipFrom = value; }
        }

        public string IPTo
        {
            get { return this.ipTo; }
            set { this.ipTo = value; }
        }


        private void GetStortedFolder()
        {
            // The resource folder is the install path, then "Resource", then the install language.
            // Install path X\ and language L give X\Resource\L\. No separator is added after the
            // install path, so it must already end with one.
            string strInstallPath = ReportUtility.GetInstallPath();
            string strInstallWord = ReportUtility.GetInstallLanguage();
            strFilePath = string.Format("{0}Resource\\{1}\\", strInstallPath, strInstallWord);
            strExportPath = string.Format("{0}WebUI\\exports\\", strInstallPath);
        }

        /// <summary>
        /// For 2.5 template, such template only has 1 group ID (parameter) for each template.
        /// </summary>
        /// <returns></returns>
        internal Dictionary<string, Dictionary<string, string>> GetTemplateIDandParamsMap()
        {
            // Only items with extra parameters are included. Each inner dictionary is a copy, so
            // changing it leaves the item untouched.
            Dictionary<string, Dictionary<string, string>> ret = new Dictionary<string, Dictionary<string, string>>();
            foreach (string key in this.items.Keys)
            {
                Dictionary<string, string> dictionary = new Dictionary<string,string>(items[key].GetOthers());
                if (dictionary.Count > 0)
                {
                    ret.Add(key, dictionary);
                }
            }

            return ret;
        }

        internal void SetOtherParamsValue(string templateID, string elementID, string value)
        {
            // Inserts or replaces one extra parameter on a selected item; a templateID missing
            // from items throws KeyNotFoundException.
            items[templateID].AddToOther(elementID, value);
        }
    }
}
