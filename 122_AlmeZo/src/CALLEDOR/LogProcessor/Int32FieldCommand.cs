/*
 * Field command that copies a signed 32-bit element from the MCP message into the data row column
 * named by Name.
 */
using System;
using System.Data;
using AlmeZo.CALLEDOR.MCP;

namespace AlmeZo.CALLEDOR.LogProcessor
{
    class Int32FieldCommand : FieldCommand
    {
        public Int32FieldCommand(int slfid, string name, string path)
            : base(slfid, name, path)
        {
        }

        public override void Execute(Message mcpMessage, DataRow dataRow)
        {
            MsgElement elem = GetMsgElement(mcpMessage, dataRow);
            // A null result from GetMsgElement leaves the column as it was.
            if (elem != null)
            {
                Int32 value = elem.GetInt32();
                dataRow[Name] = value;
            }
        }
    }
}
