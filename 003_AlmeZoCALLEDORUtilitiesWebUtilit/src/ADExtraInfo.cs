/*
 * Extra directory attributes for one object, keyed by GUID and root domain: title, department,
 * office, office phone and home phone.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices
{
    public class ADExtraInfo
    {
        public string GUID { get; set; }
        public string UEI_Title { get; set; }
        public string UEI_Dept { get; set; }
        public string UEI_Office { get; set; }
        public string UEI_OfficePhoneNO { get; set; }
        public string UEI_HomePhoneNO { get; set; }
        public string RootDomain { get; set; }
    }
}
