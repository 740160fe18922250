/*
 * Base for REST controllers. It holds the request's HttpContext in RequestContext, which must be
 * set before any helper that reads the request or writes the response. GetSegments turns the URL
 * after the first app-relative folder into lowercased, space-free segments. The last two segments
 * are taken as controller and action to look up SaaS feature control and permission-control XML.
 * WriteWithPermission merges the permission, feature and system objects into a JSON reply before
 * writing it. Other helpers read query-string and JSON-body parameters, set the HTTP status and
 * decrypt RSA data.
 */
using System;
using System.Collections.Generic; //M1014-0006
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Data.SqlClient;
using System.Text;

using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Configuration;


using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Services;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPICryptographyUtility;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared;
using System.Net;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using System.Web.SessionState;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility
{
    public class RestfulServiceBaseController
    {
        protected static readonly ILog m_log = LogManager.GetLogger(typeof(RestfulServiceBaseController));
        protected RSAEncryptDecryptProvider m_RSAEncryptDecryptProvider = new RSAEncryptDecryptProvider();

        protected HttpContext m_httpContext;
        /// Get/Set protected property RequestContext at base class
        protected HttpContext RequestContext
        {
            get { return m_httpContext; }
            set { m_httpContext = value; }
        }

        protected string[] m_prefix;
        protected string[] UriPrefix
        {
            get { return m_prefix; }
            set { m_prefix = value; }
        }

        /// <summary>
        /// For the app-relative path "~/MyServices/users/create" the first part is "MyServices".
        /// With Url.AbsolutePath "/app/MyServices/users/create", the text after the last
        /// "MyServices" splits into ["users","create"]. Returns null when that first part does not
        /// occur in the URL; the search is case-sensitive.
        /// </summary>
        private string[] GetSegments(HttpRequest request)
        {
            // Controller = users Action = create
            // request.path = ~/MyServices/users/create/3000

            string AbsolutePath = request.AppRelativeCurrentExecutionFilePath.Replace("~/", "");
            string[] paths = AbsolutePath.Split('/');

            string[] segments = null;

            if (paths.Length >= 1)
            {
                string strUrl = request.Url.AbsolutePath;

                char[] delimiterChars = { '/' };
                if (strUrl.LastIndexOf(paths[0]) != -1)
                    segments = strUrl.Substring(strUrl.LastIndexOf(paths[0]) + paths[0].Length).Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
            }

            if (segments != null)
            {
                for (int i = 0; i < segments.Length; i++)
                    segments[i] = CleanSegment(segments[i]);
            }

            return segments;
            
        }

        /// <summary>
        /// Removes spaces and lowercases, so "Users List" becomes "userslist"; null passes through.
        /// </summary>
        private string CleanSegment(string segment)
        {
            if (segment == null) return null;
            return segment.Replace(" ", "").ToLower();
        }


        /// <summary>
        /// Looks the user up in Application state, keyed by the ASP_NET_SessionId cookie value. The
        /// cookie must be present, and the result is null when no entry is stored under that key.
        /// </summary>
        private CALLEDOR_MembershipUser GetUserInfo()
        {
            HttpContext ctx = this.RequestContext;
            HttpCookie cookies = ctx.Request.Cookies["ASP_NET_SessionId"];
            return (CALLEDOR_MembershipUser)ctx.ApplicationInstance.Application[cookies.Value];
        }


        /// <summary>
        /// Empty hook that derived controllers can override.
        /// </summary>
        protected virtual void InitData()
        {
        }

        /// <summary>
        /// Mode starts as GENERAL_MODE's numeric value, since format "d" gives the integer as text.
        /// It becomes the configured m_EnableSaaSMode value only when the URL has at least two
        /// segments, a feature resource matches, and the setting parses as an integer. For example,
        /// segments ["users","create"] look up controller "users", action "create" and the
        /// request's HTTP method.
        /// </summary>
        protected SaaSCtrlObject GetSaaSCtrlElements()
        {
            m_log.DebugFormat("GetSaaSCtrlElements: GetSaaSCtrlElements() >>>");
            
            SaaSCtrlObject saaSObj = new SaaSCtrlObject();
            saaSObj.mode = CALLEDORRunningMode.GENERAL_MODE.ToString("d");
            //check if it is SaaS Mode
            string enableSaaSMode = new SystemConfigurationXmlWrapper(true).GetValueByParameterName("m_EnableSaaSMode");

            SaaSFeatureControlXmlWrapper saaSFeatureControlXmlWrapper = new SaaSFeatureControlXmlWrapper(HttpContext.Current.Server.MapPath("~/App_Data/SaaSFeatureControl.xml"));
            String[] urlSegment = GetSegments(this.RequestContext.Request);
            if (urlSegment != null && urlSegment.Length >= 2)
            {
                //Template[controller]/[action]/{id}
                int controllerNumber = urlSegment.Length - 2;
                String restfulController = urlSegment[controllerNumber];
                String restfulAction = urlSegment[controllerNumber + 1];
                SaaSFeatureControlResource resource = saaSFeatureControlXmlWrapper.GetControlObjByRestfulResource(null, restfulController, HttpContext.Current.Request.HttpMethod, restfulAction);
                int enableSaaSModeValue = 0;
                if (int.TryParse(enableSaaSMode, out enableSaaSModeValue) == true)
                {
                    if (resource != null)
                    {
                        saaSObj.mode = enableSaaSModeValue.ToString();
                    }
                    else
                    {
                        saaSObj.mode = CALLEDORRunningMode.GENERAL_MODE.ToString("d");
                    }
                }
            }
            m_log.DebugFormat("GetSaaSCtrlElements: GetSaaSCtrlElements() <<<");
            return saaSObj;
        }

        /// <summary>
        /// Loads the system configuration and copies only m_strCalledorSoDist_Role into the
        /// returned object.
        /// </summary>
        protected SystemCtrlObject GetSystemCtrlElements()
        {
            m_log.DebugFormat("GetSystemCtrlElements: GetSystemCtrlElements() >>>");
            
            SystemCtrlObject systemObj = new SystemCtrlObject();
            
            SystemConfigurationXmlWrapper xml = new SystemConfigurationXmlWrapper();
            xml.LoadFromFile(string.Empty);
            systemObj.CalledorSoDist_Role = xml.GetValueByParameterName("m_strCalledorSoDist_Role");
            m_log.DebugFormat("GetSystemCtrlElements: GetSystemCtrlElements() <<<");
            return systemObj;
        }



        /// <summary>
        /// Returns false only when the URL has fewer than two segments, and true otherwise, whether
        /// or not permission was granted. On allow, it appends the enabled elements for
        /// "controller/action" as a JSON object. For example, e1 "button" and e2 "link" give
        /// {"e1":{"type":"button"},"e2":{"type":"link"}}. The text is added after any existing
        /// pCtrlObj.elements.
        /// </summary>
        protected bool getPermissionCtrlElements(String MenuId, ref PermissionCtrlObject pCtrlObj)
        {
            string connstr = ConfigurationManager.ConnectionStrings["db_CMConnectionString"].ConnectionString;
            String[] urlSegment = GetSegments(this.RequestContext.Request);
            if (urlSegment == null || urlSegment.Length < 2) return false;
            //Template[controller]/[action]/{id}
            int controllerNumber = urlSegment.Length - 2;
            String restfulController = urlSegment[controllerNumber];
            String restfulAction = urlSegment[controllerNumber + 1];

            //Permission
            PermissionControlService pService = new PermissionControlService(connstr);
            pCtrlObj.permission = pService.GetMenuPemission(new List<string> { MenuId }, this.GetUserInfo()).ToString();

            if (pCtrlObj.permission == MenuPermission.PERMISSION_ALLOW.ToString("d"))
            {
                PermissionControlXmlWrapper permissionControlWrapper = (PermissionControlXmlWrapper)XmlResourceManager.GetPermissionControlResource(HttpContext.Current.Server.MapPath("~/App_Data/PermissionControl.xml"));
                var sb = new StringBuilder();
                foreach (Element ele in permissionControlWrapper.GetEnabledElementsByMenuID(restfulController + "/" + restfulAction))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(",\"" + ele.elementID + "\":{\"type\":\"" + ele.elementType + "\"}");
                    }
                    else
                    {
                        sb.Append("{\"" + ele.elementID + "\":{\"type\":\"" + ele.elementType + "\"}");
                    }
                }
                // With no enabled elements, "{" plus the closing "}" below gives "{}".
                if (sb.Length == 0) sb.Append("{");
                pCtrlObj.elements = pCtrlObj.elements + sb.ToString() + "}";
            }

            return true;
        }

        protected void Write(string txt)
        {
            m_httpContext.Response.Write(txt);
        }

        /// <summary>
        /// txt must be a JSON object. PermissionCtrl, FeatureCtrl and SystemCtrl are added, or
        /// replace existing properties, only when the permission lookup returns true. On any
        /// exception, such as txt not parsing, the error is logged and the original txt is written
        /// unchanged.
        /// </summary>
        protected void WriteWithPermission( string txt )
        {
            PermissionCtrlObject pCtrlObj = new PermissionCtrlObject();
            try
            {
                SaaSCtrlObject saaSCtrlObj = GetSaaSCtrlElements();
                SystemCtrlObject systemCtrlobj = GetSystemCtrlElements();
                if (getPermissionCtrlElements("1010", ref pCtrlObj) == true)
                {
                    JObject jsonObj = JObject.Parse(txt);
                    if (jsonObj["PermissionCtrl"] == null)
                        jsonObj.Add("PermissionCtrl", JToken.FromObject(pCtrlObj));
                    else
                        jsonObj["PermissionCtrl"] = JToken.FromObject(pCtrlObj);

                    if (jsonObj["FeatureCtrl"] == null)
                        jsonObj.Add("FeatureCtrl", JToken.FromObject(saaSCtrlObj));
                    else
                        jsonObj["FeatureCtrl"] = JToken.FromObject(saaSCtrlObj);

                    if (jsonObj["SystemCtrl"] == null)
                        jsonObj.Add("SystemCtrl", JToken.FromObject(systemCtrlobj));
                    else
                        jsonObj["SystemCtrl"] = JToken.FromObject(systemCtrlobj);

                    txt = jsonObj.ToString();
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("RestfulServiceBaseController : WritewithPermission exception : {0}", ex.Message);
            }
            m_httpContext.Response.Write(txt);
        }

        protected string DecryptData(string encrytedData)
        {
            return m_RSAEncryptDecryptProvider.DecryptData(encrytedData);
        }

        // default action method
        public virtual void Action()
        {
            Write(" I am default !! ");
        }

        /// <summary>
        /// For example, "~/MyServices/Users/Create" becomes "myservices/users/create".
        /// </summary>
        protected string GetQueryPath()
        {
            string queryString = m_httpContext.Request.AppRelativeCurrentExecutionFilePath.Replace("~/", "").ToLower();

            return queryString;
        }

        /// <summary>
        /// A value that is not defined in HttpStatusCode, such as 999, falls back to 200. The
        /// content type becomes the handler's text/html default.
        /// </summary>
        protected void SetHttpStatus(HttpStatusCode httpStatus = HttpStatusCode.OK)
        {
            HttpStatusCode ret = HttpStatusCode.OK;
            if( Enum.IsDefined( typeof( HttpStatusCode ), httpStatus ) ) //M1012-0010
            {
                ret = (HttpStatusCode)Enum.ToObject(typeof(HttpStatusCode), httpStatus);
            }
            
            RestfulServiceBaseHandler.SetHttpResponseCode(m_httpContext.Response, (int)ret);
        }

        /// <summary>
        /// Request.Params merges query string, form, cookies and server variables. When a key has
        /// several values, only the first is returned; when the key is missing, the result is an
        /// empty string.
        /// </summary>
        protected string GetParameterFromQueryString(string key4RequestData)
        {
            string uiParameter = string.Empty;
            string[] ret = m_httpContext.Request.Params.GetValues(key4RequestData);
            if (ret != null)
            {
                uiParameter = ret[0];
            }
            m_log.DebugFormat("__{0}__: {1}: uiParam = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, uiParameter);

            return uiParameter;
        }

        /// <summary>
        /// Reads the whole body as UTF-8. Disposing the reader also closes InputStream, so this can
        /// run only once per request. The result is the value's JSON text: for body
        /// {"id":5,"name":"a"} and key "name" it returns "\"a\"". An empty body gives an empty
        /// string, while First() throws when the key is absent.
        /// </summary>
        protected string GetParametersFromHttpRequestBody(string key4RequestData)
        {
            m_log.DebugFormat("__{0}__: {1}: Enter Function, key4RequestData = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, key4RequestData);

            string parameter = string.Empty;
            string httpRequestBody = string.Empty;
            using( StreamReader reader = new StreamReader( m_httpContext.Request.InputStream, Encoding.UTF8 ) )
            {
                httpRequestBody = reader.ReadToEnd();
            }
            m_log.DebugFormat("__{0}__: {1}: httpRequestBody = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, httpRequestBody);

            JObject jsonObj = JsonConvert.DeserializeObject<JObject>(httpRequestBody);
            if (jsonObj != null)
            {
                parameter = JsonConvert.SerializeObject(jsonObj.Properties().Where(p => p.Name == key4RequestData).First().Value);
            }
            
            m_log.DebugFormat("__{0}__: {1}: Leave Function, param = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, parameter);

            return parameter;
        }
    }
}
