using System;
using System.Web;
using AlmeZo.CALLEDOR.SaaSUtility.Utilities;

namespace GarsaLor
{
    // The other half of `partial class Program` is not in the code: RegisterWSIProduct written from its
    // caller (Main), as the counterpart of UnRegisterAllWSIProductByProductID: one sCloudService request
    // that adds the product's server to the console.
    partial class Program
    {
        private static bool RegisterWSIProduct(string strFQDN, string strName, string strProductType, string strAccount, string strPassword)
        {
            string postData = String.Format("serverFQDN={0}&displayName={1}&productID={2}&userName={3}&password={4}&force=1",
                HttpUtility.UrlEncode(strFQDN), HttpUtility.UrlEncode(strName), HttpUtility.UrlEncode(strProductType),
                HttpUtility.UrlEncode(strAccount), HttpUtility.UrlEncode(strPassword));
            SOAPResponse oSOAPResponse = ParseSOAPResponse(new SOAPUtility().SendSOAPRequest("AddServerSetting", postData));
            if (oSOAPResponse?.DocumentElement == null || oSOAPResponse.DocumentElement.Result != 0)
            {
                m_log.ErrorFormat("RegisterWSIProduct: Fail to register the server '{0}' ({1}). Message={2}", strFQDN, strName, oSOAPResponse?.DocumentElement?.Message);
                return false;
            }
            m_log.InfoFormat("RegisterWSIProduct: The server '{0}' ({1}) was registered successfully. Data={2}", strFQDN, strName, oSOAPResponse.DocumentElement.Data);
            return true;
        }
    }
}
