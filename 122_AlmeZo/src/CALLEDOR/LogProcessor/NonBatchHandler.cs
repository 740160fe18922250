/*
 * Processes one queue message at a time against a list of commands built from the log meta file.
 * The constructor lets LogMetaHelper parse the definition for one log signature. Each command it
 * creates arrives through OnCommandCreatedHandler and is appended in order, and the log's byte
 * order is read afterwards. HandleMessage decodes the body into an MCP message and runs every
 * command in that order on one shared CommandArgs.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using AlmeZo.CALLEDOR.MCP;
using AlmeZo.CALLEDOR.Utilities;
using AlmeZo.CALLEDOR.Utilities.DB;

namespace AlmeZo.CALLEDOR.LogProcessor
{
	class NonBatchHandler : IMQMessageHandler
	{
        private ByteOrder m_byteOrder;
        private List<ICommand> m_actions = new List<ICommand>();
        #region end-user code
        public NonBatchHandler(string logMetaFile, LogSignature log)
		{
            LogMetaHelper parser = new LogMetaHelper(logMetaFile);
            // Subscribing must come before ReadLogMeta, because the commands are delivered through
            // this event during parsing.
            parser.OnCommandCreatedHandler += new OnCommandCreatedHandler(this.OnCommandCreatedHandler);
            parser.ReadLogMeta(log, null);
            m_byteOrder = parser.GetLogByteOrder(log);
        }
        public void AddAction(ICommand action)
        {
            if (action == null)
            {
                throw new ArgumentNullException();
            }
            m_actions.Add(action);
        }
        #endregion
        #region IMQMessageHandler members
        public void HandleMessage(System.Messaging.Message mqMsg, object state)
        {
            if (state == null)
            {
                throw new ArgumentNullException();
            }
            Message mcpMsg = getMessageBody(mqMsg);
            // A fresh processing context per message keeps one message's state out of the next.
            InsertAction.ProcessingContext prcnCntx = new InsertAction.ProcessingContext();
            IAutoConn connection = (IAutoConn)state;
            // state must be an IAutoConn; any other object fails this cast with
            // InvalidCastException.
            CommandArgs args = new CommandArgs(mqMsg, mcpMsg, new InsertAction.OneByOneCommandArgs(connection.SqlConn, prcnCntx));
            foreach (ICommand action in m_actions)
            {
                action.Execute(args);
            }
        }

        private Message getMessageBody(System.Messaging.Message mqMsg)
        {
            mqMsg.BodyStream.Position = 0; // Mono's System.Messaging hands the body stream over read to its end
            // The whole body is copied into one array sized from the stream length before
            // decoding.
            byte[] body = new byte[mqMsg.BodyStream.Length];
            mqMsg.BodyStream.Read(body, 0, (int)mqMsg.BodyStream.Length);

            switch (m_byteOrder)
            {
                // Only NetworkOrder selects network decoding; every other ByteOrder value is
                // decoded as host order.
                case ByteOrder.NetworkOrder:
                    return Message.FromNetworkStream(body, 0, body.Length);

                default:
                    return Message.FromHostStream(body, 0, body.Length);
                    
            }


        }
        #endregion
        #region OnCommandCreated
        public void OnCommandCreatedHandler(object state)
        {
            if (state == null)
            {
                throw new ArgumentNullException("BatchHander received a null command");
            }
            m_actions.Add((ICommand)state);
        }
        #endregion
    }
}
