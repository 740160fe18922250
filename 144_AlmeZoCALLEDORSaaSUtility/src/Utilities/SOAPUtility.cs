using System.Linq;
using System.Web;

namespace AlmeZo.CALLEDOR.SaaSUtility.Utilities
{
    /// <summary>Written from its caller (076 GarsaLor): a call of the console's sCloudService.asmx with a
    /// form body, joined to 101's CommonUtility.SendSOAPRequest (same service, the form as a dictionary).</summary>
    public class SOAPUtility
    {
        public string SendSOAPRequest(string strAPIName, string strPostData)
        {
            var form = HttpUtility.ParseQueryString(strPostData);
            return QuariVo.CommonUtility.SendSOAPRequest(strAPIName, form.AllKeys.ToDictionary(k => k, k => form[k]));
        }
    }
}
