/*
 * Eight task kinds numbered implicitly 0 to 7; their string forms are the lower-case member names.
 */
namespace AlmeZo.TMCM.Utilities.WebUtilities
{
    public enum MDRTaskType
    {
        tmik,               
        collect_file,         
        quick_inv,             
        root_cause_chain,      
        renew_cert,            
        attk_assess,           
        yara_inv,              
        ioc_inv 
    }
}
