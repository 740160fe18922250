/*
 * Declares an empty class with only a parameterless constructor.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard.Shared
{
    public class IPCMsgEntity
    {
        public IPCMsgEntity() { 
        }
    }

}
