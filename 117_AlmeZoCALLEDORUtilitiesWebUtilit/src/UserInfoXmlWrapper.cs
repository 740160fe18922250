// Written from its caller (ReportDeliverer.AddToMailList): reads the reply of
// CALLEDORReportServerIPC.QueryUserInfo, <UserInfos><User Id="" Name="" Mail=""/>...</UserInfos>.
using System.Collections.Generic;
using System.Xml;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    public class UserInfoItem
    {
        public string Id;
        public string Name;
        public string Mail;
    }

    public class UserInfoXmlWrapper
    {
        private readonly XmlDocument m_doc = new XmlDocument { XmlResolver = null };

        public void LoadXml(string xml)
        {
            m_doc.LoadXml(xml);
        }

        public Dictionary<string, UserInfoItem> GetAllUserInfo()
        {
            Dictionary<string, UserInfoItem> output = new Dictionary<string, UserInfoItem>();
            foreach (XmlElement user in m_doc.SelectNodes("/UserInfos/User"))
                output[user.GetAttribute("Id")] = new UserInfoItem { Id = user.GetAttribute("Id"), Name = user.GetAttribute("Name"), Mail = user.GetAttribute("Mail") };
            return output;
        }
    }
}
