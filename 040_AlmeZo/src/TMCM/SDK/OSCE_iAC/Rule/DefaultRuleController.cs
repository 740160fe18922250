/*
 * Runs the default-rule handlers, a list holding the gray-software handler, based on counts of
 * uncomplete and complete default rules read through RuleDao. The constructor loads the counts.
 * Initial sets up every handler only when both counts are zero and then reloads them, and Complete
 * finishes every handler while any rule is uncomplete.
 */
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using log4net;
using AlmeZo.TMCM.SDK.OSCE_iAC.Rule.Dao;
using AlmeZo.TMCM.SDK.OSCE_iAC.Rule.DefaultRules;
using AlmeZo.TMCM.SDK.OSCE_iAC.Constants;

namespace AlmeZo.TMCM.SDK.OSCE_iAC.Rule
{
    class DefaultRuleController
    {
        private readonly List<IDefaultRule> _DefaultRuleList = new List<IDefaultRule>();
        /// <summary>
        /// The constructor's GetDefaultRuleCount call overwrites these starting values, because out
        /// arguments must be assigned before the DAO method returns.
        /// </summary>
        private int _UncompleteCount = 0;
        private int _CompleteCount = 1;
        private readonly ILog _Log = LogManager.GetLogger(CategoryRouting.LOG_NAME_OSCE_iAC);

        public DefaultRuleController()
        {
            _DefaultRuleList.Add(new GraySoftwareDefaultRuleHandler());
            GetDefaultRuleCount();
        }

        public void Initial()
        {
            if (_CompleteCount == 0 && _UncompleteCount == 0)
            {
                foreach (var rule in _DefaultRuleList)
                {
                    rule.Setup();
                }
                // Reloads the counts so that later Initial and Complete calls act on the state
                // after Setup.
                GetDefaultRuleCount();
            }
        }

        public void Complete()
        {
            // Counts are not reloaded after Complete, so a second call uses the same cached
            // uncomplete count.
            if (_UncompleteCount != 0)
            {
                foreach (var rule in _DefaultRuleList)
                {
                    rule.Complete();
                }
            }
        }

        private void GetDefaultRuleCount()
        {
            RuleDao _Dao = new RuleDao();
            // A failed read is only logged, and the counts keep whatever the DAO assigned.
            if (_Dao.GetDefaultRuleCount(out _UncompleteCount, out _CompleteCount) != OSCE_iAC.Error.IacErrorCode.SUCCESS)
            {
                _Log.Error(string.Format("iAC => __{0}__: {1}: Get Default Rule Count Failed.", GetType().Name, MethodBase.GetCurrentMethod().Name));
            }
        }
    }
}
