/*
 * Contracts for a handler that processes parameters and for an invoker that dispatches to one.
 */
using Core.Common.CommonDefinition.Paramter;

namespace Core.Handler.HttpCmdHandler.Interface
{
    public interface ICmdHandler
    {
        ParmDictionary Process(ParmDictionary parms);
    }

    public interface IInvokeCmdHandler
    {
        ParmDictionary InvokeCmdHandler(ParmDictionary parms);
    }
}
