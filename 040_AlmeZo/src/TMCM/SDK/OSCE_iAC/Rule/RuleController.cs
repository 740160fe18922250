// Written from its callers (RuleRouting; GraySoftwareDefaultRuleHandler: new RuleController(head, body),
// CreateDefaultRule, UpdateDefaultRule): one rule request, the head (parameter: ruleMethod, ruleGuid,
// ruleGuidList, paging) and the body (RuleBodyModel), checked by RuleJsonValidator and stored by RuleDao.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using AlmeZo.TMCM.SDK.OSCE_iAC.Constants;
using AlmeZo.TMCM.SDK.OSCE_iAC.Error;
using AlmeZo.TMCM.SDK.OSCE_iAC.Rule.Dao;
using AlmeZo.TMCM.SDK.OSCE_iAC.Rule.DataModels;
using AlmeZo.TMCM.SDK.OSCE_iAC.Validators;

namespace AlmeZo.TMCM.SDK.OSCE_iAC.Rule
{
    public class RuleController
    {
        private const int NORMAL_RULE = -1;
        private readonly JObject _Head;
        private readonly JObject _Body;
        private readonly RuleDao _Dao = new RuleDao();

        /// <summary>The names of the rules the request touched (joined with ", ", the audit log's parameter).</summary>
        public string[] RuleNames { get; private set; } = new string[0];

        public RuleController(JObject head, JObject body)
        {
            _Head = head ?? new JObject();
            _Body = body ?? new JObject();
        }

        public IacErrorModel GetList(out JToken data)
        {
            List<JObject> rules;
            int total;
            data = null;
            var code = _Dao.GetNormalRuleList(_Head[RuleJsonKeysCollections.GET_BRIEF]?.ToObject<bool>() ?? false, _Head, out rules, out total);
            if (code != IacErrorCode.SUCCESS) return new IacErrorModel(code);
            Dictionary<string, JArray> policies;
            if (_Dao.GetTargetPolicies(out policies) == IacErrorCode.SUCCESS)
                foreach (var rule in rules.Where(r => r[RuleJsonKeysCollections.TARGET_POLICIES] != null && policies.ContainsKey(r[RuleJsonKeysCollections.RULE_GUID].ToString())))
                    rule[RuleJsonKeysCollections.TARGET_POLICIES] = policies[rule[RuleJsonKeysCollections.RULE_GUID].ToString()];
            data = new JObject { { RuleJsonKeysCollections.RULE_LIST, new JArray(rules) }, { RuleJsonKeysCollections.RULE_TOTAL_COUNT, total } };
            return new IacErrorModel(code);
        }

        public IacErrorModel Get(out JToken data)
        {
            JArray rules;
            var code = _Dao.Get(GuidList(), false, out rules);
            data = new JObject { { RuleJsonKeysCollections.RULE_DETAILS, rules } };
            return new IacErrorModel(code);
        }

        public IacErrorModel Create(out JToken data) => CreateRule(NORMAL_RULE, out data);

        public IacErrorModel CreateDefaultRule(int defaultRuleStatus, out object resultData)
        {
            JToken data;
            var ret = CreateRule(defaultRuleStatus, out data);
            resultData = data;
            return ret;
        }

        public IacErrorModel Update(out JToken data) => UpdateRule(NORMAL_RULE, out data);

        public IacErrorModel UpdateDefaultRule(out object resultData)
        {
            JToken data;
            var ret = UpdateRule(1, out data);
            resultData = data;
            return ret;
        }

        public IacErrorModel Delete(out JToken data)
        {
            List<string> deleted;
            var code = _Dao.Delete(GuidList(), out deleted);
            RuleNames = deleted.ToArray();
            data = new JObject { { RuleJsonKeysCollections.AFFECTED_ROW, deleted.Count } };
            return new IacErrorModel(code);
        }

        public IacErrorModel GetCssTreeNode(out JToken data)
        {
            JArray nodes;
            var code = TMCSSController.GetNode(_Head[RuleJsonKeysCollections.CSS_TREE_NODE_SELECTOR]?.ToString() ?? string.Empty, TMCSSTreeShowOption.DEFAULT, out nodes);
            data = new JObject { { RuleJsonKeysCollections.CSS_TREE_NODE_LIST, nodes ?? new JArray() } };
            return new IacErrorModel(code);
        }

        public IacErrorModel GetGraySoftwareTreeNode(out JToken data)
        {
            JArray nodes;
            var code = TMCSSController.GetGraySWNode(_Head[RuleJsonKeysCollections.CSS_TREE_NODE_SELECTOR]?.ToString() ?? string.Empty, out nodes);
            data = new JObject { { RuleJsonKeysCollections.CSS_TREE_NODE_LIST, nodes ?? new JArray() } };
            return new IacErrorModel(code);
        }

        public IacErrorModel SearchCssTreeNode(out JToken data)
        {
            JArray nodes;
            int count;
            var code = TMCSSController.SearchNode(_Head[RuleJsonKeysCollections.CSS_TREE_NODE_SEARCH_KEY_WORD]?.ToString() ?? string.Empty,
                (TMCSSTreeType)(_Head[RuleJsonKeysCollections.CSS_TREE_NODE_TYPE]?.ToObject<int>() ?? -1), out nodes, out count);
            data = new JObject { { RuleJsonKeysCollections.CSS_TREE_NODE_LIST, nodes ?? new JArray() }, { RuleJsonKeysCollections.CSS_TREE_APPLICATION_COUNT, count } };
            return new IacErrorModel(code);
        }

        /// <summary>The rules as stored (ruleGuid, body) and their hash lists by raw guid.</summary>
        public IacErrorModel Export(out JToken data)
        {
            string rules;
            Dictionary<string, string> raws;
            var code = _Dao.Export(GuidList(), out rules, out raws);
            data = new JObject { { RuleJsonKeysCollections.RULES, JArray.Parse(rules ?? "[]") }, { RuleJsonKeysCollections.RAWS, JObject.FromObject(raws) } };
            return new IacErrorModel(code);
        }

        /// <summary>Imported rules waiting for a replacement decision (RuleStatus 2) replace the rules of their guids.</summary>
        public IacErrorModel ImportConfirmReplacement(out JToken data)
        {
            JArray rules;
            JArray done = new JArray(), failed = new JArray();
            var code = _Dao.Get(GuidList(), true, out rules);
            foreach (var body in rules.Select(r => r.ToObject<RuleBodyModel>()))
            {
                IacErrorCode ret;
                var client = RuleAgentFormatConverter.GetAgentFormatInJsonObject(RuleAgentFormatConvertMode.Create, body, out ret);
                if (ret == IacErrorCode.SUCCESS) ret = _Dao.ImportConfirmReplacement(body.ruleGuid, client);
                (ret == IacErrorCode.SUCCESS ? done : failed).Add(body.ruleGuid);
            }
            RuleNames = rules.Select(r => r[RuleJsonKeysCollections.RULE_NAME]?.ToString()).ToArray();
            data = new JObject { { RuleJsonKeysCollections.RESPONSE_IMPORT_CONFIRM.SUCCESSFUL_LIST, done }, { RuleJsonKeysCollections.RESPONSE_IMPORT_CONFIRM.FAILED_LIST, failed } };
            return new IacErrorModel(code);
        }

        /// <summary>A stored hash list as a CSV file, one record a line.</summary>
        public IacErrorModel DownloadHashRawFile(out JToken data, out string fileName)
        {
            string csv, rawGuid = _Head[RuleJsonKeysCollections.RESPONSE_HASH.HASH_RAW_GUID]?.ToString() ?? string.Empty;
            var code = HashRawListController.Download(rawGuid, out csv);
            data = csv;
            fileName = rawGuid + ".csv";
            return new IacErrorModel(code);
        }

        /// <summary>A hash list (CSV) to store; with a rawGuid (a rule import) under that guid.</summary>
        public IacErrorModel UploadHashRawFile(out JToken data)
        {
            int duplicates, total, created;
            string csv, rawGuid = _Body["rawGuid"]?.ToString();
            data = null;
            var code = HashRawListController.CSVProcessNVerify(_Body["raw"]?.ToString() ?? string.Empty, out duplicates, out total, out csv);
            if (code != IacErrorCode.SUCCESS) return new IacErrorModel(code);
            code = rawGuid == null ? HashRawListController.CreateNew(csv, total, duplicates, out rawGuid, out created)
                : HashRawListController.CreateNewForImport(csv, total, duplicates, rawGuid, out created);
            data = new JObject { { RuleJsonKeysCollections.RESPONSE_HASH.HASH_RAW_GUID, rawGuid }, { RuleJsonKeysCollections.RESPONSE_HASH.HASH_CREATED_TIME, created },
                { RuleJsonKeysCollections.RESPONSE_HASH.HASH_DUPLICATED_COUNT, duplicates }, { RuleJsonKeysCollections.RESPONSE_HASH.HASH_TOTAL_COUNT, total } };
            return new IacErrorModel(code);
        }

        private string[] GuidList() =>
            (_Head[RuleJsonKeysCollections.RULE_GUID_LIST] as JArray)?.Select(g => g.ToString()).ToArray()
            ?? new[] { _Head[RuleJsonKeysCollections.RULE_GUID]?.ToString() ?? string.Empty };

        /// <summary>The body checked against the rule's schemas and turned into the agents' format.</summary>
        private IacErrorModel Check(RuleAgentFormatConvertMode mode, out RuleBodyModel body, out JObject clientBody)
        {
            body = _Body.ToObject<RuleBodyModel>();
            clientBody = null;
            RuleNames = new[] { body.ruleName };
            JArray details;
            var code = RuleJsonValidator.IsValid(_Head[RuleJsonKeysCollections.RULE_METHOD]?.ToString() ?? string.Empty, body, out details);
            if (code != IacErrorCode.SUCCESS) return new IacErrorModel(code, details);
            clientBody = mode == RuleAgentFormatConvertMode.Create
                ? RuleAgentFormatConverter.GetAgentFormatInJsonObject(mode, body, out code)
                : RuleAgentFormatConverter.GetAgentFormatInJsonObject(mode, body, _Head[RuleJsonKeysCollections.RULE_GUID]?.ToString(), out code);
            return new IacErrorModel(code);
        }

        private IacErrorModel CreateRule(int defaultRuleStatus, out JToken data)
        {
            RuleBodyModel body;
            JObject clientBody;
            data = null;
            var check = Check(RuleAgentFormatConvertMode.Create, out body, out clientBody);
            if (!check.IsSuccess()) return check;
            string ruleGuid;
            var code = body.rawGuid == null ? _Dao.CreateWithoutRawGuid(body, clientBody, defaultRuleStatus, out ruleGuid)
                : _Dao.CreateWithRawGuid(body.rawGuid, body, clientBody, defaultRuleStatus, out ruleGuid);
            data = new JObject { { RuleJsonKeysCollections.RULE_GUID, ruleGuid } };
            return new IacErrorModel(code);
        }

        private IacErrorModel UpdateRule(int defaultRuleStatus, out JToken data)
        {
            RuleBodyModel body;
            JObject clientBody;
            data = null;
            var check = Check(RuleAgentFormatConvertMode.Update, out body, out clientBody);
            if (!check.IsSuccess()) return check;
            int affected;
            string ruleGuid = _Head[RuleJsonKeysCollections.RULE_GUID]?.ToString() ?? string.Empty;
            var code = body.rawGuid == null ? _Dao.UpdateWithoutRawGuid(ruleGuid, body, clientBody, defaultRuleStatus, out affected)
                : _Dao.UpdateWithRawGuid(ruleGuid, body.rawGuid, body, clientBody, defaultRuleStatus, out affected);
            data = new JObject { { RuleJsonKeysCollections.AFFECTED_ROW, affected } };
            return new IacErrorModel(code);
        }
    }
}
