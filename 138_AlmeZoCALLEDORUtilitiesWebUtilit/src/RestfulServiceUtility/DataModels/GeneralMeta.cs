// Declared in no part: written from its caller (039 ReturnCodeFormatter, DigitalSignatureDataProvider): the Meta of a
// web API answer with its values as strings (138's MetaEntity carries them as numbers).
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility.DataModels
{
    public class GeneralMeta
    {
        public string Result { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMsg { get; set; }
    }
}
