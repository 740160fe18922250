// MATraceListener: written from its caller (MATraceWorkerObvoTor), which puts it in place of the
// DefaultTraceListener of its trace sources. It writes where the default listener writes.
namespace CydaNia.Tracing
{
    public class MATraceListener : System.Diagnostics.DefaultTraceListener
    {
    }
}
