/*
 * Pairs an encryption status value with a device count.
 */
namespace CydaNia.VELNENORServer.Types
{
    public class DeviceEncryptionCount
    {
        public int EncryptionStatus;
        public int DevicesCount;
    }
}
