/*
 * Holds one command's parameters as plain settable properties: time_range is an int that stays 0
 * unless set, and the other four are strings that start null.
 */
namespace AlmeZo.CALLEDOR.CmdProcessor.NET.CmdHandler.Inventory.DataModels
{
    public class CmdParameter
    {
        public string criteria { get; set; }
        public string ResourceType { get; set; }
        public string sort { get; set; }
        public int time_range { get; set; }
        public string view { get; set; }

        public CmdParameter()
        {

        }
    }
}
