using System;

namespace OSCE_iAC.Resource {
    using System.Reflection;
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class DefaultRule {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal DefaultRule() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    resourceMan = new global::System.Resources.ResourceManager("OSCE_iAC.Resource.DefaultRule", typeof(DefaultRule).Assembly);
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string default_rule_name {
            get {
                return ResourceManager.GetString("default_rule_name", resourceCulture);
            }
        }
    }
}
namespace AlmeZo.TMCM.SDK.OSCE_iAC
{
    using log4net;
    using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services;
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Web;
    using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
    using AlmeZo.TMCM.SDK.OSCE_iAC.Rule;
    using AlmeZo.TMCM.SDK.OSCE_iAC.Scheduler;
    using AlmeZo.TMCM.SDK.OSCE_iAC.Error;

    public class CategoryRouting : IDisposable
    {
        private readonly ILog _log = LogManager.GetLogger(LOG_NAME_OSCE_iAC);

        // One per thread: concurrent requests each construct their own routing, and each keeps its own user.
        [ThreadStatic]
        public static TMCM_UserInfo _UserInfo;
        public static string LOG_NAME_OSCE_iAC = "OSCE_iAC";

        public CategoryRouting(TMCM_UserInfo user)
        {
            _UserInfo = user;
        }

        public void ApiFileEntry(HttpContext context, out Object resultData, out string fileName)
        {
            _log.DebugFormat("iAC => __{0}__: {1}: Enter Function.", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            IacErrorModel errorModel = null;
            DataModels.AuditingServiceModel auditingServiceModel = null;
            errorModel = Routing(out resultData, out fileName, context, out auditingServiceModel);
            if (errorModel == null || resultData == null)
            {
                errorModel = errorModel == null ? new IacErrorModel(IacErrorCode.GENERAL_INTERNAL_SYSTEM_ERROR) : errorModel;
                var jobjectMessage = new Newtonsoft.Json.Linq.JObject();
                jobjectMessage.Add("data", new Newtonsoft.Json.Linq.JObject());
                jobjectMessage.Add("error", errorModel.ToErrorJObject());
                resultData = new TMCMRestfulResponseHelperService(jobjectMessage,
                    new TMCMRestfulInnerExceptionService(TMCMGenericError.Success, "Execute OK"));
            }
            _log.DebugFormat("iAC => __{0}__: {1}: Leave Function.", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
        }

        public void ApiEntry(out TMCMRestfulResponseHelperService responseService, HttpContext context)
        {
            _log.DebugFormat("iAC => __{0}__: {1}: Enter Function.", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            IacErrorModel errorModel = null;
            DataModels.AuditingServiceModel auditingServiceModel = null;
            Object resultData = null;

            errorModel = context.Request.ContentType.Contains("multipart/form-data")
                ? FileUpload(out resultData, context, out auditingServiceModel)
                : Routing(out resultData, context, out auditingServiceModel);

            WriteAuditingLog(auditingServiceModel);

            if (errorModel == null)
            {
                errorModel = new IacErrorModel(IacErrorCode.GENERAL_INTERNAL_SYSTEM_ERROR);
                var jobjectMessage = new Newtonsoft.Json.Linq.JObject();
                jobjectMessage.Add("data", new Newtonsoft.Json.Linq.JObject());
                jobjectMessage.Add("error", errorModel.ToErrorJObject());
                resultData = jobjectMessage;
            }

            responseService = errorModel.IsSuccess()
                ? new TMCMRestfulResponseHelperService(resultData,
                    new TMCMRestfulInnerExceptionService(TMCMGenericError.Success, "Execute OK"))
                : new TMCMRestfulResponseHelperService(resultData,
                    new TMCMRestfulInnerExceptionService(TMCMGenericError.SystemInternalException, "Execute Fail"));
            _log.DebugFormat("iAC => __{0}__: {1}: Leave Function.", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
        }

        private IacErrorModel FileUpload(out Object resultData, HttpContext context, out DataModels.AuditingServiceModel auditingServiceModel)
        {
            _log.DebugFormat("iAC => __{0}__: {1}: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            IacErrorModel errorModel = new IacErrorModel(IacErrorCode.GENERAL_UNSUPPORT_ACTION);
            resultData = null;
            auditingServiceModel = null;

            if (context.Request.Files.Count == 0)
            {
                errorModel = new IacErrorModel(IacErrorCode.GENERAL_FILE_NOT_EXISTED_OR_WRONG_TYPE);
                _log.ErrorFormat("iAC => __{0}__: {1}: {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, errorModel.GetIACErrorDescription());
                _log.DebugFormat("iAC => __{0}__: {1}: Leave Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
                var jobjectMessage = new Newtonsoft.Json.Linq.JObject();
                jobjectMessage.Add("data", new Newtonsoft.Json.Linq.JObject());
                jobjectMessage.Add("error", errorModel.ToErrorJObject());
                resultData = jobjectMessage;
                return errorModel;
            }

            HttpPostedFile uploadedFile = context.Request.Files[0];
            string fileNamePrefixs = $"{"a,b,c,d,e,f,g,h,i,j,k,l,m,n,o,p,q,r,s,t,u,v,w,x,y,z"},{"a,b,c,d,e,f,g,h,i,j,k,l,m,n,o,p,q,r,s,t,u,v,w,x,y,z".ToUpper()},0,1,2,3,4,5,6,7,8,9";
            if (Array.Exists(fileNamePrefixs.Split(','), prefix => uploadedFile.FileName.StartsWith(prefix)))
            {
                _log.DebugFormat("iAC => __{0}__: {1}: Import file name->{2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, uploadedFile.FileName.ToLower());
                string headerFileType = context.Request.Headers["X-FilePost-Type"];
                switch (headerFileType)
                {
                    case "HashUpload":
                        _log.DebugFormat("iAC => __{0}__: {1}: Import file type->{2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, "HashUpload");
                        if (Path.GetExtension(uploadedFile.FileName.ToLower()).Equals(".zip"))
                        {
                            using (ICSharpCode.SharpZipLib.Zip.ZipFile zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(uploadedFile.InputStream))
                            {
                                foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry ze in zip)
                                {
                                    if (zip.Count != 1 || !ze.IsFile)
                                    {
                                        errorModel = new IacErrorModel(IacErrorCode.CONTENT_INVALID_HASH_CSV_NOT_FOUND_IN_ZIP);
                                        _log.ErrorFormat("iAC => __{0}__: {1}: {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, errorModel.GetIACErrorDescription());
                                        break;
                                    }

                                    _log.DebugFormat("iAC => __{0}__: {1}: Import file name->{2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name,
                                        ze.Name);
                                    try
                                    {
                                        Stream csvInput = zip.GetInputStream(ze);
                                        using (StreamReader reader = new StreamReader(csvInput, Encoding.UTF8, true))
                                        {
                                            var raw = reader.ReadToEnd();
                                            var apiModel = new DataModels.ApiDataModel
                                            {
                                                function = "uploadHashRawFile",
                                                parameter = new Newtonsoft.Json.Linq.JObject(),
                                                body = new Newtonsoft.Json.Linq.JObject
                                                {
                                                    {"raw", raw}
                                                }
                                            };
                                            var routingModel = new Rule.RuleRouting("POST", apiModel.function, apiModel.parameter, apiModel.body);
                                            errorModel = routingModel.Execute(out resultData);
                                            auditingServiceModel = routingModel.AuditingServiceModel;
                                        }
                                        csvInput.Close();
                                    }
                                    catch
                                    {
                                        errorModel = new IacErrorModel(IacErrorCode.CONTENT_INVALID_HASH_CSV_INVALID);
                                        _log.ErrorFormat("iAC => __{0}__: {1}: {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, errorModel.GetIACErrorDescription());
                                    }
                                }
                            }
                        }
                        else
                        {
                            errorModel = new IacErrorModel(IacErrorCode.GENERAL_FILE_NOT_EXISTED_OR_WRONG_TYPE);
                            _log.ErrorFormat("iAC => __{0}__: {1}: {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, errorModel.GetIACErrorDescription());
                        }

                        break;
                    case "RuleImportHash":
                        _log.DebugFormat("iAC => __{0}__: {1}: Import file type->{2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, "RuleImportHash");
                        try
                        {
                            using (ICSharpCode.SharpZipLib.Zip.ZipFile zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(uploadedFile.InputStream))
                            {
                                ICSharpCode.SharpZipLib.Zip.ZipEntry ze = zip.GetEntry(uploadedFile.FileName.ToLower());
                                if (ze != null)
                                {
                                    _log.DebugFormat("iAC => __{0}__: {1}: Import file name->{2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name,
                                        ze.Name);
                                    using (Stream res = zip.GetInputStream(ze))
                                    {
                                        using (StreamReader reader = new StreamReader(res, Encoding.UTF8, true))
                                        {
                                            var raw = Rule.Validators.AESEncryptionValidator.DecryptAESBase64(reader.ReadToEnd());
                                            if (raw == null)
                                            {
                                                errorModel = new IacErrorModel(IacErrorCode.CONTENT_INVALID_RULE_IMPORT_FILE_DECRYPY_FAIL);
                                                _log.ErrorFormat("iAC => __{0}__: {1}: {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, errorModel.GetIACErrorDescription());
                                            }
                                            else
                                            {
                                                var apiModel = new DataModels.ApiDataModel
                                                {
                                                    function = "uploadHashRawFile",
                                                    parameter = new Newtonsoft.Json.Linq.JObject(),
                                                    body = new Newtonsoft.Json.Linq.JObject
                                                    {
                                                        {"rawGuid", uploadedFile.FileName.ToLower()},
                                                        {"raw", raw}
                                                    }
                                                };
                                                var routingModel = new Rule.RuleRouting("POST", apiModel.function, apiModel.parameter, apiModel.body);
                                                errorModel = routingModel.Execute(out resultData);
                                                auditingServiceModel = routingModel.AuditingServiceModel;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    errorModel = new IacErrorModel(IacErrorCode.GENERAL_FILE_NOT_EXISTED_OR_WRONG_TYPE);
                                    _log.ErrorFormat("iAC => __{0}__: {1}: {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, errorModel.GetIACErrorDescription());
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            _log.ErrorFormat("iAC => __{0}__: {1}: Exception with {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, e.Message);
                        }

                        break;
                    case "RuleImportMain":
                        if (uploadedFile.FileName.Equals("criteria_set.acexport"))
                        {
                            using (Stream csvInput = uploadedFile.InputStream)
                            {
                                using (StreamReader reader = new StreamReader(csvInput, Encoding.UTF8, true))
                                {
                                    var raw = reader.ReadToEnd();
                                    var rule = Rule.Validators.AESEncryptionValidator.DecryptAESBase64(raw);
                                    if (rule == null)
                                    {
                                        errorModel = new IacErrorModel(IacErrorCode.CONTENT_INVALID_RULE_IMPORT_FILE_DECRYPY_FAIL);
                                        _log.ErrorFormat("iAC => __{0}__: {1}: {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, errorModel.GetIACErrorDescription());
                                        break;
                                    }

                                    _log.DebugFormat("iAC => __{0}__: {1}: Import file, get main file ->{2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, raw);
                                    var apiModel = new DataModels.ApiDataModel
                                    {
                                        function = "import",
                                        parameter = new Newtonsoft.Json.Linq.JObject(),
                                        body = new Newtonsoft.Json.Linq.JObject
                                        {
                                            {"rules", Newtonsoft.Json.Linq.JArray.Parse(rule)}
                                        }
                                    };
                                    var routingModel = new Rule.RuleRouting("POST", apiModel.function, apiModel.parameter, apiModel.body);
                                    errorModel = routingModel.Execute(out resultData);
                                    auditingServiceModel = routingModel.AuditingServiceModel;
                                }
                            }
                        }
                        else
                        {
                            errorModel = new IacErrorModel(IacErrorCode.GENERAL_FILE_NOT_EXISTED_OR_WRONG_TYPE);
                            _log.ErrorFormat("iAC => __{0}__: {1}: {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, errorModel.GetIACErrorDescription());
                        }

                        break;
                    default:
                        break;
                }
            }
            else
            {
                errorModel = new IacErrorModel(IacErrorCode.GENERAL_FILE_NOT_EXISTED_OR_WRONG_TYPE);
                _log.ErrorFormat("iAC => __{0}__: {1}: {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, errorModel.GetIACErrorDescription());
            }

            _log.DebugFormat("iAC => __{0}__: {1}: Leave Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            if (resultData == null)
            {
                var jobjectMessage = new Newtonsoft.Json.Linq.JObject();
                jobjectMessage.Add("data", new Newtonsoft.Json.Linq.JObject());
                jobjectMessage.Add("error", errorModel.ToErrorJObject());
                resultData = jobjectMessage;
            }

            return errorModel;
        }

        private IacErrorModel Routing(out object resultData, HttpContext context, out DataModels.AuditingServiceModel auditingServiceModel)
        {
            String fileName;
            return Routing(out resultData, out fileName, context, out auditingServiceModel);
        }

        private IacErrorModel Routing(out object resultData, out string fileName, HttpContext context, out DataModels.AuditingServiceModel auditingServiceModel)
        {
            _log.DebugFormat("iAC => __{0}__: {1}: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            auditingServiceModel = null;
            resultData = null;
            fileName = String.Empty;

            DataModels.ApiDataModel arguments;
            IacErrorModel errorModel = new IacErrorModel(IacErrorCode.GENERAL_UNSUPPORT_ACTION);

            errorModel = ConvertParameters(out arguments, context);
            if (!errorModel.IsSuccess())
            {
                var jobjectMessage = new Newtonsoft.Json.Linq.JObject();
                jobjectMessage.Add("data", new Newtonsoft.Json.Linq.JObject());
                jobjectMessage.Add("error", errorModel.ToErrorJObject());
                resultData = jobjectMessage;
                return errorModel;
            }

            _log.DebugFormat("iAC => __{0}__: {1}: category: {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, arguments.category);
            string method = context.Request.HttpMethod;

            switch (arguments.category)
            {
                case "rule":
                    Rule.RuleRouting rule = new Rule.RuleRouting(method, arguments.function, arguments.parameter, arguments.body);
                    errorModel = rule.Execute(out resultData);
                    auditingServiceModel = rule.AuditingServiceModel;
                    break;
                case "file":
                    Rule.RuleRouting rule_file = new Rule.RuleRouting(method, arguments.function, arguments.parameter, arguments.body);
                    errorModel = rule_file.Execute(out resultData, out fileName);
                    auditingServiceModel = rule_file.AuditingServiceModel;
                    break;
                case "scheduler":
                    errorModel = SchedulerRouting.Execute(arguments.function, arguments.parameter);
                    break;
                case "widget":
                    var widget = new Widgets.WidgetRouting(method, arguments.function, arguments.parameter, arguments.body);
                    errorModel = widget.Execute(out resultData);
                    break;
                default:
                    errorModel = new IacErrorModel(IacErrorCode.GENERAL_UNSUPPORT_ACTION);
                    break;
            }

            _log.DebugFormat("iAC => __{0}__: {1}: Leave Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            return errorModel;
        }

        private IacErrorModel ConvertParameters(out DataModels.ApiDataModel arguments, HttpContext context)
        {
            _log.DebugFormat("iAC => __{0}__: {1}: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            string body = "";

            try
            {
                using (System.IO.StreamReader stream = new System.IO.StreamReader(context.Request.InputStream, context.Request.ContentEncoding))
                {
                    body = stream.ReadToEnd();
                }

                _log.DebugFormat("iAC => __{0}__: {1}: Request.InputStream = {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, body);

                DataModels.ApiOuterDataModel data = Newtonsoft.Json.JsonConvert.DeserializeObject<DataModels.ApiOuterDataModel>(body);
                arguments = data.param;
            }
            catch (Exception e)
            {
                arguments = null;
                _log.ErrorFormat("iAC => __{0}__: {1}: Exception = {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, e.ToString());
                return new IacErrorModel(IacErrorCode.GENERAL_INCORRECT_PARAMETER);
            }

            if (arguments == null || arguments.category == null || arguments.function == null || arguments.parameter == null || arguments.body == null)
            {
                _log.ErrorFormat("iAC => __{0}__: {1}: json format not match with ApiDataModel", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
                return new IacErrorModel(IacErrorCode.GENERAL_INCORRECT_PARAMETER);
            }

            _log.DebugFormat("iAC => __{0}__: {1}: Leave Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            return new IacErrorModel(IacErrorCode.SUCCESS);
        }

        private void WriteAuditingLog(DataModels.AuditingServiceModel auditingServiceModel)
        {
            if (auditingServiceModel == null || auditingServiceModel.EventName == null)
            {
                return;
            }

            int eventId = AuditingService.GetAuditEventIDByName(auditingServiceModel.EventName);
            if (eventId <= 0)
            {
                return;
            }

            _log.DebugFormat("iAC => __{0}__: {1}: Prepare Auditing Log: {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, auditingServiceModel.ToString());
            AuditingService.AuditUserBehavior(eventId, auditingServiceModel.Status, auditingServiceModel.Parameters, _UserInfo);
        }

        public void Dispose()
        {
            _log.DebugFormat("iAC => __{0}__: {1}", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
        }
    }
}

namespace AlmeZo.TMCM.SDK.OSCE_iAC
{
    using System;
    using System.Data;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services;

    public class SqlUtility
    {
        private static Queue m_unittest_data = new Queue();

        public static Queue UnitTestQueue { get { return m_unittest_data; } set { m_unittest_data = value; } }

        public SqlUtility()
        {
        }

        private SqlConnection GetConnection()
        {
            return new SqlConnection(ConnectionStringService.GetConnectionString());
        }

        public int ExecuteNonQuerySqlCommand(string statement,
            Dictionary<string, object> cmdParameters,
            int cmdTimeout,
            bool isStoredProc
            )
        {
            int affectedRows = 0;

            // For unit test
            if (m_unittest_data.Count > 0)
            {
                Console.WriteLine(statement);
                object obj = m_unittest_data.Dequeue();
                if (obj.GetType() == affectedRows.GetType())
                    affectedRows = (int)obj;

                return affectedRows;
            }
            
            using (SqlConnection conn = GetConnection())
            {
                using (SqlCommand command = new SqlCommand(statement, conn))
                {
                    if (isStoredProc)
                    {
                        command.CommandType = CommandType.StoredProcedure;
                    }

                    if (cmdTimeout != 0)
                    {
                        command.CommandTimeout = cmdTimeout;
                    }

                    if (cmdParameters != null)
                    {
                        foreach (var row in cmdParameters)
                        {
                            command.Parameters.AddWithValue(row.Key, row.Value);
                        }
                    }

                    conn.Open();
                    affectedRows = command.ExecuteNonQuery();
                }
            }

            return affectedRows;
        }

        public DataTable GetDataTable(string statement,
            Dictionary<string, object> cmdParameters,
            int cmdTimeout,
            bool isStoredProc
        )
        {
            DataTable data = new DataTable();

            // For unit test
            if (m_unittest_data.Count > 0)
            {
                Console.WriteLine(statement);
                object obj = m_unittest_data.Dequeue();
                if (obj.GetType() == data.GetType())
                    data = (DataTable)obj;
                
                if ("IsCount".Equals(data.Columns[0].ColumnName) && Convert.ToInt32(data.Rows[0].ItemArray[0]) == 0)
                    data.Reset();

                return data;
            }

            using (SqlConnection conn = GetConnection())
            {
                using (SqlCommand command = new SqlCommand(statement, conn))
                {
                    if (isStoredProc)
                    {
                        command.CommandType = CommandType.StoredProcedure;
                    }

                    if (cmdTimeout != 0)
                    {
                        command.CommandTimeout = cmdTimeout;
                    }

                    if (cmdParameters != null)
                    {
                        foreach (var row in cmdParameters)
                        {
                            command.Parameters.AddWithValue(row.Key, row.Value);
                        }
                    }

                    conn.Open();
                    SqlDataReader reader = command.ExecuteReader();
                    if (reader.HasRows)
                        data.Load(reader);
                    reader.Close();
                }
            }

            return data;
        }
    }
}
