// Written from its callers (CategoryRouting: categories "rule" and "file", the hash upload): maps a
// function of the request to RuleController and wraps the answer as {data, error}.
using Newtonsoft.Json.Linq;
using AlmeZo.TMCM.SDK.OSCE_iAC.Constants;
using AlmeZo.TMCM.SDK.OSCE_iAC.DataModels;
using AlmeZo.TMCM.SDK.OSCE_iAC.Error;

namespace AlmeZo.TMCM.SDK.OSCE_iAC.Rule
{
    public class RuleRouting
    {
        private readonly string _Function;
        private readonly RuleController _Controller;

        public AuditingServiceModel AuditingServiceModel { get; private set; }

        public RuleRouting(string httpMethod, string function, JObject parameter, JObject body)
        {
            _Function = function;
            _Controller = new RuleController(parameter, body);
        }

        public IacErrorModel Execute(out object resultData)
        {
            string fileName;
            return Execute(out resultData, out fileName);
        }

        public IacErrorModel Execute(out object resultData, out string fileName)
        {
            fileName = string.Empty;
            JToken data = null;
            IacErrorModel ret;
            string auditEvent = null;
            switch (_Function)
            {
                case FunctionCollections.GET_LIST: ret = _Controller.GetList(out data); break;
                case FunctionCollections.GET: ret = _Controller.Get(out data); break;
                case FunctionCollections.CREATE: ret = _Controller.Create(out data); auditEvent = AuditingServiceModel.USER_CREATE_RULE; break;
                case FunctionCollections.UPDATE: ret = _Controller.Update(out data); auditEvent = AuditingServiceModel.USER_UPDATE_RULE; break;
                case FunctionCollections.DELETE: ret = _Controller.Delete(out data); auditEvent = AuditingServiceModel.USER_DELETE_RULE; break;
                case FunctionCollections.GET_CSS_TREE_NODE: ret = _Controller.GetCssTreeNode(out data); break;
                case FunctionCollections.GET_GRAY_SOFTWARE_TREE_NODE: ret = _Controller.GetGraySoftwareTreeNode(out data); break;
                case FunctionCollections.UPLOAD_HASH_RAW_FILE: ret = _Controller.UploadHashRawFile(out data); break;
                case FunctionCollections.SEARCH_CSS_TREE_NODE: ret = _Controller.SearchCssTreeNode(out data); break;
                case FunctionCollections.EXPORT: ret = _Controller.Export(out data); break;
                case FunctionCollections.IMPORT_CONFIRM_REPLACEMENT: ret = _Controller.ImportConfirmReplacement(out data); auditEvent = AuditingServiceModel.USER_IMPORT_RULE; break;
                case FunctionCollections.DOWNLOAD_HASH_RAW_FILE: ret = _Controller.DownloadHashRawFile(out data, out fileName); break;
                default: ret = new IacErrorModel(IacErrorCode.GENERAL_UNSUPPORT_ACTION); break;
            }
            if (auditEvent != null)
                AuditingServiceModel = new AuditingServiceModel { EventName = auditEvent, Parameters = new[] { string.Join(", ", _Controller.RuleNames) }, Status = ret.IsSuccess() ? 1 : 0 };
            // A file (download) answers its content alone; ApiFileEntry writes it under fileName.
            if (fileName != string.Empty && ret.IsSuccess()) { resultData = data.ToString(); return ret; }
            resultData = new JObject { { RuleJsonKeysCollections.DATA_BODY, data ?? new JObject() }, { RuleJsonKeysCollections.ERROR_BODY, ret.ToErrorJObject() } };
            return ret;
        }
    }
}
