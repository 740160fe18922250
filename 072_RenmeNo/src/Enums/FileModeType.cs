/*
 * Tells a folder (0) from a file (1), with fixed values.
 */
namespace RenmeNo.Enums
{
    public enum FileModeType
    {
        Folder = 0,
        File = 1,
    }
}
