/*
 * Two modes, INIT (0) and MIGRATE (1), passed to WGF_Manager in IExecCommand.
 */
namespace RenmeNo.Enums
{
    public enum WGFMode
    {
        INIT,
        MIGRATE
    }
}
