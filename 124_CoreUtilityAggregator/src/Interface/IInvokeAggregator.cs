/*
 * Runs an aggregator chosen by name with an argument array and returns a ParmDictionary.
 */
using Core.Common.CommonDefinition.Paramter;

namespace Core.Utility.Aggregator.Interface
{
    public interface IInvokeAggregator
    {
        ParmDictionary InvokeAggregator(string aggregatorName, object[] parms);
    }
}
