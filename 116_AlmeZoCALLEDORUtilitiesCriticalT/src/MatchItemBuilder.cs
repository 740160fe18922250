/*
 * Sorts each Criteria into a builder, then turns the builders into MatchItems. Criteria with no
 * NotEqual and no repeated field ID go to a RegexBuilder. That builder is shared by all such
 * criteria with the same logType and category, so they end up as one combined regex. Every other
 * criteria gets its own RegexCompositeBuilder. PutCriteria must be called for all criteria before
 * GetMatchItems, which builds one item per builder.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlmeZo.CALLEDOR.Utilities.CriticalThreatEngine
{
    class MatchItemFactory
    {
        public enum MatchItemType
        {
            RegexItemType = 0,
            RegexCompositeItemType
        }

        private List<MatchItemBuilder> _regexBuilders = new List<MatchItemBuilder>();
        private List<MatchItemBuilder> _regexCompositeBuilders = new List<MatchItemBuilder>();

        /// <summary>
        /// NotEqual needs a negated test, and a repeated ID cannot share one field slot in the
        /// merged pattern, since later conditions overwrite earlier ones there. Either case sends
        /// the criteria to the composite type, which tests each condition alone.
        /// </summary>
        private MatchItemType getMatchItemType(Criteria criteria)
        {
            //move the Condition with "NotEqual" to the composite regex at first. This will improve performance
            foreach (Condition condition in criteria.conditions ?? Enumerable.Empty<Condition>())
            {
                if (condition.ruleOpId == (int)RuleOpID.NotEqual)
                {
                    return MatchItemType.RegexCompositeItemType;
                }
            }

            List<int> keys = new List<int>();
            foreach (Condition condition in criteria.conditions ?? Enumerable.Empty<Condition>())
            {
                if (keys.Contains(condition.ID))
                {
                    return MatchItemType.RegexCompositeItemType;
                }
                keys.Add(condition.ID);
            }
            return MatchItemType.RegexItemType;
        }

        /// <summary>
        /// Finds or creates the builder for this logType/category pair by linear search. Criteria
        /// with the same pair therefore accumulate in one builder and are OR'd together.
        /// </summary>
        private MatchItemBuilder getRegexBuilder(int logType, int category)
        {
            MatchItemBuilder builder = null;
            foreach (MatchItemBuilder item in _regexBuilders)
            {
                if (item.logType == logType && item.category == category)
                {
                    builder = item;
                    break;
                }
            }
            if (builder == null)
            {
                builder = new RegexBuilder();
                builder.logType = logType;
                builder.category = category;
                _regexBuilders.Add(builder);
            }
            return builder;
        }

        /// <summary>
        /// Always a new builder: composite criteria are never merged, even when they share logType
        /// and category.
        /// </summary>
        private MatchItemBuilder getRegexCompositeBuilder(int logType, int category)
        {
            MatchItemBuilder builder = new RegexCompositeBuilder();
            builder.logType = logType;
            builder.category = category;
            _regexCompositeBuilders.Add(builder);
            return builder;
        }

        /// <summary>
        /// Merged regex items come first, then composite ones, each in creation order. This order
        /// carries into the order of Match's result.
        /// </summary>
        public List<MatchItem> GetMatchItems()
        {
            List<MatchItem> result = new List<MatchItem>();
            foreach (MatchItemBuilder builder in _regexBuilders)
            {
                MatchItem matchItem = builder.GetResult();
                result.Add(matchItem);
            }
            foreach (MatchItemBuilder builder in _regexCompositeBuilders)
            {
                MatchItem matchItem = builder.GetResult();
                result.Add(matchItem);
            }
            return result;
        }

        public void PutCriteria(Criteria criteria)
        {
            MatchItemType matchItemType = getMatchItemType(criteria);
            MatchItemBuilder targetBuilder = null;
            switch (matchItemType)
            {
                case MatchItemType.RegexItemType:
                    targetBuilder = getRegexBuilder(criteria.logType, criteria.category);
                    break;
                
				case MatchItemType.RegexCompositeItemType:
                    targetBuilder = getRegexCompositeBuilder(criteria.logType, criteria.category);
                    break;
            }
            if (targetBuilder != null)
            {
                targetBuilder.AddCriteria(criteria);
            }
        }
    }

    interface MatchItemBuilder
    {
        int logType { get; set; }
        int category { get; set; }
        void AddCriteria(Criteria criteria);
        MatchItem GetResult();
    }
}
