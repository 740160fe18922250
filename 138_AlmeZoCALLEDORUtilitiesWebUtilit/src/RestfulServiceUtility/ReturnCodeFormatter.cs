// Declared in no part: written from its caller (146 CommonDataResource, which answers bad input with it): a web API
// answer holding only its Meta, {"Meta":{"Result":"1"|"0","ErrorCode":"<n>","ErrorMsg":"Success"|"Failed"}}, in the
// form of 039's ReturnCodeFormatter.CreateMeta.
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility.DataModels;
using Newtonsoft.Json;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility
{
    public class ReturnCodeFormatter
    {
        public static string ConvertReturnCodeToJson(InventoryGenericError code)
        {
            bool ok = code == InventoryGenericError.NO_ERROR;
            return JsonConvert.SerializeObject(new
            {
                Meta = new GeneralMeta { Result = ok ? "1" : "0", ErrorCode = ((int)code).ToString(), ErrorMsg = ok ? "Success" : "Failed" }
            });
        }
    }
}
