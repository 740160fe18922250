/*
 * Translates criteria into regular expressions over the colon-joined strings that RegexItem
 * builds. Each condition becomes an escaped alternation of its values, shaped by its operator. A
 * criteria becomes one slot per field key, and a list of criteria becomes an alternation of those.
 * Slots with no constraint hold ".*".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace AlmeZo.CALLEDOR.Utilities.CriticalThreatEngine
{
    class RegularExpression
    {
        /// <summary>
        /// Escapes each value and joins them with "|". For example, ["a.b", "c"] gives "(a\.b|c)",
        /// and an empty list gives "()".
        /// </summary>
        static string generateValueExpression(List<string> value_list)
        {
            string result = string.Empty;
            foreach (string item in value_list)
            {
                if (string.IsNullOrEmpty(result))
                {
                    result += Regex.Escape(item);
                }
                else
                {
                    result = result + "|" + Regex.Escape(item);
                }
            }
            return "(" + result + ")";
        }

        /// <summary>
        /// Prefix adds a trailing ".*", Suffix a leading one and Contain both. Equal and NotEqual
        /// share the plain alternation because RegexItem applies the negation.
        /// </summary>
        static string generateConditionExpression(RuleOpID rule, List<string> value_list)
        {
            string result = string.Empty;
            switch (rule)
            {
                case RuleOpID.Equal:
                case RuleOpID.NotEqual:
                    result = generateValueExpression(value_list);
                    break;
                case RuleOpID.Prefix:
                    result = generateValueExpression(value_list) + ".*";
                    break;
                case RuleOpID.Suffix:
                    result = ".*" + generateValueExpression(value_list);
                    break;
                case RuleOpID.Contain:
                    result = ".*" + generateValueExpression(value_list) + ".*";
                    break;
            }
            return result;
        }

        /// <summary>
        /// Starts every key at ".*" so fields this criteria does not mention accept any value, then
        /// overwrites its own keys. A repeated ID keeps only its last condition. For example, keys
        /// [3, 5] with only Equal ["ab"] on 3 give ":(ab):.*:".
        /// </summary>
        static string generateCriteriaExpression(Criteria criteria, List<int> keys)
        {
            Dictionary<int, string> map = new Dictionary<int, string>();
            string result;
            foreach (int key in keys)
            {
                map.Add(key, ".*");
            }
            foreach (Condition condition in criteria.conditions ?? Enumerable.Empty<Condition>())
            {
                int id = condition.ID;
                RuleOpID rule = (RuleOpID)condition.ruleOpId;
                List<string> value_list = condition.values;

                string exp = generateConditionExpression(rule, value_list);
                map[id] = exp;
            }
            result = string.Empty;
            foreach (int key in keys)
            {
                if (string.IsNullOrEmpty(result))
                {
                    // The first slot also gets a leading colon, so n keys produce n+1 colons,
                    // matching RegexItem's joined string.
                    result = result + ":" + map[key] + ":";
                }
                else
                {
                    result = result + map[key] + ":";
                }
            }
            // No keys means nothing to test, so the pattern matches everything.
            if (string.IsNullOrEmpty(result))
            {
                result += ".*";
            }
            return result;
        }

        /// <summary>
        /// Collects every condition ID across all criteria in first-seen order, so each criteria's
        /// pattern has the same slot layout as the string RegexItem builds from out_keys. The
        /// criteria patterns are then OR'd: Equal ["ab"] on 3 and Prefix ["x"] on 5 give
        /// "(:(ab):.*:)|(:.*:(x).*:)".
        /// </summary>
        public static string GenerateCategoryExpression(List<Criteria> criteria_list, out List<int> out_keys)
        {
            List<int> keys = new List<int>();
            string result;
            foreach (Criteria criteria in criteria_list)
            {
                foreach (Condition condition in criteria.conditions ?? Enumerable.Empty<Condition>())
                {
                    int id = condition.ID;
                    if (!keys.Contains(id))
                    {
                        keys.Add(id);
                    }
                }
            }

            result = string.Empty;
            foreach (Criteria criteria in criteria_list)
            {
                if (string.IsNullOrEmpty(result))
                {
                    result = result + "(" + generateCriteriaExpression(criteria, keys) + ")";
                }
                else
                {
                    result = result + "|(" + generateCriteriaExpression(criteria, keys) + ")";
                }
            }
            out_keys = keys;
            return result;
        }

        /// <summary>
        /// Pattern for a single condition in its own one-key slot. For example, Contain ["x"] on ID
        /// 4 gives ":.*(x).*:" with out_keys [4].
        /// </summary>
        public static string GenerateOneConditionExpression(Condition condition, out List<int> out_keys)
        {
            List<int> keys = new List<int>();
            keys.Add(condition.ID);
            string exp = generateConditionExpression((RuleOpID)condition.ruleOpId, condition.values);
            string result = ":" + exp + ":";
            out_keys = keys;
            return result;
        }
    }
}
