/*
 * Levels 0, 1, 8 and 255; FULL sets all eight low bits.
 */
namespace AlmeZo.TMCM.Utilities.WebUtilities
{
    public enum MenuPermission
    {
        NOSETTING = 0,
        READONLY = 1,
        NOCREATE = 8,
        FULL = 255
    }
}
