/*
 * Hands out the command helper objects, with one Create and Set pair per helper kind. Each kind
 * keeps a static override field. Create returns that override when it is non-null; otherwise it
 * builds a fresh default object on every call, so defaults are not cached and two calls yield
 * separate instances. Set stores a replacement that every later Create call in the process shares
 * until it is changed, and passing null brings the default back. Because the fields are static, an
 * override set by one caller affects all callers, so code that sets one has to clear it again when
 * done.
 */
using CommandUtil.Builder;
using Core.Utility.CommandUtil.Helper.File;
using Core.Utility.CommandUtil.Util;
using Core.Utility.CommandUtil.Util.Interface;
using Newtonsoft.Json.Linq;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Utility.CommandUtil
{
    /// <summary>
    /// Holds no instance members; each helper kind is a static field plus a Create and Set method.
    /// </summary>
    public class CommandUtilFactory
    {
        // User Util.
        static IUserUtil m_UserUtil;
        /// <summary>
        /// When an override is set, userInfo is ignored and the override is returned as it is.
        /// Otherwise userInfo goes to the new UserUtil, so each call gets an object bound to the
        /// user passed in.
        /// </summary>
        public static IUserUtil CreateUserUtil(TMCM_UserInfo userInfo)
        {
            if (null != m_UserUtil)
            {
                return m_UserUtil;
            }

            return new UserUtil(userInfo);
        }
        /// <summary>
        /// Setting null makes CreateUserUtil go back to building a new UserUtil from its argument.
        /// </summary>
        public static void SetUserUtil(IUserUtil value)
        {
            m_UserUtil = value;
        }

        // Account Util
        static IAccountUtil m_AccountUtil = null;
        /// <summary>
        /// m_AccountUtil starts as null, so until SetAccountUtil is called each call returns a new
        /// AccountUtil.
        /// </summary>
        public static IAccountUtil CreateAccountUtil()
        {
            if (null != m_AccountUtil)
            {
                return m_AccountUtil;
            }

            return new AccountUtil();
        }
        public static void SetAccountUtil(IAccountUtil value)
        {
            m_AccountUtil = value;
        }

        /// <summary>
        /// Starts null, and only SetAgentUtil changes it.
        /// </summary>
        static IAgentUtil m_agentUtil = null;
        public static IAgentUtil CreateAgentUtil()
        {
            if (m_agentUtil != null)
            {
                return m_agentUtil;
            }

            return new AgentUtil();
        }
        public static void SetAgentUtil(IAgentUtil agentUtil)
        {
            m_agentUtil = agentUtil;
        }

        static AScanFileHelper m_scanFileHelper = null;
        /// <summary>
        /// The default ScanFileHelper is returned through the AScanFileHelper type, so callers see
        /// only the members of that type.
        /// </summary>
        public static AScanFileHelper CreateScanFileHelper()
        {
            if (m_scanFileHelper != null)
            {
                return m_scanFileHelper;
            }

            return new ScanFileHelper();
        }
        public static void SetScanFileHelper(AScanFileHelper scanFileHelper)
        {
            m_scanFileHelper = scanFileHelper;
        }

        static ATaskUtil m_taskUtil = null;
        /// <summary>
        /// With no override, each call creates a separate TaskUtil, so state held by one caller's
        /// object is not seen through another's.
        /// </summary>
        public static ATaskUtil CreateTaskUtil()
        {
            if (m_taskUtil != null)
            {
                return m_taskUtil;
            }

            return new TaskUtil();
        }
        public static void SetTaskUtil(ATaskUtil taskUtil)
        {
            m_taskUtil = taskUtil;
        }

        /// <summary>
        /// The server and server-alive helpers are kept in separate fields, so replacing one leaves
        /// the other on its default.
        /// </summary>
        static IServerUtil m_serverUtil = null;
        public static IServerUtil CreateServerUtil()
        {
            if (m_serverUtil != null)
            {
                return m_serverUtil;
            }

            return new ServerUtil();
        }
        public static void SetServerUtil(IServerUtil serverUtil)
        {
            m_serverUtil = serverUtil;
        }

        static IServerAliveInfoUtil m_serverAliveInfoUtil = null;
        public static IServerAliveInfoUtil CreateServerAliveInfoUtil()
        {
            if (m_serverAliveInfoUtil != null)
            {
                return m_serverAliveInfoUtil;
            }

            return new ServerAliveInfoUtil();
        }
        public static void SetServerAliveInfoUtil(IServerAliveInfoUtil serverAliveInfoUtil)
        {
            m_serverAliveInfoUtil = serverAliveInfoUtil;
        }

        /// <summary>
        /// The request and response helpers are likewise independent, and a caller that wants both
        /// replaced must call both setters.
        /// </summary>
        static IRequestUtil m_requestUtil = null;
        public static IRequestUtil CreateRequestUtil()
        {
            if (m_requestUtil != null)
            {
                return m_requestUtil;
            }

            return new RequestUtil();
        }
        public static void SetRequestUtil(IRequestUtil requestUtil)
        {
            m_requestUtil = requestUtil;
        }

        static IResponseUtil m_responseUtil = null;
        public static IResponseUtil CreateResponseUtil()
        {
            if (m_responseUtil != null)
            {
                return m_responseUtil;
            }

            return new ResponseUtil();
        }
        public static void SetResponseUtil(IResponseUtil responseUtil)
        {
            m_responseUtil = responseUtil;
        }

        /// <summary>
        /// Each of the three scan helpers below has its own override, and setting one affects
        /// neither the others nor the scan file helper above.
        /// </summary>
        static IScanSummaryUtil m_scanSummaryUtil = null;
        public static IScanSummaryUtil CreateScanSummaryUtil()
        {
            if (m_scanSummaryUtil != null)
            {
                return m_scanSummaryUtil;
            }

            return new ScanSummaryUtil();
        }
        public static void SetScanSummaryUtil(IScanSummaryUtil scanSummaryUtil)
        {
            m_scanSummaryUtil = scanSummaryUtil;
        }

        static IScanScheduleUtil m_scanScheduleUtil = null;
        public static IScanScheduleUtil CreateScanScheduleUtil()
        {
            if (m_scanScheduleUtil != null)
            {
                return m_scanScheduleUtil;
            }

            return new ScanScheduleUtil();
        }
        public static void SetScanScheduleUtil(IScanScheduleUtil scanScheduleUtil)
        {
            m_scanScheduleUtil = scanScheduleUtil;
        }

        static IScanCriteriaUtil m_scanCriteriaUtil = null;
        public static IScanCriteriaUtil CreateScanCriteriaUtil()
        {
            if (m_scanCriteriaUtil != null)
            {
                return m_scanCriteriaUtil;
            }

            return new ScanCriteriaUtil();
        }
        public static void SetScanCriteriaUtil(IScanCriteriaUtil scanCriteriaUtil)
        {
            m_scanCriteriaUtil = scanCriteriaUtil;
        }

        /// <summary>
        /// Same pattern again: null means a new CookieUtil on every call.
        /// </summary>
        static ICookieUtil m_cookieUtil = null;
        public static ICookieUtil CreateCookieUtil()
        {
            if (m_cookieUtil != null)
            {
                return m_cookieUtil;
            }

            return new CookieUtil();
        }
        public static void SetCookieUtil(ICookieUtil cookieUtil)
        {
            m_cookieUtil = cookieUtil;
        }

        static IAuditingUtil m_auditingUtil = null;
        public static IAuditingUtil CreateAuditingUtil()
        {
            if (m_auditingUtil != null)
            {
                return m_auditingUtil;
            }

            return new AuditingUtil();
        }
        public static void SetAuditingUtil(IAuditingUtil auditingUtil)
        {
            m_auditingUtil = auditingUtil;
        }

        /// <summary>
        /// A replacement set here is handed to every later caller asking for process termination,
        /// not just to the one that set it.
        /// </summary>
        static IProcessTerminationUtil m_processTerminationUtil = null;
        public static IProcessTerminationUtil CreateProcessTerminationUtil()
        {
            if (m_processTerminationUtil != null)
            {
                return m_processTerminationUtil;
            }

            return new ProcessTerminationUtil();
        }
        public static void SetProcessTerminationUtil(IProcessTerminationUtil processTerminationUtil)
        {
            m_processTerminationUtil = processTerminationUtil;
        }

        static IStringUtil m_stringUtil = null;
        public static IStringUtil CreateStringUtil()
        {
            if (m_stringUtil != null)
            {
                return m_stringUtil;
            }

            return new StringUtil();
        }
        public static void SetStringUtil(IStringUtil stringUtil)
        {
            m_stringUtil = stringUtil;
        }

        static ICrontabUtil m_crontabUtil = null;
        public static ICrontabUtil CreateCrontabUtil()
        {
            if (m_crontabUtil != null)
            {
                return m_crontabUtil;
            }

            return new CrontabUtil();
        }
        public static void SetCrontabUtil(ICrontabUtil crontabUtil)
        {
            m_crontabUtil = crontabUtil;
        }

        static IUploadedFileUtil m_uploadedFileUtil = null;
        public static IUploadedFileUtil CreateUploadedFileUtil()
        {
            if (m_uploadedFileUtil != null)
            {
                return m_uploadedFileUtil;
            }

            return new UploadedFileUtil();
        }
        public static void SetUploadedFileUtil(IUploadedFileUtil uploadedFileUtil)
        {
            m_uploadedFileUtil = uploadedFileUtil;
        }

        /// <summary>
        /// This is the factory's own path to DatetimeUtil. ADEDetectionUtil constructs its
        /// DatetimeUtil directly, so an override set here does not reach it.
        /// </summary>
        static IDatetimeUtil m_datetimeUtil = null;
        public static IDatetimeUtil CreateDatetimeUtil()
        {
            if (m_datetimeUtil != null)
            {
                return m_datetimeUtil;
            }

            return new DatetimeUtil();
        }
        public static void SetDatetimeUtil(IDatetimeUtil datetimeUtil)
        {
            m_datetimeUtil = datetimeUtil;
        }

        static IConfigUtil m_configUtil = null;
        public static IConfigUtil CreateConfigUtil()
        {
            if (m_configUtil != null)
            {
                return m_configUtil;
            }

            // Unlike the other defaults, no object is constructed here. The call is delegated to
            // ConfigUtil.GetInstance(), so that method decides what is returned and whether
            // repeated calls share one object.
            return ConfigUtil.GetInstance();
        }
        /// <summary>
        /// An override set here is returned instead of the ConfigUtil.GetInstance() result.
        /// </summary>
        public static void SetConfigUtil(IConfigUtil configUtil)
        {
            m_configUtil = configUtil;
        }

        static IVariableUtil m_VariableUtil = null;
        public static IVariableUtil CreateVariableUtil()
        {
            if (null != m_VariableUtil)
            {
                return m_VariableUtil;
            }

            return new VariableUtil();
        }
        public static void SetVariableUtil(IVariableUtil value)
        {
            m_VariableUtil = value;
        }

        static IADEDetectionUtil m_ADEDetectionUtil = null;
        /// <summary>
        /// The default is the class that reads detection logs and adds the securityAgentTimestamp
        /// column, so an override also replaces that column step.
        /// </summary>
        public static IADEDetectionUtil CreateADEDetectionUtil()
        {
            if (null != m_ADEDetectionUtil)
            {
                return m_ADEDetectionUtil;
            }

            return new ADEDetectionUtil();
        }
        public static void SetADEDetectionUtil(IADEDetectionUtil value)
        {
            m_ADEDetectionUtil = value;
        }

        static IPageNotificationUtil m_PageNotificationUtil = null;
        public static IPageNotificationUtil CreatePageNotificationUtil()
        {
            if (null != m_PageNotificationUtil)
            {
                return m_PageNotificationUtil;
            }

            return new PageNotificationUtil();
        }
        public static void SetPageNotificationUtil(IPageNotificationUtil value)
        {
            m_PageNotificationUtil = value;
        }

        static IACInfoUtil m_ACInfoUtil = null;
        public static IACInfoUtil CreateACInfoUtil()
        {
            if (null != m_ACInfoUtil)
            {
                return m_ACInfoUtil;
            }

            return new ACInfoUtil();
        }
        public static void SetACInfoUtil(IACInfoUtil value)
        {
            m_ACInfoUtil = value;
        }

        // CAS INFO Builder.
        static ICasInfoBuilder m_CasInfoBuilder = null;
        /// <summary>
        /// Both arguments are used only to construct the default CasInfoBuilder. An override is
        /// returned without ever seeing outputDataContentJObjectNoCasInfo or casEnabled, so it must
        /// carry its own content.
        /// </summary>
        public static ICasInfoBuilder CreateCasInfoBuilder(JObject outputDataContentJObjectNoCasInfo, bool casEnabled)
        {
            if (null != m_CasInfoBuilder)
            {
                return m_CasInfoBuilder;
            }

            return new CasInfoBuilder(outputDataContentJObjectNoCasInfo, casEnabled);
        }
        public static void SetCasInfoBuilder(ICasInfoBuilder value)
        {
            m_CasInfoBuilder = value;
        }

        // CAS Mail Util.
        static ICasMailUtil m_casMailUtil = null;
        public static ICasMailUtil CreateCasMailUtil()
        {
            if (null != m_casMailUtil)
            {
                return m_casMailUtil;
            }

            return new CasMailUtil();
        }
        /// <summary>
        /// Setting null restores a new CasMailUtil per call, as with every other pair in this
        /// class.
        /// </summary>
        public static void SetCasMailUtil(ICasMailUtil value)
        {
            m_casMailUtil = value;
        }


    }
}
