/*
 * Returns the helper stored by SetDecoratorHelper for the whole process, or a new DecoratorHelper
 * on each call when none is set; storing null restores that default.
 */
using Core.Utility.Decorator.Interface;

namespace Core.Utility.Decorator
{
    public class DecoratorFactory
    {
        private static IDecoratorHelper m_decoratroHelper;

        public static IDecoratorHelper CreateDecoratorHelper()
        {
            return m_decoratroHelper == null ? new DecoratorHelper() : m_decoratroHelper;
        }

        public static void SetDecoratorHelper(IDecoratorHelper decoratorHelper)
        {
            m_decoratroHelper = decoratorHelper;
        }
    }
}
