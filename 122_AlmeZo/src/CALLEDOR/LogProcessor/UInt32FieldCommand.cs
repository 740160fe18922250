/*
 * Field command that copies an unsigned 32-bit element from the MCP message into the data row
 * column named by Name.
 */
using System;
using System.Data;
using AlmeZo.CALLEDOR.MCP;

namespace AlmeZo.CALLEDOR.LogProcessor
{
    class UInt32FieldCommand : FieldCommand
    {
        public UInt32FieldCommand(int slfid, string name, string path)
            : base(slfid, name, path)
        {
        }

        public override void Execute(Message mcpMessage, DataRow dataRow)
        {
            MsgElement elem = GetMsgElement(mcpMessage, dataRow);
            // No element from GetMsgElement means no write to the row.
            if (elem != null)
            {
                UInt32 value = elem.GetUint32();
                dataRow[Name] = value;
            }
        }
    }
}
