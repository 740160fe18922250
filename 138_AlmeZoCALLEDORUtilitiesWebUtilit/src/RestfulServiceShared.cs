// Declared nowhere in the product's code: written from the callers in 138 (filters, base controller,
// RestfulServiceAuthentication, RestfulServiceBaseController), 047, 086, 115, 148, 150 and 137/109
// (PermissionControlService), with only the members they use. The response envelope of the console's
// Web API: Meta {Result, ErrorCode, ErrorMsg}, Data, and the control object naming user, controller,
// action and method. GeneralError also holds the members 093/061 use.
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using Newtonsoft.Json;

namespace AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared
{
    public enum GeneralError
    {
        UNDEFINE_ERROR = -1,
        Success = 0, ERROR_OK = 0, ERROR_SUCCESS = 0, RESTFUL_SUCCESS = 0,
        General_Error = 1, Unexpected_Error = 2, Database_Operate_Error = 3,
        ERROR_FAIL = 100, ERROR_INTERNAL_ERROR, ERROR_FAILED_CONNECT_CENTRAL_DB, ERROR_FAILED_RETURN_BY_API,
        ERROR_RESTFUL_CONNECTTION_FAILED, ERROR_RESTFUL_DATA_NOT_AVAILABLE, ERROR_RESTFUL_INTERNAL_SERVER_ERROR,
        ERROR_XWSJWTVerify_Failed_Missing_Header = 200, ERROR_XWSJWTVerify_Failed_Bad_Token,
        ERROR_XWSJWTVerify_Failed_Unrecognized_Application, ERROR_XWSJWTVerify_Failed_Not_Enable,
        ERROR_XWSJWTVerify_Failed_Audience_Not_Match, ERROR_XWSJWTVerify_Failed_Expired_Token,
        ERROR_XWSJWTVerify_Failed_Invalid_IP, ERROR_XWSJWTVerify_Failed_Unknown,
        RESTFUL_ERROR_BAD_REQUEST = 300, RESTFUL_ERROR_USER_NOT_AUTHENTICATED, RESTFUL_ERROR_USER_NOT_PERMITTED,
        RESTFUL_ERROR_UNSUPPORTED_MED, RESTFUL_ERROR_SYSTEM_ERROR,
        Invalid = 400, Database, Generic, Internal, InnerError, InternalServerError, DatabaseOperationException,
        MSG_RET_SYSTEM_ERROR = 500, MSG_RET_USERID_ERROR, MSG_RET_INVALID_EXPIRY_TIME, MSG_RETURN_USER_DEFINE_IMA,
        SA_INVALID_INPUT = 600, SA_INTERNAL_SERVER_ERROR, WCUARD_ERR_PARM_INVALID,
        // 095 (MDR back end)
        EverythingWasFine = 0, m_GE_SUCCESS = 0, m_GE_UNKNOWN_ERROR = 700, m_GE_DATABASE_EXECUTE_FAILED, WrongPendingTaskAction,
        // 033 (licence back end)
        Exception, InvalidRequest,
        // 099 (IOC data services)
        DBError = 800, InternalError, RequireFormatCorrect, NoFilesAdded, SqlException_Fail, UnknownInternalError,
        WrongParameterError, FilesAreUploadedFail, FailedtoAccessDatabase, InvalidParameter, ConnectSiteIOCsNoFilesAdded,
    }

    /// <summary>Scope an action of PermissionControl.xml may be called from (its InvokePermission attribute).</summary>
    public enum RESTFUL_AVAILABLE_SCOPE { Backend = 0, Frontend = 1, All = 2 }

    public enum MenuPermission { PERMISSION_ALLOW = 2 }

    public enum CALLEDORRunningMode { GENERAL_MODE = 0 }

    /// <summary>099 casts it to enUserOperationResult (0 failed, 1 succeeded); its partial result only names a message.</summary>
    public enum OperationStatus
    {
        FAIL = 0, OK = 1,
        Unsuccessful = 0, Fail = 0, Failure = 0, Successful = 1, Success = 1, PartiallySuccessful = 2, Partial = 2, SecondTierHandled = 2
    }

    public class MetaEntity
    {
        public int Result { get; set; }
        public int ErrorCode { get; set; }
        public string ErrorMsg { get; set; }
    }

    public class CtrlObject
    {
        public string UserName { get; set; }
        public string Controller { get; set; }
        public string Action { get; set; }
        public string Method { get; set; }
    }

    public class ResponseEntity
    {
        public MetaEntity Meta { get; set; }
        public CtrlObject CtrlObject { get; set; }
        public object Data { get; set; }
        [JsonIgnore]
        public HttpStatusCode HttpStatus { get; set; } = HttpStatusCode.OK;
    }

    public class PermissionCtrlObject
    {
        public string permission { get; set; }
        public string elements { get; set; }
    }

    public class SaaSCtrlObject
    {
        public string mode { get; set; }
    }

    public class SystemCtrlObject
    {
        public string CalledorSoDist_Role { get; set; }
    }
}

namespace AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Services
{
    /// <summary>An error code with its message and the HTTP status it answers with.</summary>
    public class RestfulInnerExceptionService
    {
        public GeneralError ErrorCode { get; private set; }
        public string ErrorMessage { get; private set; }

        public RestfulInnerExceptionService(GeneralError errorCode, string errorMessage = "")
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }

        public int GetErrorCode()
        {
            return (int)ErrorCode;
        }

        public HttpStatusCode HttpStatus
        {
            get
            {
                switch (ErrorCode)
                {
                    case GeneralError.Success: return HttpStatusCode.OK;
                    case GeneralError.Invalid: case GeneralError.RESTFUL_ERROR_BAD_REQUEST: case GeneralError.SA_INVALID_INPUT:
                    case GeneralError.WCUARD_ERR_PARM_INVALID: case GeneralError.MSG_RET_INVALID_EXPIRY_TIME: case GeneralError.MSG_RET_USERID_ERROR:
                    case GeneralError.RequireFormatCorrect: case GeneralError.WrongParameterError: case GeneralError.InvalidParameter:
                        return HttpStatusCode.BadRequest;
                    case GeneralError.RESTFUL_ERROR_USER_NOT_AUTHENTICATED: return HttpStatusCode.Unauthorized;
                    case GeneralError.RESTFUL_ERROR_USER_NOT_PERMITTED: return HttpStatusCode.Forbidden;
                    default: return HttpStatusCode.InternalServerError;
                }
            }
        }
    }

    /// <summary>Builds the response envelope.</summary>
    public class RestfulResponseHelperService
    {
        public ResponseEntity Response { get; private set; } = new ResponseEntity { Meta = new MetaEntity { Result = 1 } };

        public RestfulResponseHelperService() { }

        public RestfulResponseHelperService(object data) : this(data, null) { }

        public RestfulResponseHelperService(object data, RestfulInnerExceptionService error)
        {
            CreateResponseData(data, error);
        }

        /// <summary>Result 1 and ErrorCode 0 on success; Result 0 and the code otherwise.</summary>
        public void CreateMeta(RestfulInnerExceptionService error)
        {
            bool ok = error == null || error.ErrorCode == GeneralError.Success;
            Response.Meta = new MetaEntity { Result = ok ? 1 : 0, ErrorCode = ok ? 0 : (int)error.ErrorCode, ErrorMsg = error == null ? null : error.ErrorMessage };
            Response.HttpStatus = error == null ? HttpStatusCode.OK : error.HttpStatus;
        }

        public void CreateData(object data)
        {
            Response.Data = data;
        }

        public void CreateResponseData(object info, RestfulInnerExceptionService serviceErrorInfo = null)
        {
            CreateMeta(serviceErrorInfo);
            CreateData(info);
        }

        public void CreateCtrlObject(CALLEDOR_MembershipUser user, string controller, string action, string method)
        {
            Response.CtrlObject = new CtrlObject { UserName = user == null ? null : user.UserName, Controller = controller, Action = action, Method = method };
        }
    }

    /// <summary>A user's permission on console menus (sp_QueryMenuPermission, as 049's role provider calls it).</summary>
    public class PermissionControlService
    {
        private readonly string m_conn;

        public PermissionControlService(string connectionString)
        {
            m_conn = connectionString;
        }

        /// <summary>The highest permission the user has on any of the menus; 0 when none.</summary>
        public int GetMenuPemission(List<string> menuIDs, CALLEDOR_MembershipUser user)
        {
            int permission = 0;
            using (SqlConnection conn = new SqlConnection(m_conn))
            {
                conn.Open();
                foreach (string menuID in menuIDs)
                {
                    using (SqlCommand cmd = new SqlCommand("sp_QueryMenuPermission", conn) { CommandType = CommandType.StoredProcedure })
                    {
                        cmd.Parameters.Add("@accguid", SqlDbType.Char, 36).Value = user.UserGuid;
                        cmd.Parameters.Add("@menuid", SqlDbType.NVarChar, 10).Value = menuID;
                        object value = cmd.ExecuteScalar();
                        if (value != null && value != System.DBNull.Value && (int)value > permission)
                            permission = (int)value;
                    }
                }
            }
            return permission;
        }
    }
}

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility
{
    /// <summary>A REST resource that the SaaS mode controls (RestfulServiceBaseController).</summary>
    public class SaaSFeatureControlResource
    {
        public string Path { get; set; }
        public string Method { get; set; }
        public string Action { get; set; }
    }

    /// <summary>
    /// App_Data/SaaSFeatureControl.xml: &lt;calledor&gt;&lt;RestfulResources&gt;&lt;resource Path="controller"
    /// Method="GET" Action="action"/&gt;... (names in any case; Method may list several verbs).
    /// </summary>
    public class SaaSFeatureControlXmlWrapper
    {
        private readonly System.Xml.XmlDocument m_doc = new System.Xml.XmlDocument { XmlResolver = null };

        public SaaSFeatureControlXmlWrapper(string file)
        {
            m_doc.Load(file);
        }

        /// <summary>The resource of that controller, method and action, or null; product is not used.</summary>
        public SaaSFeatureControlResource GetControlObjByRestfulResource(string product, string controller, string method, string action)
        {
            foreach (System.Xml.XmlElement e in m_doc.SelectNodes("/calledor/RestfulResources/resource"))
                if (string.Equals(e.GetAttribute("Path"), controller, System.StringComparison.OrdinalIgnoreCase)
                    && string.Equals(e.GetAttribute("Action"), action, System.StringComparison.OrdinalIgnoreCase)
                    && e.GetAttribute("Method").ToUpper().Contains(method.ToUpper()))
                    return new SaaSFeatureControlResource { Path = e.GetAttribute("Path"), Method = e.GetAttribute("Method"), Action = e.GetAttribute("Action") };
            return null;
        }
    }
}
