/*
 * Static factory for the aggregator parts. Each Create method returns the instance registered
 * through its matching setter if there is one, and otherwise a new default implementation on every
 * call. A registered instance is handed to all callers until the setter is called again, and
 * passing null brings back the default behaviour.
 */
using Core.Utility.Aggregator.Interface;
using Core.Utility.Aggregator.AggregationValList;

namespace Core.Utility.Aggregator
{
    public class AggregatorFactory
    {
        /// <summary>
        /// Each field stays null until its setter is called, and null means that a fresh default
        /// object is created on every call.
        /// </summary>
        private static IResponseAggregatorHelper m_ResponseAggregatorHelper;
        private static IResponseAggregator m_SameOrDefaultResAggregator;
        private static IResponseAggregator m_SameOrConcatResAggregator;
        private static IAggregationValList m_AggregationValList;
        private static IInvokeAggregator m_InvokeAggregator;

        public static IResponseAggregatorHelper CreateResponseAggregatorHelper()
        {
            // For example, after SetResponseAggregatorHelper(h), every call returns h. After
            // SetResponseAggregatorHelper(null), each call builds a new ResponseAggregatorHelper
            // again.
            return null != m_ResponseAggregatorHelper ? m_ResponseAggregatorHelper : new ResponseAggregatorHelper();
        }

        public static void SetResponseAggregatorHelper(IResponseAggregatorHelper value) { m_ResponseAggregatorHelper = value; }

        public static IResponseAggregator CreateSameOrDefaultResAggregator()
        {
            return null != m_SameOrDefaultResAggregator ? m_SameOrDefaultResAggregator : new TsSameOrDefaultRespAggregator();
        }

        public static void SetSameOrDefaultResAggregator(IResponseAggregator value) { m_SameOrDefaultResAggregator = value; }

        public static IResponseAggregator CreateSameOrConcatResAggregator()
        {
            return null != m_SameOrConcatResAggregator ? m_SameOrConcatResAggregator : new TsSameOrConcatRespAggregator();
        }

        public static void SetSameOrConcatResAggregator(IResponseAggregator value) { m_SameOrConcatResAggregator = value; }

        public static IAggregationValList CreateAggregationValList()
        {
            return null != m_AggregationValList ? m_AggregationValList : new TsAggregationValList();
        }

        public static void SetAggregationValList(IAggregationValList value) { m_AggregationValList = value; }

        public static IInvokeAggregator CreateInvokeAggregator()
        {
            return null != m_InvokeAggregator ? m_InvokeAggregator : new TsInvokeAggregator();
        }

        public static void SetInvokeAggregator(IInvokeAggregator value) { m_InvokeAggregator = value; }
    }
}
