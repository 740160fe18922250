/*
 * Device install data: names, ids, an int DeviceType, two byte arrays held by reference, a
 * one-group flag and user credentials.
 */
namespace CydaNia.VELNENORServer.Types
{
    public class InstallClientDevice
    {
      public string   DeviceName;
      public string   EnterpriseName;
      public string   DeviceID;
      public int   DeviceType;
      public string DeviceParentID;
      public byte[]   CommEncryptionKey;
      public byte[]   DeviceEncryptionKey;
      public bool   CanOnlyBeInOneGroup;
      public string   ModTimestamp;
      public string   UserID;
      public string Password;
    }
}
