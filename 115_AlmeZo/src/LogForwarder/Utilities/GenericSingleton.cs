/*
 * Lazily creates one shared T per closed generic type on the first GetInstance, under a lock on
 * typeof(T), so concurrent first calls create only one instance.
 */
namespace LogForwarder.Utilities
{
    public class GenericSingleton<T> where T : class, new()
    {
        private static T instance;

        public static T GetInstance()
        {
            lock (typeof(T))
            {
                if (null == instance)
                {
                    instance = new T();
                }
                return instance;
            }
        }
    }
}
