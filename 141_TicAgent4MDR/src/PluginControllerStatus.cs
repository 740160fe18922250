/*
 * Gives the two plugin controller states: Disconnected is 0, Connected 1.
 */
using System.Xml.Serialization;



namespace TicAgent4MDR
{    
    public enum PluginControllerStatus
    {
        Disconnected = 0x0,
        Connected
    };
   
}
