/*
 * Two service states, disable (0) and enable (1).
 */
namespace TicAgent4MDR
{
    public enum eMDRServiceStatus
    {
        disable,
        enable
    }
}
