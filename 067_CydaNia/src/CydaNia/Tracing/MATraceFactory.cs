/*
 * Creates trace workers, returning a new MATraceWorkerObvoTor on every call.
 */
namespace CydaNia.Tracing
{
    public static class MATraceFactory
    {
        public static MATraceWorker CreateInstance()
        {
            return new MATraceWorkerObvoTor();
        }
    }
}
