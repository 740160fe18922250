/*
 * Fallback handler that HttpCmdHandler selects when no mapping matches a URL outside
 * Backend/Resource; it hands parms unchanged to the default command director and returns that
 * director's result.
 */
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
    public class TsDefaultCmdHandler : ICmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly IHttpCommandDirector director = HttpCmdDirectorFactory.CreateDefaultCmdDirector();
        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            return director.Process(parms);
        }        
    }
}
