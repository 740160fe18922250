/*
 * A console entry point that takes a JSON argument listing products and, for each entry, either
 * removes every server registered under that entry's product type or passes the entry to
 * RegisterWSIProduct. Main first parses args[0] through CheckParameters into the static
 * m_InputParam, and the loop reads that field only after the parse succeeded. The removal path
 * reads the server IDs for the product ID from the database, then sends one DeleteServerSetting
 * request per ID and parses each JSON reply. The process exit code is success only when every
 * entry reported success and nothing threw.
 */
using System;
using System.Net;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Web;
using Newtonsoft.Json;
using log4net;
using log4net.Appender;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.SaaSUtility.Utilities;
using JsonConverter = Newtonsoft.Json.JsonConverter;


namespace GarsaLor
{
    /// <summary>
    /// Root of the JSON passed as the first command-line argument; with Required.AllowNull the
    /// wsiproducts key must be present, so omitting it makes deserialization throw, while an
    /// explicit null is accepted.
    /// </summary>
    public class InputParam
    {
        [JsonProperty(Required = Required.AllowNull)]
        public List<WSIProductInfo> wsiproducts { get; set; }
    }

    public class WSIProductInfo
    {
        [JsonProperty(Required = Required.AllowNull)]
        public string product_name { get; set; }
        [JsonProperty(Required = Required.AllowNull)]
        public string product_FQDN { get; set; }
        [JsonProperty(Required = Required.AllowNull)]
        public string product_account { get; set; }
        [JsonProperty(Required = Required.AllowNull)]
        public string product_password { get; set; }
        [JsonProperty(Required = Required.AllowNull)]
        public string product_type { get; set; }
        /// <summary>
        /// There is no DefaultValue attribute, so Populate leaves a missing action as null, and
        /// Main treats null as a registration.
        /// </summary>
        [JsonProperty( DefaultValueHandling = DefaultValueHandling.Populate)]
        public string action { get; set; }
    }

    public class SOAPResponse
    {
        public SOAPData DocumentElement { get; set; }
    }

    public class SOAPData
    {
        /// <summary>
        /// Declared as object, so this reply part is left untyped by the deserializer and its shape
        /// is not fixed here.
        /// </summary>
        public object Data;
        public int Result { get; set; }
        public string Message { get; set; }
    }

    public class SOAPAddServerData
    {
        public string api_key { get; set; }
        public string server_guid { get; set; }
        public string product_id { get; set; }
        public string product_version { get; set; }
        public string response { get; set; }
        public string errcode { get; set; }
    }

    partial class Program
    {
        private static ILog m_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static RSAEncryptDecrypt m_RSAEncryptDecrypt = new RSAEncryptDecrypt();
        /// <summary>
        /// Written only by CheckParameters; Main reads it after CheckParameters has returned true.
        /// </summary>
        private static InputParam m_InputParam;

        private static bool CheckParameters(String strParam)
        {
            m_log.DebugFormat("CheckParameters: CheckParameters() >>>");
            bool bRet = false;

            try
            {
                // Any deserialization error, including a missing required key, is caught below and
                // turned into false, so bad input becomes an argument error in Main instead of an
                // exception.
                m_InputParam = JsonConvert.DeserializeObject<InputParam>(strParam,new JsonSerializerSettings());
                bRet = true;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("CheckParameters: Exception={0}", ex.ToString());
                bRet = false;
            }
            m_log.DebugFormat("CheckParameters: CheckParameters() <<<");

            return bRet;
        }

        private static SOAPResponse ParseSOAPResponse(String strResponse)
        {
            m_log.DebugFormat("ParseSOAPResponse: ParseSOAPResponse() >>>");

            SOAPResponse oRet = new SOAPResponse();

            try
            {
                // On a parse error the method returns null instead of the empty object built
                // above.
                oRet = JsonConvert.DeserializeObject<SOAPResponse>(strResponse);
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("ParseSOAPResponse: Exception={0}", ex.ToString());
                oRet = null;
            }

            m_log.DebugFormat("ParseSOAPResponse: ParseSOAPResponse() <<<");

            return oRet;
        }

        private static bool UnRegisterAllWSIProductByProductID(string strProductID)
        {
            bool bRet = false;
            bool bFailed = false;
            // Sent as force=1 in every delete request.
            int overwriteWhenExist = 1;
            // Retrieve all guid list from db
            List<string> intGuidList = new List<string>();

            // Main passes product_type here, and the query matches it against the ProductID
            // column.
            intGuidList = getGuidListFromProductType(strProductID);

            foreach (string guid in intGuidList)
            {
                SOAPUtility oSOAP = new SOAPUtility();

                string postData = String.Format("serverID={0}&force={1}", HttpUtility.UrlEncode(guid), overwriteWhenExist);
                // If the reply cannot be parsed, oSOAPResponse is null and the next line throws;
                // the exception ends the whole run through Main's catch.
                SOAPResponse oSOAPResponse = ParseSOAPResponse(oSOAP.SendSOAPRequest("DeleteServerSetting", postData));

                if (oSOAPResponse.DocumentElement.Result == 0)
                {
                    m_log.InfoFormat("UnRegisterAllWSIProductByProductID: The server '{0}' was unregistered successfully.", guid);
                    // Once any server has failed, bFailed keeps the result false. For example,
                    // results 0, 5, 0 give true, false, false. With no servers at all the loop
                    // never runs and false is returned.
                    bRet = !bFailed;
                }
                else
                {
                    m_log.ErrorFormat("UnRegisterAllWSIProductByProductID: Fail to unregister the server '{0}'. Unknown error code.", guid);
                    bRet = false;
                    bFailed = true;
                }

            }

            return bRet;
        }

        private static List<string> getGuidListFromProductType(string strProductID)
        {
            m_log.DebugFormat("RegisterWSIProduct: getGuidListFromProductType() >>>");
            // NOLOCK lets the read see uncommitted rows instead of waiting on locks.
            String str_sql = "SELECT ServerID FROM tb_ServerList WITH(NOLOCK) WHERE ProductID=@ProductID";
            List<string> _guidList = new List<string>();

            using (SqlConnection oConn = new SqlConnection(new DBConfig().GetTMCMDBConnStr()))
            using (SqlCommand oCmd = new SqlCommand(str_sql, oConn))
            {
                oConn.Open();
                oCmd.CommandType = CommandType.Text;
                oCmd.CommandTimeout = 120;
                // The parameter is declared as VarChar of size 12, so a longer product ID is cut
                // to 12 characters before matching.
                oCmd.Parameters.Add("@ProductID", SqlDbType.VarChar, 12).Value = strProductID;
               
                using (DataTable oData = new DataTable())
                using (SqlDataAdapter dataAdapter = new SqlDataAdapter(oCmd))
                {
                    dataAdapter.Fill(oData);

                    foreach (DataRow dataRow in oData.Rows)
                    {
                        // Column 0 is ServerID. A DBNull value becomes an empty string and is
                        // still sent as a server ID.
                        _guidList.Add(dataRow[0].ToString());
                    }
                }
            }

            m_log.DebugFormat("getGuidListFromProductType(): Product ID:{0}, Guid count:{1}", strProductID, _guidList.Count());
            m_log.DebugFormat("RegisterWSIProduct: getGuidListFromProductType() <<<");
            return _guidList;
        }

        static int Main(string[] args)
        {
            m_log.InfoFormat("=============================================== Log Start ===========================================================");
            AlmeZo.CALLEDOR.SaaSUtility.ReturnCode.SAAS_ERROR_CODE eRet = AlmeZo.CALLEDOR.SaaSUtility.ReturnCode.SAAS_ERROR_CODE.SAAS_ERROR_UNKNOWN;

            try
            {
                // Sets the allowed protocols for outgoing connections across the process, so it
                // must run before any request is sent.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                // The || short-circuits, so CheckParameters runs only when an argument exists.
                // Only args[0] is read.
                if (args.Length < 1 || !CheckParameters(args[0]))
                {
                    m_log.ErrorFormat("Need to spcifiy EPAS settings.");
                    eRet = AlmeZo.CALLEDOR.SaaSUtility.ReturnCode.SAAS_ERROR_CODE.SAAS_ERROR_ARGUMENTS_FAILDED;
                    return (int)eRet;
                }

                bool bRet = true;
                // A failed entry does not stop the loop, so every later entry is still processed;
                // an exception, by contrast, skips all remaining entries.
                foreach (var oWSIProductInfo in m_InputParam.wsiproducts)
                {
                    // A case-insensitive "U" unregisters; any other value, including a missing
                    // action, registers.
                    if (oWSIProductInfo.action != null && string.Equals(oWSIProductInfo.action, "U", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (!UnRegisterAllWSIProductByProductID(oWSIProductInfo.product_type))
                        {
                            bRet = false;
                        }
                    }
                    else
                    {
                        if (!RegisterWSIProduct(oWSIProductInfo.product_FQDN, oWSIProductInfo.product_name, oWSIProductInfo.product_type, oWSIProductInfo.product_account, oWSIProductInfo.product_password))
                        {
                            bRet = false;
                        }
                    }
                }

                // A single failed entry is enough to make the exit code SAAS_ERROR_UNKNOWN.
                if (bRet)
                {
                    eRet = AlmeZo.CALLEDOR.SaaSUtility.ReturnCode.SAAS_ERROR_CODE.SAAS_SUCCESS;
                }
                else
                {
                    eRet = AlmeZo.CALLEDOR.SaaSUtility.ReturnCode.SAAS_ERROR_CODE.SAAS_ERROR_UNKNOWN;
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("Exception={0}", ex.ToString());
                eRet = AlmeZo.CALLEDOR.SaaSUtility.ReturnCode.SAAS_ERROR_CODE.SAAS_ERROR_UNKNOWN;
            }
            m_log.DebugFormat("Return Code = {0}", (int)eRet);

            return (int)eRet;
        }
    }
}
