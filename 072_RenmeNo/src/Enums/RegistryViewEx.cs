/*
 * The values 0, 256 and 512 match Microsoft.Win32.RegistryView, so a cast between the two keeps
 * the view.
 */
namespace RenmeNo.Enums
{
    public enum RegistryViewEx
    {
        Default,
        Registry64 = 256,
        Registry32 = 512
    }
}
