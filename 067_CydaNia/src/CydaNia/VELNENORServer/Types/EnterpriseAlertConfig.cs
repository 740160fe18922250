/*
 * Field-for-field the same as AlertConfig, but a distinct type.
 */
namespace CydaNia.VELNENORServer.Types
{
    public class EnterpriseAlertConfig
    {
        public int EnterpriseIndex;
        public string FromEmailAddress;
        public string SmtpServerAddress;
    }
}
