/*
 * Has the same two fields as DeviceEncryptionCount: encryption status and device count.
 */
namespace CydaNia.VELNENORServer.Types
{
    public class DeviceEncryptionCountResponce
    {
        public int EncryptionStatus;
        public int DevicesCount;
    }
}
