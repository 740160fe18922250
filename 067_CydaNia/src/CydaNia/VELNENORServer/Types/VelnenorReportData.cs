/*
 * Wraps a single byte array, null until assigned.
 */
namespace CydaNia.VELNENORServer.Types
{
    public class VelnenorReportData
    {
        public byte[] Data;
    }
}
