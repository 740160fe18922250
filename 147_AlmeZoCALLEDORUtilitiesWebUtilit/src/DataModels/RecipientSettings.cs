/*
 * Groups recipient settings: selected and unselected user-account and contact-group lists held as
 * strings, a description with its ID, and one settings object per channel. SNMP and SysLog carry
 * only the base flags, while Email, NTEventLog and Trigger use subclasses with extra fields.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIEventNotificationSettingsUtility.DataModels
{
    public class RecipientSettings
    {
        /// <summary>
        /// Starts true, so a newly constructed instance has EnableTest on until a caller clears it.
        /// </summary>
        private bool m_EnableTest = true;

        public bool EnableTest
        {
            get
            {
                return m_EnableTest;
            }
            set
            {
                m_EnableTest = value;
            }
        }
       
        public string SelectedUserAccountList { get; set; }
        public string SelectedContactGroupList { get; set; }
        public string UnSelectedUserAccountList { get; set; }
        public string UnSelectedContactGroupList { get; set; }

        public string RecipientDescriptionID { get; set; }
        public string RecipientDescription { get; set; }

        public EmailSetting Email { get; set; }
        public NTEventSetting NTEventLog { get; set; }
        public BasicNotifySetting SNMP { get; set; }
        public TriggerSetting Trigger { get; set; }
        public BasicNotifySetting SysLog { get; set; }
        
    }

}
