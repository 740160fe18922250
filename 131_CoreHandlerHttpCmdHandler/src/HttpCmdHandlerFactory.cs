/*
 * Supplies the IInvokeCmdHandler used for invocation. A handler injected through
 * SetInvokeCmdHandler takes precedence; otherwise each call gets a TsInvokeCmdHandler.
 */
using Core.Handler.HttpCmdHandler.Interface;

namespace Core.Handler.HttpCmdHandler
{
    public class HttpCmdHandlerFactory
    {
        private static IInvokeCmdHandler m_InvokeCmdHandler;

        public static IInvokeCmdHandler CreateInvokeCmdHandler()
        {
            if (m_InvokeCmdHandler != null)
            {
                return m_InvokeCmdHandler;
            }
            // Nothing is cached here, so without an injected handler every call builds a new
            // instance.
            return new TsInvokeCmdHandler();
        }

        public static void SetInvokeCmdHandler(IInvokeCmdHandler value)
        {
            m_InvokeCmdHandler = value;
        }
    }
}
