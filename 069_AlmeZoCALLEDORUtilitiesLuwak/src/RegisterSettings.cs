/*
 * Plain data holder of public fields with no logic; the two list strings sit in a nested class.
 */
namespace AlmeZo.CALLEDOR.Utilities.Luwak
{
    public class RegisterSettings
    {
        public string ServiceToken;
        public string ServerAddr;
        public bool   AutoApprove;
        /// <summary>
        /// No initializer, so this stays null until assigned.
        /// </summary>
        public recipients Recipients;

        public class recipients
        {
            public string SelectedUserAccountList;
            public string SelectedContactGroupList;
        }
    }
}
