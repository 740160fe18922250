/*
 * Declares delegates for reading a message element against a data row and for creating field
 * commands.
 */
namespace AlmeZo.CALLEDOR.LogProcessor
{
	internal delegate AlmeZo.CALLEDOR.MCP.MsgElement GetElement(AlmeZo.CALLEDOR.MCP.Message mcpMessage, System.Data.DataRow row);
	internal delegate IFieldCommander CreateFieldCommand(int slfid, string name, string path);
}
