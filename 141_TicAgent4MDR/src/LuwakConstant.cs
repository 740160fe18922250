/*
 * Holds one constant, the service name string "MDRService".
 */
namespace TicAgent4MDR
{
    public static class LuwakConstant
    {
        public const string SERVICE_NAME = "MDRService";
    }
}
