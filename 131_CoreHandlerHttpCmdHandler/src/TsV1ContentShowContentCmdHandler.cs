/*
 * Handles the show content command by passing parms to a TsShowContentCmdDirector and returning
 * its result, with the result logged on the way out.
 */
using System.Linq;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HandlerDefinition.Response;
using Core.Handler.HandlerDefinition.Response.ResultData;
using Core.Handler.HttpCmdDirector;
using Core.Handler.HttpCmdDirector.Interface;
using Core.Handler.HttpCmdHandler.Interface;
using Core.Common.CommonDefinition.Log;
using log4net;

namespace Core.Handler.HttpCmdHandler
{
    class TsV1ContentShowContentCmdHandler : ICmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        /// <summary>
        /// Created once per handler instance and reused for every Process call.
        /// </summary>
        private readonly TsShowContentCmdDirector director = new TsShowContentCmdDirector();

        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            ParmDictionary result = director.Process(parms);            
            m_log.Debug($"<< [result]={string.Join(",", result)}");

            return result;
        }
    }
}
