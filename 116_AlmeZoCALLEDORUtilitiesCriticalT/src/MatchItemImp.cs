/*
 * Implements the two kinds of match item and their builders. A RegexItem joins selected log
 * fields, uppercased, into one colon-delimited string and tests it against a compiled pattern,
 * optionally negating the outcome. A RegexCompositeItem ANDs several RegexItems. RegexBuilder
 * turns many criteria into one RegexItem with an alternation pattern. RegexCompositeBuilder makes
 * one RegexItem per condition of a single criteria.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace AlmeZo.CALLEDOR.Utilities.CriticalThreatEngine
{
    class RegexItem : MatchItem
    {
        private int _logType;
        private int _category;
        private string _expression;
        private Regex _regex;
        /// <summary>
        /// Log field IDs, in the same order as the pattern's colon-separated slots.
        /// </summary>
        private List<int> _keys;
        /// <summary>
        /// False for NotEqual items, whose regex result is inverted.
        /// </summary>
        private bool _positive;

        public int logType
        {
            get { return _logType; }
        }

        public int category
        {
            get { return _category; }
        }

        public RegexItem(int logType, int category, string expression, bool positive, List<int> keys)
        {
            _logType = logType;
            _category = category;
            _expression = expression;
            _positive = positive;
            _keys = keys;
            _regex = new Regex(_expression, RegexOptions.Compiled);
        }

        public bool Match(Dictionary<int, string> dicLog)
        {
            // For keys [3, 5] and log {3:"ab", 5:"xyz"}, the string becomes ":AB:XYZ:", which
            // matches a pattern such as "(:(AB):(X).*:)".
            string joinValues = string.Empty;
            bool result;
            foreach (int key in _keys)
            {
                joinValues += ":";
                // A missing field still adds its colon, leaving an empty slot so later fields stay
                // aligned with the pattern.
                if (dicLog.ContainsKey(key))
                {
                    joinValues += dicLog[key].ToUpper();
                }
                else
                {
                    joinValues += string.Empty;
                }
            }
            // With no keys the string stays empty, and the pattern built for that case is ".*",
            // which matches it.
            if (!string.IsNullOrEmpty(joinValues))
            {
                joinValues += ":";
            }
            // IsMatch is unanchored and searches the whole joined string.
            result = _regex.IsMatch(joinValues);
            if (_positive)
            {
                return result;
            }
            else
            {
                return !result;
            }
        }
    }

    class RegexCompositeItem : MatchItem
    {
        private int _logType;
        private int _category;
        public int logType
        {
            get { return _logType; }
        }
        public int category
        {
            get { return _category; }
        }

        private List<MatchItem> _matchItems = new List<MatchItem>();

        public RegexCompositeItem(int logType, int category)
        {
            _logType = logType;
            _category = category;
        }

        public void Add(MatchItem item)
        {
            _matchItems.Add(item);
        }

        /// <summary>
        /// All parts must match. It stops at the first failure, and an item with no parts matches
        /// every log.
        /// </summary>
        public bool Match(Dictionary<int, string> dicLog)
        {
            foreach (MatchItem matchItem in _matchItems)
            {
                if (!matchItem.Match(dicLog))
                {
                    return false;
                }
            }
            return true;
        }
    }

    class RegexBuilder : MatchItemBuilder
    {
        /// <summary>
        /// Every criteria put in for this builder's logType and category. They become alternatives
        /// in one pattern.
        /// </summary>
        private List<Criteria> _criteria_list = new List<Criteria>();

        public int logType { get; set; }
        public int category { get; set; }

        public void AddCriteria(Criteria criteria)
        {
            _criteria_list.Add(criteria);
        }

        public MatchItem GetResult()
        {
            List<int> keys;
            // Uppercasing the pattern pairs with RegexItem uppercasing field values, so comparison
            // ignores case. The keys returned here fix the field order the item joins.
            string expression = RegularExpression.GenerateCategoryExpression(_criteria_list, out keys).ToUpper();
            RegexItem result = new RegexItem(logType, category, expression, true, keys);
            Logger.LogFormat(LogLevel.DEBUG, "{0},{1}", logType, category);
            Logger.LogList<int>(LogLevel.DEBUG, keys, ",");
            Logger.LogFormat(LogLevel.DEBUG, "{0}", expression);
            return result;
        }
    }

    class RegexCompositeBuilder : MatchItemBuilder
    {
        private Criteria _criteria;

        public int logType { get; set; }
        public int category { get; set; }

        public void AddCriteria(Criteria criteria)
        {
            // Only one criteria is kept; the factory gives each composite criteria its own
            // builder.
            _criteria = criteria;
        }

        public MatchItem GetResult()
        {
            RegexCompositeItem compositeItem = new RegexCompositeItem(logType, category);
            foreach(Condition condition in _criteria.conditions ?? Enumerable.Empty<Condition>())
            {
                List<int> targetKeys;
                string expression = RegularExpression.GenerateOneConditionExpression(condition, out targetKeys).ToUpper();
                bool positive = true;
                // NotEqual reuses the Equal alternation and is negated at match time, so a log
                // passes when the field equals none of the values. A missing field gives an empty
                // slot and passes unless an empty value is listed.
                if (condition.ruleOpId == (int)RuleOpID.NotEqual)
                {
                    positive = false;
                }
                RegexItem item = new RegexItem(logType, category, expression, positive, targetKeys);
                Logger.LogFormat(LogLevel.DEBUG, "[Composite] {0},{1}", logType, category);
                Logger.LogList<int>(LogLevel.DEBUG, targetKeys, ",");
                Logger.LogFormat(LogLevel.DEBUG, "{0}", expression);
                Logger.LogFormat(LogLevel.DEBUG, "positive:{0}", positive);
                compositeItem.Add(item);
            }
            return compositeItem;
        }
    }
}
