/*
 * Names two database modes, Sql (0) and Windows (1).
 */
namespace RenmeNo.Enums
{
    public enum DataBaseMode
    {
        Sql,
        Windows
    }
}
