/*
 * Two target kinds, SERVER 0 and AGENT 1; SERVER is the default.
 */
namespace AlmeZo.TMCM.Utilities.WebUtilities
{
    public enum MDRTargetType
    {
        SERVER,            
        AGENT  
    }
}
