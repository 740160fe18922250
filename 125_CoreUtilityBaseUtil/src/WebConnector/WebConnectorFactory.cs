/*
 * Returns the given connector unchanged, or a new WebConnector when the argument is null.
 */
namespace Core.Utility.BaseUtil.WebConnector
{
    public class WebConnectorFactory
    {

        public static AWebConnector CreateDefaultWebConnector(AWebConnector connector = null)
        {
            if (connector != null)
            {
                return connector;
            }
            else
            {
                return new WebConnector();
            }
        }
    }
}
