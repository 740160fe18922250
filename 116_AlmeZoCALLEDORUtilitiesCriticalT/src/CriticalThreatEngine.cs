/*
 * Loads a JSON pattern file into static state once, then tells each log which categories it falls
 * into. Initial reads the file and deserializes it into Criteria. It drops any criteria whose
 * operator is not a RuleOpID, feeds the rest through MatchItemFactory and groups the resulting
 * MatchItems by logType. Match works only after a successful Initial: it runs the items for the
 * log's type and collects their categories. All state is static and shared by every caller.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AlmeZo.CALLEDOR.Utilities.CriticalThreatEngine
{
    public class CriticalThreatEngine
    {
        public enum CTE_ErrorCode
        {
            SUCCESS = 0,
            ERROR = 1,
            PATTERN_NOT_EXIST = 2,
            PATTERN_FORMAT_INVALID = 3
        }

        /// <summary>
        /// Match items keyed by logType. Filled only in Initial and read by Match.
        /// </summary>
        private static Dictionary<int, List<MatchItem>> _dicItems = new Dictionary<int, List<MatchItem>>();
        private static List<Criteria> _criteria_list = new List<Criteria>();
        private static bool _init = false;
        private static string _pattern;

        /// <summary>
        /// A criteria is valid when every condition's ruleOpId is a defined RuleOpID value (0 to
        /// 4). Null conditions count as none and pass.
        /// </summary>
        static bool isCriteriaValid(Criteria criteria)
        {
            foreach(Condition condition in criteria.conditions ?? Enumerable.Empty<Condition>())
            {
                if (!Enum.IsDefined(typeof(RuleOpID), condition.ruleOpId))
                {
                    return false;
                }
            }
            return true;
        }

        public static CTE_ErrorCode Initial(string patternPathname, DebuglogFunc debuglog)
        {
            // After a successful load, later calls return SUCCESS without rereading the file or
            // replacing the logger.
            if (_init)
            {
                return CTE_ErrorCode.SUCCESS;
            }
            // The logger is set before any check, so the file and format errors below reach the
            // callback.
            if (debuglog != null)
            {
                Logger.SetLogger(debuglog);
            }

            if (File.Exists(patternPathname))
            {
                using (StreamReader fileReader = new StreamReader(patternPathname))
                {
                    _pattern = fileReader.ReadToEnd();
                }
            }
            else
            {
                Logger.Log(LogLevel.ERROR, "pattern not exist");
                return CTE_ErrorCode.PATTERN_NOT_EXIST;
            }

            List<Criteria> criteria_list = null;
            try
            {
                criteria_list = JsonConvert.DeserializeObject<List<Criteria>>(_pattern);
            }
            catch (Exception ex)
            {
                Logger.LogFormat(LogLevel.ERROR, "pattern format invalid, exception:{0}", ex.Message);
                return CTE_ErrorCode.PATTERN_FORMAT_INVALID;
            }

            foreach (Criteria criteria in criteria_list)
            {
                if (isCriteriaValid(criteria))
                {
                    _criteria_list.Add(criteria);
                }
                else
                {
                    Logger.LogFormat(LogLevel.WARN, "criteria {0} invalid, ignore it", JsonConvert.SerializeObject(criteria));
                }
            }

            MatchItemFactory matchItemFactory = new MatchItemFactory();
            foreach (Criteria criteria in _criteria_list)
            {
                matchItemFactory.PutCriteria(criteria);
            }
            foreach (MatchItem matchItem in matchItemFactory.GetMatchItems())
            {
                // Items sharing a logType go in one list in factory order: merged regex items
                // first, then composite ones.
                int logType = matchItem.logType;
                if (!_dicItems.ContainsKey(logType))
                {
                    _dicItems.Add(logType, new List<MatchItem>());
                }
                _dicItems[logType].Add(matchItem);
            }

            // _init turns true only here, so a failed load leaves Match throwing.
            _init = true;
            return CTE_ErrorCode.SUCCESS;
        }

        public static bool IsInitial()
        {
            return _init;
        }

        public static List<int> Match(int logType, Dictionary<int, string> dicLog)
        {
            if (!_init)
            {
                Logger.Log(LogLevel.WARN, "Engine has NOT been initiated yet");
                throw new InvalidOperationException();
            }
            List<int> result = new List<int>();

            // An unknown logType yields an empty list, not an error.
            if (!_dicItems.ContainsKey(logType))
            {
                return result;
            }
            foreach (MatchItem item in _dicItems[logType])
            {
                // Several items can share a category, so Contains keeps each category once, in
                // first-match order. For example, matching items for categories 7, 7 and 9 give
                // [7, 9].
                if (item.Match(dicLog) && !result.Contains(item.category))
                {
                    result.Add(item.category);
                }
            }
            return result;
        }
    }
}
