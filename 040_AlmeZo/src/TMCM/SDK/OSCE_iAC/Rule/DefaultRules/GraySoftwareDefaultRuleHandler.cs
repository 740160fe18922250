/*
 * Creates and later refreshes a default rule that blocks, in report-only mode, the gray software
 * nodes returned by TMCSSController. Setup reads the rule name from a resx file, turns each gray
 * software node into a source selector and asks RuleController to create the rule. Complete builds
 * the same selectors again, finds the uncompleted default rule whose name equals _RuleName and
 * sends an update with the current selectors. Complete matches on the name that Setup loaded only
 * when both run on the same instance. Controller failures are logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;

using Newtonsoft.Json.Linq;

using log4net;

using AlmeZo.TMCM.SDK.OSCE_iAC.Error;
using AlmeZo.TMCM.SDK.OSCE_iAC.Rule.DataModels;
using System.Web;
using System.IO;
using AlmeZo.TMCM.SDK.OSCE_iAC.Rule.Dao;

namespace AlmeZo.TMCM.SDK.OSCE_iAC.Rule.DefaultRules
{
    internal class GraySoftwareDefaultRuleHandler : IDefaultRule
    {
        private readonly ILog _Log = LogManager.GetLogger(CategoryRouting.LOG_NAME_OSCE_iAC);
        /// <summary>
        /// Setup overwrites this with the resource value. On a fresh instance, Complete compares
        /// rule names against this literal.
        /// </summary>
        private string _RuleName = "Default Rule - Block All Gray Software";
        public GraySoftwareDefaultRuleHandler()
        {
        }

        public void Setup()
        {
            // Setup ruleBody
            JObject ruleBody = new JObject
            {
                { "ruleMethod", "gray" }
            };

            string resourcePath = string.Empty;
            // With no current HTTP request, as in a test or console run, the resx is found
            // relative to the working directory. Otherwise the path is mapped under the web app's
            // App_Data folder.
            if (HttpContext.Current == null)
            {
                resourcePath = Directory.GetCurrentDirectory() + @"/../../../../../Src/OSCE_iAC/Resource/DefaultRule.resx";
            }
            else
            {
                resourcePath = HttpContext.Current.Server.MapPath(@"~/App_Data/ProductData/OSCE_iAC/Resource/DefaultRule.resx");
            }
            // The using block disposes the resource set once the name has been read.
            using (var reader = new System.Resources.ResXResourceSet(resourcePath))
            {
                _RuleName = reader.GetString("default_rule_name");
            }

            JArray graySWSelectors;
            IacErrorCode GetGraySWNodeResult = TMCSSController.GetGraySWNode(string.Empty, out graySWSelectors);
            // If the node query fails or returns no nodes, no rule is created and nothing is
            // logged.
            if (IacErrorCode.SUCCESS == GetGraySWNodeResult && graySWSelectors.Count != 0)
            {
                JArray graySWSourceSelector = new JArray();
                // Each node's "selector" token is wrapped as a composite with no parents, so
                // {"selector": X} becomes {"selector": {"composite": X}, "parentSelectors": []}.
                foreach (JToken temp in graySWSelectors)
                {
                    JObject ruleItem = new JObject
                        {
                                    { "selector", new JObject{{ "composite", temp["selector"]}}},
                                    { "parentSelectors", new JArray() }
                        };
                    graySWSourceSelector.Add(ruleItem);
                }
                // Block-type body with isReportOnly true, trustedLevel none and empty ruleContent.
                JObject ruleBodyModel = new JObject
                {
                    { "ruleName", _RuleName },
                    { "ruleMethod", "gray" },
                    { "ruleType", "block" },
                    { "isReportOnly", true },
                    { "trustedLevel", "none" },
                    { "ruleContent", new JObject() },
                    { "sourceSelectors", graySWSourceSelector }
                };
                // The head carries only ruleMethod and the second object carries the full body.
                RuleController ruleController = new RuleController(ruleBody, ruleBodyModel);
                object resultData;
                var response = ruleController.CreateDefaultRule(1, out resultData);
                // A failure is logged with the controller's error description, and Setup then
                // returns normally.
                if (!response.IsSuccess())
                {
                    _Log.Error(string.Format("iAC => __{0}__: {1}: Setup gray software default rule failed. Details: {2}",
                        GetType().Name, MethodBase.GetCurrentMethod().Name, response.GetIACErrorDescription()));
                }
            }
        }

        public void Complete()
        {
            // Get All Gray SW
            JArray graySWSelectors;
            IacErrorCode GetGraySWNodeResult = TMCSSController.GetGraySWNode(string.Empty, out graySWSelectors);
            // The status and node count are logged on every call, before the success check.
            _Log.Debug(string.Format("iAC => __{0}__: {1}: Get Gray SW node Status: {2}, Count: {3}",
                           GetType().Name, MethodBase.GetCurrentMethod().Name, GetGraySWNodeResult, graySWSelectors.Count));
            if (IacErrorCode.SUCCESS == GetGraySWNodeResult && graySWSelectors.Count != 0)
            {
                JArray graySWSourceSelector = new JArray();
                foreach (JToken temp in graySWSelectors)
                {
                    JObject ruleItem = new JObject
                        {
                                    { "selector", new JObject{{ "composite", temp["selector"]}}},
                                    { "parentSelectors", new JArray() }
                        };
                    graySWSourceSelector.Add(ruleItem);
                }

                // Get default Gray rule
                RuleDao source = new RuleDao();
                int isDefault;
                List<JObject> defaultRuleList;
                // Only a SUCCESS result leads on to the name lookup and update.
                var getDefaultSwResult = source.GetUncompleteDefaultRuleList(out defaultRuleList, out isDefault);
                if (IacErrorCode.SUCCESS == getDefaultSwResult)
                {
                    string ruleGuid;
                    try
                    {
                        // First throws when no rule has this name. The catch also absorbs any
                        // other error in the lookup, such as a rule without ruleName, and turns it
                        // into an empty GUID.
                        ruleGuid = defaultRuleList.First(obj => _RuleName.Equals(obj["ruleName"].ToString()))["ruleGuid"].ToString();
                    }
                    catch
                    {
                        ruleGuid = string.Empty;
                    }

                    // Without a matching GUID there is nothing to update, so Complete ends
                    // quietly.
                    if (!string.IsNullOrWhiteSpace(ruleGuid))
                    {
                        // Setup update ruleHead
                        JObject updateRuleHead = new JObject
                        {
                            { "ruleGuid", ruleGuid },
                            { "ruleMethod", "gray" }
                        };

                        // Setup ruleBody
                        JObject updateRuleBody = new JObject
                        {
                            { "ruleName", _RuleName },
                            { "ruleMethod", "gray" },
                            { "ruleType", "block" },
                            { "isReportOnly", true },
                            { "trustedLevel", "none" },
                            { "ruleContent", new JObject() },
                            { "sourceSelectors", graySWSourceSelector }
                        };

                        // The head names the stored rule by ruleGuid. The body is the same as in
                        // Setup but carries the selectors gathered on this call.
                        RuleController ruleController = new RuleController(updateRuleHead, updateRuleBody);
                        object resultData;
                        var response = ruleController.UpdateDefaultRule(out resultData);
                        // As in Setup, a failed update is only logged.
                        if (!response.IsSuccess())
                        {
                            _Log.Error(string.Format("iAC => __{0}__: {1}: Complete gray software default rule failed. Details: {2}",
                                GetType().Name, MethodBase.GetCurrentMethod().Name, response.GetIACErrorDescription()));
                        }
                    }
                }

            }
        }
    }
}
