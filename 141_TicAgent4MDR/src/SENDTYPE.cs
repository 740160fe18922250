/*
 * Lists send modes: All is 0, then Snapshot 1, Update 2.
 */
namespace TicAgent4MDR
{
    internal enum SENDTYPE
    {
        All = 0,
        Snapshot,
        Update
    }
}
