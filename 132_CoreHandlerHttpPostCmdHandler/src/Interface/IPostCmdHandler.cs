/*
 * Declares a post-command step that takes a parameter dictionary and returns a parameter
 * dictionary as its result.
 */
using Core.Common.CommonDefinition.Paramter;
using Newtonsoft.Json.Linq;
using CommonDefinition = Core.Common.CommonDefinition;
using CommonDefinitionLog = Core.Common.CommonDefinition.Log;
using CommonDefinitionError = Core.Common.CommonDefinition.Error;
using CoreHttpPostCmdHandler = Core.Handler.HttpPostCmdHandler;
using HttpPostCmdHandlerInterface = Core.Handler.HttpPostCmdHandler.Interface;

namespace Core.Handler.HttpPostCmdHandler.Interface
{
    public interface IPostCmdHandler
    {
        ParmDictionary Process(ParmDictionary parms);
    }
}
