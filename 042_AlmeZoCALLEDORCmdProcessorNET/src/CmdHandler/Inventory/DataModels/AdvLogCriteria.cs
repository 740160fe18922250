/*
 * Holds one AdvLogSearchResource, null until set, in its only property.
 */
namespace AlmeZo.CALLEDOR.CmdProcessor.NET.CmdHandler.Inventory.DataModels
{
    public class AdvLogCriteria
    {        
        public AdvLogSearchResource AdvSearchResource { get; set; }        
    }
}
