/*
 * Holds six public string fields for one group entry, with no behaviour or validation.
 */
namespace WidgetSettingReplicator
{
    class Group
    {
        public string m_strGroupName;
        public string m_strSourceUserName;
        public string m_strTargetUsers;
        public string m_strTargetRoleNames;
        public string m_strNewUserNames;
        public string m_strNewUserPassword;
    }

}
