/*
 * Maps a message label to the handler that parses messages with that label. There are two
 * constructors. One takes a default handler and starts with an empty map that callers fill through
 * Register. The other reads a metadata file and registers a BatchHandlerProxy for each batch-log
 * signature found in it. GetHandler returns the registered handler, or the default when the label
 * is unknown.
 */
using System;
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.LogProcessor
{
    public class MQMessageHandlerFactory : IBatchHandlerFactory
    {
        private readonly Dictionary<string, IMQMessageHandler> m_handlers = new Dictionary<string, IMQMessageHandler>();
        private readonly IMQMessageHandler m_defaulHandler;

        public MQMessageHandlerFactory( IMQMessageHandler defaultHandler )
        {
            if( defaultHandler == null )
            {
                throw new ArgumentNullException();
            }
            // This reassigns the map that the field initializer already created; the result is
            // still an empty map.
            this.m_handlers        = new Dictionary<string,IMQMessageHandler>();
            this.m_defaulHandler = defaultHandler;
        }

        /// <summary>
        /// This constructor never sets m_defaulHandler, which stays null, so GetHandler returns
        /// null for any label that was not registered from the file.
        /// </summary>
        public MQMessageHandlerFactory( string filename, IDataTableFactory factory )
        {
            if( filename == String.Empty || factory == null )
            {
                throw new ArgumentNullException();
            }

            this.createHandlers( filename, factory );
        }

        /// <summary>
        /// get handler by message label.
        /// </summary>
        /// <param name="msgLabel"></param>
        public IMQMessageHandler GetHandler( string msgLabel )
        {
            if( msgLabel == null )
            {
                throw new ArgumentNullException();
            }
            
            IMQMessageHandler handler = null;
            if( this.m_handlers.TryGetValue( msgLabel, out handler ) == false )
            {
                return this.m_defaulHandler;
            }
            return handler;
        }

        public void Register( string msgLabel, IMQMessageHandler handler )
        {
            if( msgLabel == null || handler == null )
            {
                throw new ArgumentNullException();
            }

            // Labels are unique. A second Register with the same label throws; during
            // createHandlers that throw is caught and logged, so the first signature with a given
            // label is the one kept.
            if( this.m_handlers.ContainsKey( msgLabel ) == true )
            {
                throw new ArgumentException( "'" + msgLabel + "' has been registered." );
            }

            this.m_handlers.Add( msgLabel, handler );            
        }

        private void createHandlers( string filename, IDataTableFactory tableFactory )
        {
            LogMetaHelper helper = new LogMetaHelper( filename );
            foreach( LogSignature signature in helper.FindAllBatchLogs() )
            {
                // Each signature has its own try, so one bad log definition is logged and skipped
                // while the others still load.
                try
                {
                    BatchHandlerProxy proxy = new BatchHandlerProxy( filename, signature, tableFactory );
                    this.Register( signature.Label, proxy );
                }
                catch( Exception ex )
                {
                    Logger.Instance.ErrorFormat( "Load batch log meta failed BatchLog=[{0}] Message=[{1}]",
                                                    signature.Label, ex );
                }
            }
        }


    }
}
