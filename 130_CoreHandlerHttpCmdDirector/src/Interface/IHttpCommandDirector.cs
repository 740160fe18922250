/*
 * Contract for directors: take the request parameters and return the processed response
 * dictionary.
 */
using Core.Common.CommonDefinition.Paramter;

namespace Core.Handler.HttpCmdDirector.Interface
{
    public interface IHttpCommandDirector
    {
        ParmDictionary Process(ParmDictionary parms);
    }
}
