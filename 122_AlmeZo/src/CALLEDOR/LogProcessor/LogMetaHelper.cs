/*
 * Reads the log meta XML into memory once and turns it into log signatures and command objects.
 * FindAllNonBatchLogs and FindAllBatchLogs produce one LogSignature per Version element.
 * ReadLogMeta uses a signature's XPath to find its Dequeue node and builds one command per child
 * element, passing each to the single subscriber of OnCommandCreatedHandler. A caller must
 * subscribe before calling ReadLogMeta, because commands built with no subscriber are dropped.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;
using AlmeZo.CALLEDOR.Utilities;
using AlmeZo.CALLEDOR.LogProcessor.InsertAction;


namespace AlmeZo.CALLEDOR.LogProcessor
{
    public class LogMetaHelper : ILogMetaHelper
    {
        private XPathDocument m_xml;
        private OnCommandCreatedHandler m_cmdHandler;

        public LogMetaHelper(string metaFileName)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            // An inline DTD is parsed, and with no resolver set nothing outside the file is loaded
            // for it.
            settings.DtdProcessing = DtdProcessing.Parse;
            settings.XmlResolver = null;
            // The file is read only here, so later edits to it are not seen by this instance.
            m_xml = new XPathDocument(XmlReader.Create(File.OpenRead(metaFileName), settings));
        }

        public List<LogSignature> FindAllNonBatchLogs()
        {
            return this.findAllLogsWithTag(LogMeta.NonBatchLog);
        }

        public List<LogSignature> FindAllBatchLogs()
        {
            return this.findAllLogsWithTag(LogMeta.BatchLog);
        }

        public ByteOrder GetLogByteOrder(LogSignature signature)
        {
            XPathNavigator navi = m_xml.CreateNavigator();
            // The byteorder attribute sits on the Version element, the parent of the Dequeue node.
            // A signature missing from the file makes SelectSingleNode return null, and this line
            // then throws NullReferenceException.
            string byteOrderString = navi.SelectSingleNode(signature.XPathOfDequeueNode).SelectSingleNode("..").GetAttribute("byteorder", "").ToLower();

            // The comparison runs on lower-cased text, so "Host" and "HOST" both mean host order.
            if (byteOrderString.Equals("host"))
            {
                return ByteOrder.HostOrder;
            }
            else if (byteOrderString.Equals("network") || byteOrderString.Length == 0)
            {
                // A missing attribute reads as an empty string and so defaults to network order.
                return ByteOrder.NetworkOrder;
            }
            else
            {   // You should not get here, unless there is a bug in the back-parser or  
                //  the format of LogMeta.xml was modified.
                throw new NotSupportedException("Unknow byteorder: '" + byteOrderString + ". Only accept 'host' or 'network'.");
            }
        }

        #region Private Methods
        private List<LogSignature> findAllLogsWithTag(string tag)
        {
            List<LogSignature> signatures = new List<LogSignature>();
            // For the tag BatchLog this selects every BatchLog/Version at any depth, so a log with
            // two versions yields two signatures with the same msgID.
            XPathNodeIterator xni = m_xml.CreateNavigator().Select(String.Format("//{0}/Version", tag));

            while (xni.MoveNext())
            {
                XPathNavigator logVersionXpn = xni.Current;
                XPathNavigator parentNode = logVersionXpn.SelectSingleNode("parent::node()");

                String logName = parentNode.GetAttribute(LogMeta.LogVersion_Name, "");
                // A missing or non-numeric msgID makes Int32.Parse throw FormatException, which
                // aborts the whole scan.
                int logID = Int32.Parse(parentNode.GetAttribute(LogMeta.LogVersion_MsgID, ""));
                // Versions stay as text and are matched as text in the XPath, so major="1" and
                // major="01" count as different versions.
                String logMajor = logVersionXpn.GetAttribute(LogMeta.LogVersion_Major, "");
                String logMinor = logVersionXpn.GetAttribute(LogMeta.LogVersion_Minor, "");

                signatures.Add(new LogSignature(tag, logID, logMajor, logMinor, logName));
            }

            return signatures;
        }
        #endregion  // Private Methods
        #region ILogMetaHelper Members

        public event OnCommandCreatedHandler OnCommandCreatedHandler
        {
            add
            {
                // Only one subscriber is allowed; a second add throws ArgumentException until the
                // first one is removed.
                if(m_cmdHandler == null)
                {
                    m_cmdHandler += value;
                }
                else
                {
                    throw new ArgumentException("Only one event receiver is allowed");
                }
            }
            remove
            {
                m_cmdHandler -= value;
            }
        }

        /// <summary>
        /// Create a list of ICommand from log meta in LogMeta.xml, according the header attribute of a
        /// specific CALLEDOR log.
        /// </summary>
        /// <param name="logSignature">Identify the target Log Message in the log meta file.</param>
        /// <param name="state">Normally it's a CollectionFactory object.</param>
        /// <remarks>If state is not provided, just pass null. but this's logMeta is a non-batch log.</remarks>
        public void ReadLogMeta(LogSignature logSignature, object state)
        {
            if (logSignature == null) { throw new ArgumentNullException(); }

            // For a batch log with msgID 5 and version 1.0 the path is
            // //BatchLog[@msgID='5']/Version[@major='1'][@minor='0']/Dequeue, and only the first
            // match is used.
            XPathNavigator xpn = m_xml.CreateNavigator().SelectSingleNode(logSignature.XPathOfDequeueNode);
            // A signature with no matching Dequeue node in the file ends here with
            // ArgumentNullException.
            if (xpn == null) { throw new ArgumentNullException(); }

            switch (logSignature.LogType)
            {
                case LogType.NonBatchLog:
                    createNonBatchCommanders(xpn);
                    break;
                case LogType.BatchLog:
                    // Batch logs need state to be an IDataTableFactory, and any other type makes
                    // the cast throw InvalidCastException.
                    if (state == null) { throw new ArgumentNullException(); }
                    createBatchCommanders(xpn, (IDataTableFactory)state, logSignature);
                    break;
                default:
                    throw new NotSupportedException("Unsupported Log type = " + logSignature.LogType);
            }
        }

        /// <summary>
        /// Create ICommand instances from nodes that are contained in the XPathNavigator specified.
        /// After ICommand instances are created, call OnCommandCreated to fire the OnCommandCreatedHandler event.
        /// </summary>
        /// <param name="handlerXPN">The node that record commands for inserting.</param>
        private void createNonBatchCommanders(XPathNavigator handlerXPN)
        {
            XPathNodeIterator xni = handlerXPN.SelectChildren(XPathNodeType.Element);

            if (xni == null)
            {
                throw new FormatException(xni.Current.OuterXml + " has no value defined.");
            }

            // Child elements are handled in document order, and each one yields one command from
            // ActionFactory that is fired before the next is built.
            while (xni.MoveNext())
            {
                XPathNavigator navi = xni.Current;
                OnCommandCreated(ActionFactory.Create(navi));
            }
        }

        private void createBatchCommanders(XPathNavigator batchNode, IDataTableFactory tableFactory, LogSignature signature = null)
        {
            XPathNodeIterator xni = batchNode.SelectChildren(XPathNodeType.Element);

            if (xni == null)
            {
                throw new FormatException(xni.Current.OuterXml + " has no value defined.");
            }

            while (xni.MoveNext())
            {
                XPathNavigator navi = xni.Current;
                // Batch children are built by CommanderFactory with the table factory and
                // signature, also in document order and one event per command.
                OnCommandCreated(CommanderFactory.CreateCommand(navi, tableFactory, signature));
            }
        }

        public void OnCommandCreated(ICommand cmd)
        {
            // With no subscriber, the command is discarded.
            if(m_cmdHandler != null)
            {
                m_cmdHandler(cmd);
            }
        }
        #endregion
    }
}
