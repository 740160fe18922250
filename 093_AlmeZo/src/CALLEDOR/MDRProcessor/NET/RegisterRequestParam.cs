/*
 * Newtonsoft.Json fills this type from Register's parameter. Register reads the address, token,
 * auto-approve flag and the two Selected recipient lists, and Recipients is null when the JSON has
 * none.
 */
namespace AlmeZo.CALLEDOR.MDRProcessor.NET
{
    public class RegisterRequestParam
    {
        public class recipients
        {
            public string SelectedUserAccountList { get; set; }
            public string SelectedContactGroupList { get; set; }
            public string AllSelectedUserAccountList { get; set; }
            public string AllSelectedContactGroupList { get; set; }
        }

        public string SenderID { get; set; }
        public string ServiceToken { get; set; }
        public string ServerAddr { get; set; }
        public bool AutoApprove { get; set; }
        public recipients Recipients { get; set; }
    }
}
