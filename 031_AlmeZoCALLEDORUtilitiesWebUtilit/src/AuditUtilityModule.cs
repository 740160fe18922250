using System;
using System.Text;
using System.IO;
using System.Data;
using System.Data.SqlClient;

using log4net;

using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities
{
	/// <summary>
	/// enAuditEventID is a enum structure which definned all the audit evetn ID used by CALLEDOR.
	/// </summary>
    public enum enAuditEventID
    {
		Default = 0,

		//User Management //1000
		UserLogOn = 1001,
		UserLogOff = 1002,
		UserLogOnBy2FA = 1003,
		UserLogOnUnsuccessful = 1005,
		CreateNewUser = 1011,
		EditUser = 1012,
		DeleteUser = 1013,
		ImportADUserOrGroup = 1014,
		EditMyAccount = 1017,
		EditSystemWorkHour = 1021,
		EditEntityWorkHour = 1022,
		EditSystemHeartbeatFrequency = 1023,
		EditGeneralSetting = 1024,
		EditSmartProtectionNetworkSetting = 1025,
		EditSystemHeartbeatFailRetry = 1027,
		DeleteEntity = 1032,
		RenameEntity = 1033,
		MoveEntity = 1041,
		StartCascading = 1042,
        StopCascading = 1043,
		AddFolder = 1051,
		RenameFolder = 1052,
		DeleteFolder = 1053,
		MoveFolder = 1054,
		EditUserAccessLogSetting = 1060,
		EditSystemEventLogSetting = 1061,
		ExternalWebServiceAccountAddApplication = 1081,
		ExternalWebServiceAccountEditApplication = 1082,
		ExternalWebServiceAccountDeleteApplication = 1083,
		ExternalWebServiceAccountEnableApplication = 1084,
		ExternalWebServiceAccountDisableApplication = 1085,

		//2000
		CALLEDORInternalLog = 2001,

		//Query //2100
		CreateAdHocQueryPrifle = 2100,
		ModifyAdHocQueryPrifle = 2101,
		DeleteAdHocQueryPrifle = 2102,
		ShareAdHocQueryPrifle = 2103,
		DenyShareAdHocQueryPrifle = 2104,

		//Template //2200
		CreateTemplate = 2200,
		ModifyTemplate = 2201,
		DeleteTemplate = 2202,

		//Schedule Task //2300
		CreateScheduleSubscription = 2300,
		ModifyScheduleSubscription = 2301,
		DeleteScheduleSubscription = 2302,
		StartReportScheduleTask = 2305,
		StopReportScheduleTask = 2306,

		//One Time Task //2400
		CreateOnetimeSubscription = 2400,
		DeleteOnetimeSubscription = 2401,
		DeleteReportInstance = 2402,

		//Update Deploy //2500
		EditUpdateDeploySetting = 2502,
		EditEventCenterSetting = 2503,
		EditWorldVirusTrackingSetting = 2504,

		//Log Management //2600
		ModifyLogAggregationRule = 2601,
		ModifyLoginFailedProtection = 2603,
		UnsuccessfulLogon = 2605,
		UnlockAccount = 2606,
		UnlockAccountBySystem = 2607,

		//Account Type //2700
		CreateNewAccountType = 2700,
		ModifiedAccountType = 2701,
		DeletedAccountType = 2702,

		//AC //2800
		AddAndDeployAC = 2800,
		RedeployedAC = 2801,
		DeletedAC = 2802,
		
		//Update Source //2900
        DeploymentPlanCreate = 2900,
        DeploymentPlanModify = 2901,
        DeploymentPlanDelete = 2902,
        ScheduleDownloadModify = 2903,
        ManualDownloadModify = 2904,
        EnableTMProductSetting = 2905,
        DisableTMProductSetting = 2906,
        SyncNowTMProduct = 2907,
        EnableTippingPointSyncSetting = 2908,
        DisableTippingPointSyncSetting = 2909,
        SyncNowTippingPoint = 2910,
        RegisterHubControlManager = 2911,
        UnregisterHubControlManager = 2912,
        EditSyncHubPeriodSetting = 2913,
        EditTippingPointSyncSetting = 2914,
        EditScheduleDownloadExceptionList = 3000,

		// system maintain 3001
		ConfigurationReplication = 3001,

		//Security Object //3010
		SOManagement_ChangeDefaultScanAction = 3010,	
		SOManagement_ChangeSOScanAction = 3011,
		SOManagement_ImportVASO = 3012, 
		SOManagement_AddToException = 3013, 
		SOManagement_ExpireNow = 3014,
		SOManagement_ExceptionAdd = 3015,
		SOManagement_ExceptionDelete = 3016,
		SOManagement_UserDefineSOAdd = 3017,
		SOManagement_UserDefineSOEdit = 3018,
		SOManagement_UserDefineSODelete = 3019,
		SOManagement_NeverExpire = 3020,
		SOManagement_ImportUserDefineSO = 3032,

		//Log Maintenance
		LogMaintain_Enable = 3200,
		LogMaintain_Disabled = 3201,
		LogMaintain_Deleted_Maually = 3202,
		LogMaintain_SettingInfo = 3203,

		//Quick Start
		FavoriteLink_AddFavoriteLink = 3204,
		FavoriteLink_DeleteFavoriteLink = 3205,

		InventoryView_AddNoteByMachineID = 3301, 
		InventoryView_IsolateEndpoint = 3302, 
		InventoryView_RestoreEndpoint = 3303,
		InventoryView_AssessImpact = 3310,
		InventoryView_RelocateEndpoint = 3321, 
		InventoryView_UninstallAgent = 3322,
		
		ADWidgetSettings_ChangeLayer = 3330,
		ADWidgetSettings_SaveADConnectionSetting = 3331,
		ADWidgetSettings_SyncNow = 3332,
		ADWidgetSettings_AddCustomDepartment = 3333,
		ADWidgetSettings_DeleteCustomDepartment = 3334,
		ADWidgetSettings_AddCustomSite = 3335,
		ADWidgetSettings_DeleteCustomSite = 3336,

		PolicyManagement_CreatePolicy = 4000,
        PolicyManagement_EditPolicy = 4001,
        PolicyManagement_DeletePolicy = 4002,
        PolicyManagement_ChangeSortingRoleOrder = 4003,
        PolicyManagement_ImportPolicy = 4004,
        PolicyManagement_UpdateOwner = 4005,
        PolicyManagement_UpdateOnlineUpdateAgentSetting = 4006,
		PolicyManagement_DeletePolicyResourceMapping = 4007,

		DlpIncident_DownloadFile = 5000,
		DlpIncident_ChangeStatusAndComment = 5001,
		InventoryView_UpdateActionStatus = 5002,
        DwellTime_DismissLog = 5003,

		//ITA tag
		TagIncident_AddTag = 6001, 
		TagIncident_DeleteTag = 6002, 
		TagIncident_EditTag = 6003, 
		TagIncident_AddUsersEndpointsToTag = 6004, 
		TagIncident_DeleteUsersEndpointsFromTag = 6005, 

		//ITA filter
		FilterIncident_AddFilter = 6101, 
		FilterIncident_DeleteFilter = 6102, 
		FilterIncident_EditFilterName = 6103, 
		FilterIncident_EditFilter = 6104, 
		
		//ITA Resolution
		InventoryView_ResolveDetection = 6201, 
		InventoryView_UnResolveDetection = 6202, 
		InventoryView_ResolveAll = 6203, 
		InventoryView_UndoResolveAll = 6204, 

		//label
		LabelIncident_EditLabel = 6301, 

		//positive WSA
		WSIAddServer = 7001, 
		WSIEditServer = 7002, 
		WSIDeleteServer = 7003, 

		//saas Wsa
		WSISaasAddServer = 7004, 
		WSISaasDeleteServer = 7005,
		
		//Custom Dashboard
		WGFAddNewTab = 8001,
		WGFDelTab = 8002,
		WGFAddWidget = 8003,
		WGFDelWidget = 8004,
		WGFSaveWidgetSetting = 8005,
		WGFRenameTab = 8006,

		//Notification
		Notification_EnableEvent = 9001,
		Notification_DisableEvent = 9002,
		Notification_Test_Connection = 9003,

		//Two-Factor Authentication
		TwoFactorAuth_Enable = 10001,
		TwoFactorAuth_Disable = 10002,
		TwoFactorAuth_SendConfirmationMail = 10003,
		TwoFactorAuth_SendEmergencyMail = 10004,
		TwoFactorAuth_ResetSecretToken = 10005,

        //MDR
        MDR_Register = 11001,
        MDR_Unregsiter = 11002,
        MDR_SaveSettings = 11003,
        MDR_Pause = 11004,
        MDR_Resume = 11005,
        MDR_UpdateTaskAndCommand_Approved = 11006,
        MDR_UpdateAllTaskAndCommand_Approved = 11007,
        MDR_UpdateTaskAndCommand_Rejected = 11008,
        MDR_UpdateAllTaskAndCommand_Rejected = 11009,
        // names 062 and 095 use for the same events
        EVENT_2FA_ENABLE = TwoFactorAuth_Enable, EVENT_2FA_DISABLE = TwoFactorAuth_Disable,
        AuditEventID_MDR_ApprovePendingTaskAndCommand = MDR_UpdateTaskAndCommand_Approved, AuditEventID_MDR_ExcudePendingTaskAndCommand = MDR_UpdateTaskAndCommand_Rejected,
        AuditEventID_MDR_ApproveAllPendingTaskAndCommand = MDR_UpdateAllTaskAndCommand_Approved, AuditEventID_MDR_ExcudeAllPendingTaskAndCommand = MDR_UpdateAllTaskAndCommand_Rejected,

		//IOCs
		IOCs_UploadFiles = 12001,
		IOCs_DeleteFiles = 12003,
		// the names 099's OpenIOC, YARA and STIX data services use
		IOC_File_uploaded = IOCs_UploadFiles, IOC_FileUploadedEvent = IOCs_UploadFiles, STIX_Added = IOCs_UploadFiles,
		IOC_File_deleted = IOCs_DeleteFiles, IOC_FileDeletedEvent = IOCs_DeleteFiles, STIX_Deleted = IOCs_DeleteFiles,
		IOCs_STIX_UpdateExtractionStatus = 12106,
		IOCs_OpenIOC_UpdateExtractionStatus = 12206,

        //syslog
        SyslogForwarder_UpdateSyslogServerSetting = 13001,

        // AD widget settings (145 ADWidgetSettingDatabaseUtility)
        Site_Custom_List_Add = 14001,
        Site_Custom_List_Delete = 14002,
        Report_Line_Custom_List_Add = 14003,
        Report_Line_Custom_List_Delete = 14004,
        Report_Line_Layer_Set = 14005,
    }

	/// <summary>
	/// enumeration AuditType definned the value of audit type.
	/// The audit type include LOCAL
	/// </summary>
	public enum enAuditType
	{
		SRC_LOCAL = 2
	}

	/// <summary>
	/// enumeration USER_OPERATION_STATUS definned the value of user operation result status.
	/// The user operation status included :USER_OPERATION_FAILED,USER_OPERATION_SUCCESS,USER_OPERATION_BLOCK
	/// </summary>
	public enum enUserOperationResult
	{
		USER_OPERATION_FAILED = 0,
		USER_OPERATION_SUCCESS = 1,
		USER_OPERATION_BLOCK = 2,
		// The name 145 (ADWidgetSettingDatabaseUtility) uses for a success.
		Succeed = USER_OPERATION_SUCCESS,
		// names 095 uses
		OPERATION_RESULT_SUCCESS = USER_OPERATION_SUCCESS, OPERATION_RESULT_FAIL = USER_OPERATION_FAILED,
	}

	/// <summary>
	/// AuditUtilityModule will provide functions of auditing to let customer to insert the audit infomation to database.
	/// AuditUtilityModule will be initialized by InitAuditUtilityModule function.
	/// </summary>
	public class AuditUtilityModule
	{
		private static AuditUserEventXmlWrapper m_auditUserEventWrapper = null;

		private static readonly object m_wrapperLock = new object();

		private static readonly ILog m_log = LogManager.GetLogger(typeof(AuditUtilityModule));

		// Private constructor. Ensures that AuditUtilityModule cannot be instantiated
		private AuditUtilityModule(){}
		
        /// <summary>
        /// This Function configures log4net and loads the audit event definitions from the given file.
        /// </summary>
        public static void InitAuditUtilityModule(string strfileName)
		{
			// log4net is configured before the first debug line below so that line goes to the
			// configured appenders.
			InitLog4net();
			
			m_log.DebugFormat("AuditUtilityModule : Before - InitAuditUtilityModule : {0}",strfileName);

			IntiXmlWrapper(strfileName);

			m_log.DebugFormat("AuditUtilityModule : After - InitAuditUtilityModule : {0}",strfileName);
		}

        private static void InitLog4net()
        {
			// Runs on every InitAuditUtilityModule call, so repeated initialisation reapplies the
			// web configuration each time.
			log4net.Config.XmlConfigurator.Configure(new FileInfo(AuditHelpUtility.GetLoggerLocation()));
        }

        private static void IntiXmlWrapper(string strfileName)
        {
            // Double-checked creation: only the first file name passed ever takes effect; later
            // calls with a different file keep the wrapper built the first time.
            if (m_auditUserEventWrapper == null)
            {
                lock (m_wrapperLock) 
                {
                    if (m_auditUserEventWrapper == null)
                    {
                        m_auditUserEventWrapper = new AuditUserEventXmlWrapper(strfileName);
                    }
                }
            }
        }

        /// <summary>
        /// This function will return the audit event id by name, if the name can not be found, 0 will be returned.
        /// </summary>
        /// <param name="strEventName">The event name descriped in PmacLogData.cs file.</param>
        /// <returns>If the input event_name can be found, related EventId will be returned; else 0 will be returned.</returns>
        public static int GetEventIDByName(string strEventName)
        {
            // Requires InitAuditUtilityModule to have run first; before that the wrapper is null
            // and this call throws.
            return m_auditUserEventWrapper.GetEventIDByName(strEventName);
        }

		/// <summary>
		/// AuditUserLog function will audit logs into database.
		/// The function will catch the exception of "String.Format" which makes sure the inputs parameters can match the format."
		/// In this case, the number of strParameters should equal the number of parameters definned by the {0}, {1}, ...{n} definitions.
		/// </summary> 
		/// <param name="strConn">The connection string to database.</param>
		/// <param name="strUserAccountID">The user account ID of the auditing while be inserted.</param>
		/// <param name="strADGroupName">The name of the impersonated AD group of the user account.</param>
		/// <param name="strUserGuid">The GUID of the user account who triggers this audit.</param>
		/// <param name="enEventID">The event id of the audit. All the event should be defiend in enum enAuditEventID.</param>
		/// <param name="enOperationResult">The operation result of user.</param>
		/// <param name="strParameters">The format parameters list of strDescriptionFormate.</param>
		/// <returns>Returns 0: Failed; >0: The id inserted in database.</returns>	
        public static int AuditUserLog(string strConn,
                                      string strUserAccountID, string strADGroupName, string strUserGuid,
                                      int enEventID,
                                      enUserOperationResult enOperationResult, 
                                      string[] strParameters)
        {
            // 1. get description formate string by event id
            string strDescriptionFormat = m_auditUserEventWrapper.GetDescriptionByEventID(enEventID);
            // 2. init audit time
            DateTime  dtAuditTime = new DateTime();
			// Local server time, not UTC, is what gets stored as the audit time.
			dtAuditTime = System.DateTime.Now;

			// 3. generate the description from format desctiption
			string strDescription = "";
			// With no parameters the template is stored as is, so any {0} placeholders stay in the
			// text literally.
			if (strParameters != null && strParameters.Length > 0)
			{
				StringBuilder strBuilder = new StringBuilder();
				try
				{
					// A template whose placeholders need more parameters than given throws
					// FormatException here. For example "{0} deleted {1}" with one parameter
					// fails, while extra parameters are ignored.
					strBuilder.AppendFormat(strDescriptionFormat, strParameters);
				}
				catch (FormatException)
				{
					// A template mismatch is reported as 0, the same value as a database failure,
					// and nothing is logged or stored.
					return 0;
				}
				strDescription = strBuilder.ToString();
			}
			else
			{
				strDescription = strDescriptionFormat;
			}

			// 4. log description in log file
			m_log.DebugFormat(" Audit User Log :  Account ID : {0}, Account ImpersonatedADGroup Name:{1} , EventID : {2}, Message : {3}. ",
				strUserAccountID,strADGroupName,enEventID,strDescription);
		
            // 5. insert into database
			if (strDescriptionFormat.Length > 0 && strConn.Length > 0)
			{
				// The using block disposes the connection on every exit path, including the return
				// from inside the try.
				SqlConnection auditConn = new SqlConnection(strConn);
				using(auditConn)
				{
					try
					{
						using(SqlCommand command = new SqlCommand("sp_InsertAuditUserEvent", auditConn))
						{
							command.CommandType = CommandType.StoredProcedure;
							command.Parameters.Add("@AuditTime", SqlDbType.DateTime).Value = dtAuditTime;
							command.Parameters.Add("@EventType", SqlDbType.Int).Value = enEventID;
							// Declared sizes cap what the stored procedure receives: 36 characters
							// fits a hyphenated GUID string, and descriptions longer than 1024
							// characters are cut to the declared size.
							command.Parameters.Add("@UserGuid", SqlDbType.VarChar, 36).Value = strUserGuid;
							command.Parameters.Add("@UserID", SqlDbType.NVarChar, 64).Value = strUserAccountID;
							// VarChar, unlike the NVarChar user ID, so non-ANSI characters in a
							// group name may not survive the insert.
							command.Parameters.Add("@ImpersonatedADGroupName", SqlDbType.VarChar, 256).Value = strADGroupName;
							command.Parameters.Add("@Result", SqlDbType.Int).Value = (int)enOperationResult;
							command.Parameters.Add("@Description", SqlDbType.NVarChar, 1024).Value = strDescription;
						
							// The stored procedure's RETURN value comes back through this
							// parameter and is taken as the new row id. The name does not bind to
							// anything for a return value; only its direction matters.
							SqlParameter param = command.Parameters.Add("@ID", SqlDbType.Int);
							param.Value = 0;
							param.Direction = ParameterDirection.ReturnValue;

							auditConn.Open();
							command.ExecuteNonQuery();

							// If the procedure returns no value, this cast may fail with an
							// exception that the SqlException handler does not catch.
							return (int)param.Value;
						}
					}
					catch(SqlException sqlEx)
					{
						m_log.Error("SQL Exception : Can not save the auditing message in database. " , sqlEx);
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// AuditUserLog function will audit logs into database.
		/// This function will call another AuditUserLog, which strEventID is integer type.
		/// </summary>
		public static int AuditUserLog(string strConn, 
                                      string strUserAccountID, string strADGroupName, string strUserGuid,
                                      enAuditEventID enEventID,
                                      enUserOperationResult enOperationResult, 
                                      params string[] strParameters)
        {
			m_log.Debug("Before ex Audit User Log.");
			return AuditUserLog(strConn,strUserAccountID,strADGroupName,strUserGuid,(int)enEventID,enOperationResult,strParameters);
        }

    }
}
