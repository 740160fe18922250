/*
 * Same fields as EnterpriseAlertConfig, yet a separate, unrelated type.
 */
namespace CydaNia.VELNENORServer.Types
{
    public class AlertConfig
    {
         public int EnterpriseIndex;   
         public string FromEmailAddress;              
         public string SmtpServerAddress;
    }
}
