/*
 * Three security levels with uneven values 5, 2 and 1, listed highest first.
 */
namespace RenmeNo.Enums
{
    public enum WebSecrity
    {
        High = 5,
        Medium = 2,
        Low = 1
    }
}
