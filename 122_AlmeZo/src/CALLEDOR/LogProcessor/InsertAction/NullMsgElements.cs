/*
 * An always-empty element array: Count is zero and any index throws ArgumentOutOfRangeException.
 */
using System;
using AlmeZo.CALLEDOR.MCP;

namespace AlmeZo.CALLEDOR.LogProcessor.InsertAction
{
    class NullMsgElements : IMsgElementArray
    {
        public int Count
        {
            get { return 0; }
        }

        public MsgElement this[int index]
        {
            get { throw new ArgumentOutOfRangeException(); }
        }
    }
}
