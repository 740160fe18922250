/*
 * Returns the command director to use by default: the one stored through SetDefaultCmdDirector if
 * there is one, otherwise a new TsDefaultCmdDirector.
 */
using Core.Handler.HttpCmdDirector.Interface;

namespace Core.Handler.HttpCmdDirector
{
    public class HttpCmdDirectorFactory
    {
        static IHttpCommandDirector m_DefaultCmdDirector = null;
        public static IHttpCommandDirector CreateDefaultCmdDirector()
        {
            // When no director has been stored, each call builds a new instance, and storing null
            // brings that behaviour back.
            if (m_DefaultCmdDirector != null)
            {
                return m_DefaultCmdDirector;
            }
            else
            {
                return new TsDefaultCmdDirector();
            }          
        }

        public static void SetDefaultCmdDirector(IHttpCommandDirector value)
        {
            m_DefaultCmdDirector = value;
        }
    }
}
