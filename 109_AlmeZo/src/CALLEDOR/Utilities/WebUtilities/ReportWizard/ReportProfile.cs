/*
 * Keeps every setting of one report profile: general details and template choice, the one-time or
 * recurring schedule, the report date range and output format, mail recipients and text, and an IP
 * filter. Several setters copy their value into a single TemplateParamWrapper created by the
 * constructor. The TemplateParam getter pushes the remaining fields into that wrapper and returns
 * its serialized form, and the setter loads a serialized form and pulls the mail subject and body
 * back out. Because the Templates setter branches on the version, Version should be assigned
 * before Templates. Recipients are stored as comma-separated lists and converted to and from one
 * semicolon list by GetMailList and SetMaillist.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using log4net;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard.Shared;
using System.Data.SqlClient;
using System.Linq;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    public class ReportProfile
    {
        // General Settings
        protected string id = string.Empty;
        protected string name = string.Empty;
        protected string desc = string.Empty;
        /// <summary>
        /// Defaults to CM50, a version for which the Templates setter stores the string without
        /// touching the wrapper.
        /// </summary>
        protected TemplateVersion version = TemplateVersion.CM50;
        protected string templates = string.Empty;
        protected string templateNames = string.Empty;
        protected string targets = string.Empty;
        protected ProductScopeType targetProductScopeType = ProductScopeType.ProductDirectory;

        // Schedule Settings
        protected DateTime created;
        protected DateTime lastSubmitted;
        protected DateTime nextSubmit;
        protected int format;
        protected int m_iOrientation;
        protected int frequency;                     // once or scheduled
        protected int frequencyOption;               // only for once
        /// <summary>
        /// Starts at 1 and reaches the wrapper only through the FrequencyEveryX property. Assigning
        /// this field directly leaves the wrapper unchanged, and the same holds for the other
        /// mirrored schedule fields.
        /// </summary>
        protected int frequencyEveryX = 1;           // only for scheduled
        protected TirggerFrequency m_ScheduleTriggerFrequency = TirggerFrequency.Daily;           // only for scheduled
        protected TirggerPeriod m_ScheduleTriggerPeriod = TirggerPeriod.One;           // only for scheduled

        protected DateTime dateFrom;
        protected DateTime dateTo;
        protected bool useCalDay;
        protected bool enableAtt;

        // Email Settings
        protected string mailSubject = string.Empty;
        protected string mailBody = string.Empty;
        protected string recGroup = string.Empty;
        protected string recUser = string.Empty;
        
        // another Settings
        protected bool isStop;
        protected string issuer = string.Empty;
        protected string ipField1 = string.Empty;
        protected string ipField2 = string.Empty;
        private string GroupImportant = string.Empty;
        private string GroupType = string.Empty;
        protected string param = string.Empty;
        protected int ipType;
        protected ReportType m_Type;
        /// <summary>
        /// Bit weights of one octet, from the most significant bit down, so adding the first n of
        /// them gives the octet value of an n-bit prefix; for example, the first three give 0x80 +
        /// 0x40 + 0x20 = 224.
        /// </summary>
        private int[] iMaskBitArray = new int[] { 0x80, 0x40, 0x20, 0x10, 0x8, 0x4, 0x2, 0x1 };
        /// <summary>
        /// Created once in the constructor and shared by every member that reads or writes template
        /// parameters, so all of them see the same state.
        /// </summary>
        private TemplateParamWrapper paramWrapper;


        #region Constructor and Destructor

        /// <summary>
        /// Every timestamp starts at the current local time, and the wrapper exists from here on,
        /// which the members that forward to it rely on.
        /// </summary>
        public ReportProfile()
        {
            created = System.DateTime.Now;
            lastSubmitted = System.DateTime.Now;
            nextSubmit = System.DateTime.Now;
            dateFrom = System.DateTime.Now;
            dateTo = System.DateTime.Now;
            paramWrapper = new TemplateParamWrapper();
        }

        #endregion


        #region General Settings

        public string ID
        {
            get { return id; }
            set { id = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Description
        {
            get { return desc; }
            set { desc = value; }
        }

        public ReportType MyType
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        public TemplateVersion Version
        {
            get { return version; }
            set { version = value; }
        }

        public string Templates
        {
            get { return templates; }
            set 
            { 
                // For CM30 the string becomes the wrapper's template ID, and for CM25 it is handed
                // to the wrapper as the selected item. For any other version it is only stored
                // here.
                templates = value;
                if(version == TemplateVersion.CM30)
                {
                    paramWrapper.TemplateID = value;
                }
                else if(version == TemplateVersion.CM25)
                {
                    paramWrapper.SetSelectedItem(TemplateVersion.CM25, value);
                }
            }
        }

        public string RPTFilePathName
        {
            get { return paramWrapper.RPTFilePathName; }
        }

        public string TemplateName
        {
            get { return templateNames; }
            set { templateNames = value; }
        }
        
        public string Template25BIFName
        {
            get { return paramWrapper.Template25BIFName; }
        }

        public bool ChangeTemplate25Flag
        {
            get { return paramWrapper.ChangeTemplate25Flag; }
        }

        public string Target
        {
            get { return targets; }
            set { targets = value; }
        }

        public CALLEDOR.Utilities.WebUtilities.ReportWizard.ProductScopeType TargetProductScopeType
        {
            get { return targetProductScopeType; }
            set { targetProductScopeType = value; }
        }

        public int FrequencyEveryX
        {
            get { return frequencyEveryX; }
            set { 
                frequencyEveryX = value;
                paramWrapper.FrequencyEveryX = value;
            }
        }

        public int FrequencyOption
        {
            get { return frequencyOption; }
            set { 
                frequencyOption = value;
                // Enum.ToObject does not check that the number is a defined OnetimePeriodType
                // member, so any integer is stored as given. Frequency below converts to
                // ScheduleType the same way.
                paramWrapper.frequencyOption = (OnetimePeriodType)Enum.ToObject(typeof(OnetimePeriodType), value);
            }
        }

        public int Frequency
        {
            get { return frequency; }
            set { 
                frequency = value;
                paramWrapper.frequency = (ScheduleType)Enum.ToObject(typeof(ScheduleType), value);
            }
        }

        public TirggerFrequency ScheduleTriggerFrequency
        {
            get { return m_ScheduleTriggerFrequency; }
            set {
                m_ScheduleTriggerFrequency = value;
                paramWrapper.scheduleTriggerFrequency = value;
            }
        }

        public TirggerPeriod ScheduleTriggerPeriod
        {
            get { return m_ScheduleTriggerPeriod; }
            set { 
                m_ScheduleTriggerPeriod = value;
                paramWrapper.scheduleTriggerPeriod = value;
            }
        }
        #endregion


        #region Schedule Settings
        public DateTime From
        {
            get { return dateFrom; }
            set { dateFrom = value; }
        }

        public DateTime To
        {
            get { return dateTo; }
            set { dateTo = value; }
        }

        public DateTime CreatedTime
        {
            get { return created; }
            set { created = value; }
        }

        public DateTime LastSubmittedTime
        {
            get { return lastSubmitted; }
            set { lastSubmitted = value; }
        }

        public DateTime NextSubmitTime
        {
            get { return nextSubmit; }
            set { nextSubmit = value; }
        }

        public int Format
        {
            get { return format; }
            set { format = value; }
        }

        public int Orientation
        {
            get { return m_iOrientation; }
            set { m_iOrientation = value; }
        }

        public bool IsUseCalendarDay
        {
            get { return useCalDay; }
            set { useCalDay = value; }
        }

        public bool EnableAttachment
        {
            get { return enableAtt; }
            set { enableAtt = value; }
        }
        #endregion


        #region Email Settings
        public string MailSubject
        {
            get { return mailSubject; }
            set { mailSubject = value; }
        }

        public string MailBody
        {
            get { return mailBody; }
            set { mailBody = value; }
        }

        public string RecipientGroup
        {
            get { return recGroup; }
            set { recGroup = value; }
        }

        public string RecipientUser
        {
            get { return recUser; }
            set { recUser = value; }
        }

        // format
        //      (G)Admin Group;(G)Account Group;user mail address;user mail address;
        // Include Group and User mail address
        public string GetMailList()
        {
            // Prefixes every group with (G) and turns commas into separators: groups A,B and users
            // u1,u2 give (G)A;(G)B;u1;u2;. When the group list is empty or ends with a comma, the
            // string ends in a bare (G), which is cut off instead of being closed with a
            // semicolon, so an empty group list adds nothing.
            string Group = "(G)" + this.recGroup.Replace(",", ";(G)");
            if (Group.Substring((Group.Length - 3)) == "(G)")
                Group = Group.Substring(0, Group.LastIndexOf("(G)"));
            else
                Group += ";";
            // With no users this still yields a lone semicolon, so two empty lists produce just ;.
            string Mail = this.recUser.Replace(",", ";") + ";";

            return Group + Mail;
        }

        /// <summary>
        /// Reverses GetMailList: the input (G)A;(G)B;u1;u2; gives groups A,B and users u1,u2. Both
        /// lists are cleared first, empty entries are skipped, and the input is only read even
        /// though it is passed by ref.
        /// </summary>
        public void SetMaillist(ref string input)
        {
            this.recGroup = String.Empty;
            this.recUser = String.Empty;
            String[] list = input.Split(';');
            String Group = "(G)";
            
            StringBuilder GroupSB = new StringBuilder();
            StringBuilder UserSB = new StringBuilder();
            for (int i = 0; i < list.Length; i++)
            {
                if (list[i] == string.Empty) continue;
                // An entry that contains the marker anywhere counts as a group and loses its first
                // three characters, which removes the marker only when it sits at the start.
                if (list[i].Contains(Group))
                {
                    GroupSB.Append(list[i].Substring(Group.Length) + ",");
                }
                else
                    UserSB.Append(list[i] + ",");
            }
            // Trimming the trailing comma leaves an empty string when no entry fell into that
            // list.
            this.recGroup = GroupSB.ToString().TrimEnd(',');
            this.recUser = UserSB.ToString().TrimEnd(',');
        }


        #endregion


        #region Another Settings
        public bool IsStop
        {
            get { return isStop; }
            set { isStop = value; }
        }

        public string Issuer
        {
            get { return issuer; }
            set { issuer = value; }
        }

        public string IssuerGUID
        {
            get
            {
                // Returns an empty string when there is no wrapper, and the setter drops the value
                // in that case.
                if (this.paramWrapper == null)
                    return String.Empty;
                else
                    return this.paramWrapper.IssueUserGUID;
            }
            set
            {
                if (this.paramWrapper != null)
                    this.paramWrapper.IssueUserGUID = value;
            }
        }

        public int IPType
        {
            get { return ipType; }
            set { ipType = value; }
        }

        public string IPField1
        {
            get { return ipField1; }
            set { ipField1 = value; }
        }

        public string IPField2
        {
            get { return ipField2; }
            set { ipField2 = value; }
        }


        public string _GroupImportant
        {
            get { return GroupImportant; }
            set { GroupImportant = value; }
        }
        
        public string _GroupType
        {
            get { return this.GroupType; }
            set { this.GroupType = value; }
        }

        public string ExtensibleParameter
        {
            get { return param; }
            set { param =  value ; }

        }
        
        #endregion

        public string TemplateParam
        {
            get
            {
                // Only CM25 serializes the template list as the template ID. Every other version
                // clears it here, including a CM30 ID stored by the Templates setter.
                if (version == TemplateVersion.CM25)
                {
                    paramWrapper.TemplateID = this.Templates;
                }
                else
                {
                    paramWrapper.TemplateID = string.Empty;
                }
                paramWrapper.Title = this.name;
                paramWrapper.IssueUser = this.issuer;
                paramWrapper.ExportFormatType = this.format.ToString();
                paramWrapper.DestinationType = "1";
                if (this.IsUseCalendarDay)
                    paramWrapper.IsUsingCalendarDay = "1";
                else
                    paramWrapper.IsUsingCalendarDay = "0";
                // Uses the next submit date at midnight, with month and day not zero-padded: month
                // 3 and day 5 give year-3-5 00:00:00.
                paramWrapper.DataTo = this.nextSubmit.Year + "-" + this.nextSubmit.Month + "-" + this.nextSubmit.Day + " 00:00:00";

                String ipfrom, ipto;
                // The filter range is computed from IPType, IPField1 and IPField2 on every read,
                // so changes to them show up in the next serialization.
                ParseIPString(out ipfrom, out ipto);

                paramWrapper.IPFrom = ipfrom;
                paramWrapper.IPTo = ipto;
                paramWrapper._GroupImportant = this.GroupImportant;
                paramWrapper._GroupType = this.GroupType;
                // Mail text passes through ReviseXMLInput on its way into the wrapper and through
                // ReviseXMLOutput when the setter reads it back, so this object keeps what
                // ReviseXMLOutput returns.
                paramWrapper.MailSubject = ReportUtility.ReviseXMLInput(this.mailSubject);
                paramWrapper.MailBody = ReportUtility.ReviseXMLInput(this.mailBody);

                return paramWrapper.GetTemplateParam();
            }
            set
            {
                // After loading, only the mail subject and body are copied back into this object's
                // fields. Name, issuer, format and the other settings here keep their current
                // values.
                paramWrapper.SetTemplateParam(value);
                this.mailSubject = ReportUtility.ReviseXMLOutput(paramWrapper.MailSubject);
                this.mailBody = ReportUtility.ReviseXMLOutput(paramWrapper.MailBody);
            }
        }

        public string TemplateNameList
        {
            get { return paramWrapper.GetTemplateNameList(); }
        }

        /// <summary>
        /// Passes the profile's current version for every version, unlike the Templates setter,
        /// which forwards only for CM30 and CM25.
        /// </summary>
        public void SetTemplateItems(string tmp30)
        {
            paramWrapper.SetSelectedItem(version, tmp30);
        }
    
        #region Template Items
        public List<string> GetListofValueNeededGroupIDs()
        {
            return paramWrapper.GroupValueNeededList();
        }

        public void SetGroupValue(string id, string value)
        {
            paramWrapper.SetGroupValue(id, value);
        }

        public Dictionary<string, string> GetGroupValueWithKey()
        {
            return paramWrapper.GetGroupValueWithKey();
        }

        public List<string> GetSelectedCM30Items()
        {
            return paramWrapper.SelectedItemIDs;
        }

        public List<string> GetNewSelectedCM30Items()
        {
            return paramWrapper.NewSelectedItemIDs;
        }

        public List<Tuple<string, string, string>> Template30Parameters
        {
            get
            {
                return paramWrapper.Template30Parameters;
            }
        }

        #endregion



        /// <summary>
        /// Turns a base address and a prefix length into the first and last address of the range.
        /// The prefix is first expanded into four mask octets, eight bits at a time. A prefix of 20
        /// gives 255, 255, 240, 0; a prefix of 0 gives all zeros; a prefix over 32 runs past the
        /// fourth octet and throws IndexOutOfRangeException. The address needs four dotted numeric
        /// parts, or int.Parse or the array index fails.
        /// </summary>
        private void CalculateMask(String start, String mask, ref String ipfrom, ref String ipto)
        {
            String[] splits = start.Split('.');
            int[] startRange = new int[] { int.Parse(splits[0]), int.Parse(splits[1]), int.Parse(splits[2]), int.Parse(splits[3]) };
            int[] endRange = new int[] { 0, 0, 0, 0 };
            int[] maskBytes = new int[] { 0, 0, 0, 0 };
            int x = 0;
            int masks = int.Parse(mask);
            for (int i = 0; i < masks; x++)
            {
                int sum = 0;
                for (int j = 0; j < 8 && i < masks; i++, j++)
                {
                    sum += iMaskBitArray[j];
                }
                maskBytes[x] = sum;
            }

            // For Start IP
            for (int i = 0; i < 4; i++)
                startRange[i] = startRange[i] & maskBytes[i];      // Calculate Start Range in IP

            // For End IP
            for (int i = 0; i < 4; i++)
            {
                // Octets fully inside the prefix copy the start octet. At the first partial or
                // empty octet, the end is the start plus the octet's free span minus one, and the
                // loop stops, leaving later end octets at 0. With prefix 20 and a third octet of
                // 37, the start octet is 37 & 240 = 32 and the end octet is 256 - 240 + 32 - 1 =
                // 47, so the last two octets run from 32.1 to 47.254.
                if (maskBytes[i] != 0xff)
                {
                    int minor = 0x100 - maskBytes[i];
                    minor += startRange[i];
                    minor -= 1;
                    endRange[i] = minor;
                    break;
                }
                endRange[i] = startRange[i];
            }

            // Octets outside the prefix become 255 at the end and 1 at the start. The last end
            // octet is then reduced by one, which keeps the end at x.x.x.254.
            for (int i = 0; i < 4; i++)
            {
                if (maskBytes[i] != 0)
                    continue;
                if (endRange[i] == 0)
                    endRange[i] = 255;
                if (startRange[i] == 0)
                    startRange[i] = 1;
            }
            endRange[3]--;

            ipfrom = string.Format("{0}.{1}.{2}.{3}", startRange[0].ToString(), startRange[1].ToString(), startRange[2].ToString(), startRange[3].ToString());
            ipto = string.Format("{0}.{1}.{2}.{3}", endRange[0].ToString(), endRange[1].ToString(), endRange[2].ToString(), endRange[3].ToString());
        }

        private void ParseIPString(out String ipfrom, out String ipto)
        {
            ipfrom = string.Empty;
            ipto = string.Empty;

            // Type 1 uses a fixed range and type 2 takes the two fields as the literal ends. Type
            // 3 reads them as base address and prefix length. Any other value leaves both ends
            // empty.
            switch (ipType)
            {
                case 1: // All IP
                    ipfrom = "1.1.1.1";
                    ipto = "255.255.255.255";
                    break;

                case 2: // IP Range
                    ipfrom = ipField1;
                    ipto = ipField2;
                    break;

                case 3: // IP Mask
                    CalculateMask(ipField1, ipField2, ref ipfrom, ref ipto);
                    break;
            }
        }
        public Dictionary<string, Dictionary<string, string>> GetDicofTemplateNeedOtherParams()
        {
            return paramWrapper.GetTemplateIDandParamsMap();
        }

        public void SetOtherParamsValue(string templateID, string elementID, string value)
        {
            paramWrapper.SetOtherParamsValue(templateID, elementID, value);
        }
        
    }
}
