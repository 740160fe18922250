namespace Core.Common.CommonDefinition.Type
{
    /// <summary>
    /// Numbers are stored values; the comments give display text.
    /// </summary>
    public enum AgentMachineType
    {
        DESKTOP = 1, // 'Desktop'
        SERVER = 2, //'Server'
        Desktop = DESKTOP, Server = SERVER, // the names 129 uses
    }
}
