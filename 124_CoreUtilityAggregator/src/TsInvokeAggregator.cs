/*
 * Creates an aggregator from its type name and calls its public Aggregate method by reflection,
 * returning the resulting ParmDictionary.
 */
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition;
using Core.Utility.Aggregator.Interface;
using System;
using System.Reflection;

namespace Core.Utility.Aggregator
{
    public class TsInvokeAggregator : IInvokeAggregator
    {
        public ParmDictionary InvokeAggregator(string aggregatorName, object[] parms)
        {
            //this Assembly must be the same as your
            //classes Assembly of the "ClassName" class.
            Type DynamicClass = Assembly.GetExecutingAssembly().GetType(aggregatorName);

            // The name must be namespace-qualified, e.g.
            // "Core.Utility.Aggregator.TsSumRespAggregator", the type needs a public parameterless
            // constructor, and parms must match the parameters of Aggregate.
            object instance = Activator.CreateInstance(DynamicClass);
            return (ParmDictionary)DynamicClass.InvokeMember("Aggregate",
                     BindingFlags.Instance |
                     BindingFlags.Public |
                     BindingFlags.InvokeMethod,
                     null, instance, parms);
        }
    }
}
