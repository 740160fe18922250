/*
 * Contract for a decorator that takes request parameters and returns them.
 */
using Core.Common.CommonDefinition.Paramter;

namespace Core.Utility.Decorator.Interface
{
    public interface IConcretedDecorator
    {
        ParmDictionary Decorate(ParmDictionary parms);
    }
}
