/*
 * Lists the stages an action can be in, from None through Cancelled.
 */
namespace RenmeNo.Enums
{
    public enum ActionState
    {
        None,
        Initializing,
        Planing,
        Applying,
        Cancelled
    }
}
