/*
 * Authenticates REST calls by the bearer-style token in the Authorization header, and writes JSON
 * error replies. VerifyPassed calls VerifyJWTHeader, which strips the scheme word, has
 * XWSJWTTokenFactory check the token and then has the token verify itself against the request,
 * returning the application id and name. A failed result is mapped by
 * TransferXWSResultToRestfulErrorCode into the instance's ErrorCode and StatusCode, which callers
 * read afterwards. WriteResult_InternalServerError and WriteResult_FailureError build a
 * ResponseEntity whose Meta has Result 0 and an error code. WriteResult fills an empty message
 * from a string table and writes the JSON to HttpContext.Current. GetSuperUserInfo separately
 * loads the first '_SuperUsers' row from the database as a membership user.
 */
using System;
using System.Reflection;
using System.Web;
using System.Net;
using System.Net.Http;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;

using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility.ExternalWebServiceJWTToken;


using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Bussiness;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Services;

using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness;


namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility
{
    /// <summary>
    /// ErrorCode and StatusCode start as success and OK, and only VerifyPassed changes them. A
    /// caller reads them after a false result, so each instance reflects the last verification it
    /// ran.
    /// </summary>
    public class RestfulServiceAuthentication
    {
        protected static readonly ILog m_log = LogManager.GetLogger(typeof(RestfulServiceAuthentication));
        /// <summary>
        /// Read once, when the type is first used; a later change to Config.ConnectionString is not
        /// seen by GetSuperUserInfo.
        /// </summary>
        private static string m_strConn = Config.ConnectionString;
        public GeneralError ErrorCode { get; private set; }
        public HttpStatusCode StatusCode { get; private set; }

        public class Caller
        { 
            public string ClassName;
            public string MethodName;
        }


        public RestfulServiceAuthentication()
        { 
            ErrorCode = GeneralError.ERROR_SUCCESS;
            StatusCode = HttpStatusCode.OK;
        }

        
        /// <summary>
        /// Returns true only when the header verifies, and only then overwrites appName with the
        /// token's application name. On any other outcome appName keeps the caller's value.
        /// </summary>
        public bool VerifyPassed(HttpContext ctx, ref string appName)
        {
            // When there is a body, the stream is read through and its position is put back to 0,
            // so any later reader of InputStream starts from the first byte.
            if (ctx.Request.InputStream.Length > 0)
            {
                ctx.Request.InputStream.Position = 0;
                byte[] buf = new byte[ctx.Request.InputStream.Length];
                ctx.Request.InputStream.Read(buf, 0, buf.Length);
                ctx.Request.InputStream.Position = 0;
            }

            bool bPass = false;
            XWSJWTVerificationResult vr = XWSJWTVerificationResult.JWT_VERIFY_ERROR_MISSING_HEADER;

            try
            {
                string parsedAppID;
                string parsedAppName;
                vr = VerifyJWTHeader(ctx.Request, out parsedAppID, out parsedAppName);
                if (vr != XWSJWTVerificationResult.VERIFY_PASSED)
                {
                    bPass = false;
                    // Nothing is written to the response on this path. The caller decides what to
                    // send, for example by passing StatusCode and ErrorCode to
                    // WriteResult_FailureError.
                    StatusCode = HttpStatusCode.Unauthorized;                        
                    ErrorCode  = TransferXWSResultToRestfulErrorCode(vr);                        
                }
                else
                {
                    appName = parsedAppName;
                    bPass = true;
                }
            }
            catch (Exception ex)
            {
                // Unlike the 401 path, this path writes a 500 JSON body right away, so the
                // response already holds a body when false is returned here.
                WriteResult_InternalServerError(ex);

                bPass = false;
                ErrorCode = GeneralError.ERROR_FAILED_CONNECT_CENTRAL_DB;
                StatusCode = HttpStatusCode.InternalServerError;
            }

            return bPass;
        }

        /// <summary>
        /// Maps each verification result to its one matching GeneralError; any value not listed
        /// falls to ERROR_FAILED_RETURN_BY_API.
        /// </summary>
        private GeneralError TransferXWSResultToRestfulErrorCode(XWSJWTVerificationResult jwtVerifyResult)
        {
            GeneralError err = GeneralError.ERROR_FAILED_RETURN_BY_API;
            switch (jwtVerifyResult)
            { 
                case XWSJWTVerificationResult.VERIFY_PASSED:
                    err = GeneralError.ERROR_SUCCESS;
                    break;
                case XWSJWTVerificationResult.JWT_VERIFY_ERROR_MISSING_HEADER:
                    err = GeneralError.ERROR_XWSJWTVerify_Failed_Missing_Header;
                    break;
                case XWSJWTVerificationResult.JWT_VERIFY_ERROR_BAD_TOKEN:
                    err = GeneralError.ERROR_XWSJWTVerify_Failed_Bad_Token;
                    break;
                case XWSJWTVerificationResult.JWT_VERIFY_ERROR_UNRECOGNIZED_APP:
                    err = GeneralError.ERROR_XWSJWTVerify_Failed_Unrecognized_Application;
                    break;
                case XWSJWTVerificationResult.JWT_VERIFY_ERROR_NOT_ENABLE:
                    err = GeneralError.ERROR_XWSJWTVerify_Failed_Not_Enable;
                    break;
                case XWSJWTVerificationResult.JWT_VERIFY_ERROR_AUDIENCE_NOT_MATCH:
                    err = GeneralError.ERROR_XWSJWTVerify_Failed_Audience_Not_Match;
                    break;
                case XWSJWTVerificationResult.JWT_VERIFY_ERROR_EXPIRED_TOKEN:
                    err = GeneralError.ERROR_XWSJWTVerify_Failed_Expired_Token;
                    break;
                case XWSJWTVerificationResult.JWT_VERIFY_ERROR_INVALID_IP:
                    err = GeneralError.ERROR_XWSJWTVerify_Failed_Invalid_IP;
                    break;
                case XWSJWTVerificationResult.JWT_VERIFY_ERROR_UNKNOWN:
                    err = GeneralError.ERROR_XWSJWTVerify_Failed_Unknown;
                    break;
                default:
                    err = GeneralError.ERROR_FAILED_RETURN_BY_API;
                    break;
            }
            return err;
        }



        /// <summary>
        /// Two-stage check: first the factory validates the raw token and hands back an empty token
        /// object, then that object loads and verifies its claims against the request. Both out
        /// values stay null unless both stages pass.
        /// </summary>
        private XWSJWTVerificationResult VerifyJWTHeader(  HttpRequest forHttpRequest 
                                                         , out string parsedAppIDIfVerifyPass
                                                         , out string parsedAppNameIfVerifyPass )
        {
            XWSJWTVerificationResult res = XWSJWTVerificationResult.JWT_VERIFY_ERROR_BAD_TOKEN;
            parsedAppIDIfVerifyPass = null;
            parsedAppNameIfVerifyPass = null;

            // The header indexer gives null when the header is absent, which the checks below
            // treat the same as an empty value.
            string authHeaderValue = forHttpRequest.Headers["Authorization"];
            m_log.DebugFormat("Authorization present:{0}", !string.IsNullOrEmpty(authHeaderValue));
            
            if ( !string.IsNullOrEmpty( authHeaderValue ) )
            {
                // Drops everything up to and including the first space. For example, "Bearer
                // abc.def" has its space at 6 and becomes "abc.def". With no space, or a space at
                // index 0, the value is used as is.
                int lastSpaceIndex = authHeaderValue.IndexOf(' ');
                if (lastSpaceIndex > 0)
                {
                    authHeaderValue = authHeaderValue.Substring(lastSpaceIndex + 1);
                }
            }
            // A header such as "Bearer " with nothing after the space becomes empty here and is
            // reported as a missing header rather than a bad token.
            if ( string.IsNullOrEmpty( authHeaderValue ) )
            {
                return XWSJWTVerificationResult.JWT_VERIFY_ERROR_MISSING_HEADER;
            }

            XWSJWTToken xwsToken;
            try
            {
                res = XWSJWTTokenFactory.VerifyAndGetEmptyToken( authHeaderValue, out xwsToken );
                if( res != XWSJWTVerificationResult.VERIFY_PASSED )
                {
                    return res;
                }

                // The request is passed along with the token string, so this stage can check
                // request data as well as the token.
                res = xwsToken.VerifyAndLoadJWTTokenFromTokenString( forHttpRequest, authHeaderValue );
                m_log.DebugFormat( "VerifyAndLoadJWTTokenFromTokenString result : {0}", res.ToString() );
                if( res != XWSJWTVerificationResult.VERIFY_PASSED )
                {
                    return res;
                }
            }
            catch( Exception ex )
            {
                m_log.ErrorFormat( "{0}: Exception = {1}", GetType().Name, ex.Message );
                m_log.ErrorFormat( "{0}: StackTrace = {1}", GetType().Name, ex.StackTrace );
                // Any exception in either stage is reported as a bad token; the out values stay
                // null.
                return XWSJWTVerificationResult.JWT_VERIFY_ERROR_BAD_TOKEN;
            }

            // Reached only when both stages returned VERIFY_PASSED, so res is VERIFY_PASSED here.
            parsedAppIDIfVerifyPass   = xwsToken.GetApplicationID();
            parsedAppNameIfVerifyPass = xwsToken.GetApplicationName();

            return res;
        }


        /// <summary>
        /// Logs the exception, then always reports ERROR_FAILED_CONNECT_CENTRAL_DB with HTTP 500,
        /// whatever the exception was.
        /// </summary>
        public void WriteResult_InternalServerError( Exception ex )
        {
            m_log.ErrorFormat("{0}: Exception = {1}", GetType().Name, ex.Message);
            m_log.ErrorFormat("{0}: Stack Trace = {1}", GetType().Name, ex.StackTrace);

            ResponseEntity responseEntityRes = new ResponseEntity();
            MetaEntity metaEntity = new MetaEntity();
            metaEntity.Result = 0;
            metaEntity.ErrorCode = (int)GeneralError.ERROR_FAILED_CONNECT_CENTRAL_DB;
            responseEntityRes.Meta = metaEntity;
            this.WriteResult(HttpStatusCode.InternalServerError, responseEntityRes);
        }

        public void WriteResult_FailureError(HttpStatusCode httpcode, GeneralError error)
        {
            ResponseEntity responseEntityRes = new ResponseEntity();
            MetaEntity metaEntity = new MetaEntity();
            metaEntity.Result = 0;
            metaEntity.ErrorCode = (int)error;
            responseEntityRes.Meta = metaEntity;
            WriteResult(httpcode, responseEntityRes);
        }

        /// <summary>
        /// Fills Meta.ErrorMsg from the string table when it is empty, sets status and content
        /// type, then writes the serialized entity. It needs HttpContext.Current. Exceptions are
        /// logged and not rethrown, so the caller cannot tell whether anything was written.
        /// </summary>
        public void WriteResult(HttpStatusCode responseHTTPCODE, ResponseEntity forReturnResponse)
        {
            try
            {
                if (string.IsNullOrEmpty(forReturnResponse.Meta.ErrorMsg))
                {
                    forReturnResponse.Meta.ErrorMsg = GetResultDescription(forReturnResponse);
                }

                // The status and content type are set before Write, so they are in place before
                // any body text is sent.
                SetHttpResponseCode(HttpContext.Current.Response, (int)responseHTTPCODE);
                string strResponse = string.Empty;
                if (forReturnResponse != null)
                    strResponse = JsonConvert.SerializeObject(forReturnResponse);

                HttpContext.Current.Response.Write(strResponse);
            }
            catch ( Exception ex )
            {
                m_log.ErrorFormat("{0}: Exception = {1}", GetType().Name, ex.Message);
                m_log.ErrorFormat("{0}: Stack Trace = {1}", GetType().Name, ex.StackTrace);
            }
        }

        /// <summary>
        /// Uses a JSON content type, unlike RestfulServiceBaseHandler.SetHttpResponseCode, whose
        /// default is text/html.
        /// </summary>
        public static void SetHttpResponseCode(HttpResponse response, int nHttpCode)
        {
            response.ContentType = "application/json;charset=utf-8";
            response.StatusCode = nHttpCode;
        }

        /// <summary>
        /// Returns null when no row has role '_SuperUsers'; otherwise it builds a user from the
        /// first returned row. A non-empty appName replaces the stored UserName. Null create and
        /// login times become 1900-01-01, and IsActivate maps to true only for the text "1".
        /// Convert.ToInt32 throws if Category is empty or not numeric.
        /// </summary>
        public static CALLEDOR_MembershipUser GetSuperUserInfo(string appName)
        {
            m_log.DebugFormat("__{0}__: Enter {1} >>>", MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);

            CALLEDOR_MembershipUser memberShipUserObj = null;

            string strSQL = @"SELECT TOP 1 * FROM v_UserInfo WITH(NOLOCK) WHERE RoleName='_SuperUsers'";

            using (SqlDataAdapter sqlDA = new SqlDataAdapter(strSQL, m_strConn))
            {
                DataTable dt = new DataTable();
                sqlDA.Fill(dt);

                if (dt.Rows.Count > 0)
                {
                    memberShipUserObj = new CALLEDOR_MembershipUser(
                                                                    strContentGuid                 : string.Empty,
                                                                    strUserGuid                    : dt.Rows[0]["UserGuid"].ToString(),   
                                                                    strUserName                    : (string.IsNullOrEmpty(appName)) ? dt.Rows[0]["UserName"].ToString() : appName, //M1014-0006 : We need the app name query from cache
                                                                    strRoleDisplayName             : dt.Rows[0]["RoleDisplayName"].ToString(),
                                                                    strDomainName                  : dt.Rows[0]["DomainName"].ToString(),
                                                                    strFullName                    : dt.Rows[0]["FullName"].ToString(),
                                                                    strUserMail                    : dt.Rows[0]["MailAddress"].ToString(),
                                                                    strPhoneNumber                 : dt.Rows[0]["PhoneNumber"].ToString(),
                                                                    strMobilePhone                 : dt.Rows[0]["MobilePhoneNumber"].ToString(),
                                                                    CreateDate                     : (dt.Rows[0]["CreateTime"] == DBNull.Value) ? DateTime.Parse( "1900-01-01 00:00:00.000" ) : (DateTime)dt.Rows[0]["CreateTime"], //Cannot convert DBNull to value type DateTime : M1014-0006
                                                                    LastLoginDate                  : (dt.Rows[0]["LastLoginTime"] == DBNull.Value) ? DateTime.Parse( "1900-01-01 00:00:00.000" ) : (DateTime)dt.Rows[0]["LastLoginTime"], //Cannot convert DBNull to value type
                                                                    blAdminCheck                   : (dt.Rows[0]["IsActivate"].ToString() == "1") ? true : false,
                                                                    strCreatorGuid                 : dt.Rows[0]["CreatorGuid"].ToString(),
                                                                    strSysTreeRootGuid             : dt.Rows[0]["CMGuid"].ToString(),
                                                                    i32TypeCategoty                : Convert.ToInt32 ( dt.Rows[0]["Category"].ToString() ),
                                                                    strMemberofGroup               : dt.Rows[0]["CategoryDisplayName"].ToString(),
                                                                    strObjectGuid                  : dt.Rows[0]["ObjectGuid"].ToString(),
                                                                    strBaseDB                      : dt.Rows[0]["BaseDN"].ToString(),
                                                                    userFrom                       : UserFrom.WebAPI
                                                                );
                }
            }
            m_log.DebugFormat("__{0}__: Exit {1} <<<", MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
            return memberShipUserObj;
        }

        /// <summary>
        /// Looks the message up in the "APIErrorMessage" table by the GeneralError name of
        /// Meta.ErrorCode. For example, the number of ERROR_XWSJWTVerify_Failed_Bad_Token gives the
        /// key "ERROR_XWSJWTVerify_Failed_Bad_Token". A number that is not defined in GeneralError
        /// yields a null name.
        /// </summary>
        private string GetResultDescription( ResponseEntity forReturnResponse )
        {
            // default
            string strErrorID = "APIErrorMessage";
            StringTableUtility stringtableObj = StringTableUtility.Instance;

            m_log.DebugFormat( "Error:{0}", Enum.GetName( typeof(GeneralError), forReturnResponse.Meta.ErrorCode ) );
            string strErrorMsg = stringtableObj.GetDisplayNameByID( strErrorID, Enum.GetName( typeof( GeneralError ), forReturnResponse.Meta.ErrorCode ) );
            m_log.DebugFormat( "strErrorMsg:{0}", strErrorMsg );

            return strErrorMsg;
        }
    }
}
