/*
 * Turns queued log messages into database writes and fills derived columns on the resulting rows.
 * BatchHandlerProxy waits for the first message, then builds one BatchHandler under a lock. That
 * handler reads a metadata file, collects the commands the reader reports through a callback, and
 * takes the byte order for its log signature. Each message body is decoded with that byte order
 * into an MCP message. If registration logging is on, labels starting "7005," or "7009," are
 * copied to a shared memory buffer. The message is then wrapped in CommandArgs and passed to every
 * collected command in turn. Static helpers build BulkInsert commands from XPath nodes and
 * normalize DataRow columns by table name.
 */
using System;
using System.Collections.Generic;
using System.Messaging;
using System.Xml.XPath;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Security.Cryptography;
using System.Xml.Schema;
using System.ComponentModel;
using System.Collections.Concurrent;
using System.Linq;

using AlmeZo.CALLEDOR.Database;
using AlmeZo.CALLEDOR.MCP;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities;
using AlmeZo.CALLEDOR.Utilities.IPC;
using AlmeZo.TMCM.Utilities;
using AlmeZo.CALLEDOR.Utilities.CriticalThreatEngine;

namespace AlmeZo.CALLEDOR.LogProcessor
{
    /// <summary>
    /// Command chain run by BatchHandler.HandleMessage; commands execute in the order they were
    /// added.
    /// </summary>
    public class BatchCommanderCollection : List<ICommand>
    {
    }
    
	/// <summary>
	/// One instance holds the command chain for a single log signature. m_byteOrder is fixed at
	/// construction and decides both how message bodies are decoded and how they are re-encoded for
	/// the memory buffer.
	/// </summary>
	public class BatchHandler : IMQMessageHandler
	{
        /// <summary>
        /// NetworkOrder selects the network-stream decoder and encoder; any other value selects the
        /// host-stream ones.
        /// </summary>
        private ByteOrder m_byteOrder;
        /// <summary>
        /// Filled only through OnCommandCreatedHandler while ReadLogMeta runs, so its order is the
        /// order the metadata produced the commands.
        /// </summary>
        private BatchCommanderCollection m_batchCmds = new BatchCommanderCollection();

        // Registration and unregistration logs could be used for IPv4 and IPv6 address mapping
        // so gather these logs from this component and write the message to memory buffer.
        private bool m_bEnableRegLog;

        /// <summary>
        /// With this constructor the command list stays empty and m_bEnableRegLog is false, so
        /// HandleMessage only decodes the body and runs nothing.
        /// </summary>
        public BatchHandler() { }

		/// <summary>
		/// Whenever LP retrieve new log from DB, it will recreate additional commands which could bulk insert
		/// to SQL.
		/// </summary>
		public BatchHandler(string filename, LogSignature signature, IDataTableFactory tableFactory)
		{
            // The callback must be attached before ReadLogMeta, because commands reach m_batchCmds
            // only through it; attaching it afterwards would leave the chain empty.
            if (filename == string.Empty || signature == null || tableFactory == null)
			{
				throw new ArgumentNullException();
			}

            // Load and parse batch xml
            LogMetaHelper helper = new LogMetaHelper(filename);

            // Register eventhandler to a complied command is completed
            helper.OnCommandCreatedHandler += new OnCommandCreatedHandler(OnCommandCreatedHandler);

            // Append derived commands
            helper.ReadLogMeta(signature, tableFactory);

            // Get byte order
            this.m_byteOrder = helper.GetLogByteOrder(signature);

            // Get settings which defined EnableRegLog flag
            SystemConfigurationXmlWrapper xml = new SystemConfigurationXmlWrapper();
            xml.LoadFromFile("");

            // Only a parameter value of exactly 1 turns on the registration dump; 0 or any other
            // value leaves it off.
            this.m_bEnableRegLog = (xml.GetUInt32ByParameterName("m_iRegLog_Enable") == 1 ? true : false);
            Logger.Instance.InfoFormat("[BatchHandler]: m_bEnableRegLog={0}", m_bEnableRegLog.ToString());
        }

		/// <summary>
		/// A indirect method which would be assigned to event handler instance.
		/// </summary>
		/// <param name="mqMsg"></param>
		/// <param name="state"></param>
		public void HandleMessage(System.Messaging.Message mqMsg, object state)
		{
			// state is required here even though CommandArgs itself accepts a null state.
			if (mqMsg == null || state == null)
			{
				throw new ArgumentNullException();
			}
            
			// Get message content
            AlmeZo.CALLEDOR.MCP.Message mcpMsg = getMessageContent(mqMsg);

            // Dump the RegLog message to memory buffer
            if (m_bEnableRegLog)
            {
                // The try covers only the buffer push, so a failed push is logged and the command
                // chain below still runs for the message.
                try
                {
                    // A label starting with "7005," is pushed as REG and one starting with "7009,"
                    // as UNREG; any other label is not buffered.
                    if (mqMsg.Label.StartsWith("7005,"))
                    {
                        // The message is re-encoded with the same byte order it was decoded with
                        // in getMessageContent.
                        if (this.m_byteOrder == ByteOrder.NetworkOrder)
                            SimpleMemoryBuffer.Instance.Push(mcpMsg.ToNetworkStream(), RegCmdType.REG);
                        else
                            SimpleMemoryBuffer.Instance.Push(mcpMsg.ToHostStream(), RegCmdType.REG);
                    }
                    else if (mqMsg.Label.StartsWith("7009,"))
                    {
                        if (this.m_byteOrder == ByteOrder.NetworkOrder)
                            SimpleMemoryBuffer.Instance.Push(mcpMsg.ToNetworkStream(), RegCmdType.UNREG);
                        else
                            SimpleMemoryBuffer.Instance.Push(mcpMsg.ToHostStream(), RegCmdType.UNREG);
                    }
                }
                catch (Exception e)
                {
                    // Logs the full exception text, including the stack trace.
                    Logger.Instance.ErrorFormat("[HandleMessage]: {0}", e.ToString());                    
                }
            }
            
            
            // One CommandArgs is shared by every command, so a command that replaces MCPMessage
            // changes what the later commands see.
            CommandArgs args = new CommandArgs(mqMsg, mcpMsg, state);
			// Commands run one after another on the calling thread; an exception from one skips
			// the rest and goes back to the caller.
			foreach (ICommand cmd in m_batchCmds)
			{
				// Pass it to command flow
				cmd.Execute(args);
			}
		}


        /// <summary>
        /// Copies the whole body into a byte array and decodes it from offset 0 over its full
        /// length.
        /// </summary>
        private AlmeZo.CALLEDOR.MCP.Message getMessageContent(System.Messaging.Message mqMsg)
        {
            // Rewinding first makes the copy start at the beginning even if the stream was read
            // earlier.
            mqMsg.BodyStream.Position = 0;
            byte[] rgbMsgContent = new byte[mqMsg.BodyStream.Length];
            mqMsg.BodyStream.Read(rgbMsgContent, 0, rgbMsgContent.Length);

            // The byte order comes from the log metadata, so every message for this signature is
            // decoded the same way.
            if (this.m_byteOrder == ByteOrder.NetworkOrder)
                return AlmeZo.CALLEDOR.MCP.Message.FromNetworkStream(rgbMsgContent, 0, rgbMsgContent.Length);
            else
                return AlmeZo.CALLEDOR.MCP.Message.FromHostStream(rgbMsgContent, 0, rgbMsgContent.Length);
        }

        /// <summary>
         /// Recreate a new command after xsd is parsed.
         /// </summary>
         /// <param name="state"></param>
        public void OnCommandCreatedHandler(object state)
        {
            // Invoked by LogMetaHelper once for each command it builds.
            if (state == null)
            {
                throw new ArgumentNullException("BatchHander received a null command");
            }
            // A state object that is not an ICommand makes the cast throw InvalidCastException,
            // and nothing is added.
            m_batchCmds.Add((ICommand)state);
        }

	}

    /// <summary>
    /// A proxy class for delay constructing BatchHandler instance.
    /// IMQMessageHandler need a few of constructors, but the uses can't get it without invoking PQ in advance.
    /// By this way, we would create a init code.
    /// </summary>
    public class BatchHandlerProxy : IMQMessageHandler
    {
        private string m_filename;
        private IDataTableFactory m_dataTableFactory;
        private BatchHandler m_hander = null;
        private LogSignature m_signature;
        private Object m_lock = new Object();
        /// <summary>
        /// Only stores the arguments; they are checked when the first message builds the
        /// BatchHandler.
        /// </summary>
        public BatchHandlerProxy(string filename, LogSignature signature, IDataTableFactory tableFactory)
        {
            m_filename = filename;
            m_dataTableFactory = tableFactory;
            m_signature = signature;
        }
        public void HandleMessage(System.Messaging.Message mqMsg, object state)
        {
            // The lock lets only one thread build the handler, so the metadata and configuration
            // are loaded once. If the constructor throws, m_hander stays null and the next message
            // tries again.
            lock (m_lock)
            {
                if (m_hander == null)
                {
                    m_hander = new BatchHandler(m_filename, m_signature, m_dataTableFactory);
                }
            }
            // This call sits outside the lock, so several threads can run the shared handler at
            // the same time.
            m_hander.HandleMessage(mqMsg, state);
        }
        /// <summary>
        /// Exposes the signature without building the handler, so callers can read it before any
        /// message arrives.
        /// </summary>
        public LogSignature Signature
        {
            get
            {
                return m_signature;
            }
        }
    }

    /// <summary>
    /// CommandArgs contains any necessary objects which could be passed into command chain.
    /// e.g. Compute, logProcessor, BatchCommand, ..etc
    /// </summary>
    public class CommandArgs : ICommandArgs
    {
        private System.Messaging.Message m_mqMsg;
        private AlmeZo.CALLEDOR.MCP.Message m_mcpMsg;
        private Object m_state;
        /// <summary>
        /// Both messages must be non-null; state may be null.
        /// </summary>
        public CommandArgs(System.Messaging.Message mqMsg, AlmeZo.CALLEDOR.MCP.Message mcpMsg, object state)
        {
            if (mqMsg == null  || mcpMsg == null)
            {
                throw new ArgumentNullException();
            }
            m_mqMsg = mqMsg;
            m_mcpMsg = mcpMsg;
            m_state = state;
        }

        /// <summary>
        /// A MQ message instance.
        /// </summary>
        public System.Messaging.Message MQMessage
        {
            get
            {
                return m_mqMsg;
            }
        }

        /// <summary>
        /// A MC protocol message instance.
        /// </summary>
        public AlmeZo.CALLEDOR.MCP.Message MCPMessage
        {
            get
            {
                return m_mcpMsg;
            }
            // Lets a command replace the decoded message for the commands that run after it in the
            // same chain.
            set
            {
                m_mcpMsg = value;
            }
        }

        /// <summary>
        /// A delegate instance which passed from thread pool.
        /// </summary>
        public Object State
        {
            get
            {
                return m_state;
            }
        }
    }


    /// <summary>
    /// Holds the four attributes of one condition element. A missing attribute is read as an empty
    /// string, so no field is ever null after parsing.
    /// </summary>
    public class Condition
    {
        public string slfid = string.Empty;
        public string comparison = string.Empty;
        public string value = string.Empty;
        public string type = string.Empty;
        public Condition() { }
    }
    public class BulkInsertFactory
    {
        /// <summary>
        /// Makes one BulkInsert per node in the iterator. When there are no nodes, the list comes
        /// back empty.
        /// </summary>
        public static List<ICommand> GetBulkInserts(XPathNodeIterator xpni, IDataTableFactory tableFac,
            LogSignature signature = null)
        {
            if (xpni == null || tableFac == null) throw new ArgumentNullException();

            List<ICommand> cmds = new List<ICommand>();
            // Every node of the iterator yields one command. If there is no node, the list comes
            // back empty.
            while (xpni.MoveNext())
            {
                XPathNavigator moduleXpn = xpni.Current;
                try
                {
                    cmds.Add(GetBulkInsert(moduleXpn, tableFac, signature));
                }
                catch (Exception e)
                {
                    // A failure on any node stops the loop. The node's XML goes into the
                    // FormatException, so one bad node loses the whole list.
                    throw new FormatException("Unable to create BulkInsert command: " + moduleXpn.OuterXml, e); 
                }
            }
            return cmds;
        }

        public static ICommand GetBulkInsert(XPathNavigator xpn, IDataTableFactory tableFac, LogSignature signature = null)
        {
            if (xpn == null || tableFac == null) throw new ArgumentNullException();

            // XPathNavigator.GetAttribute returns an empty string when the attribute is missing,
            // so destination is never null.
            string destination = xpn.GetAttribute("destination", "");

            // Only direct child elements named Field with no namespace are read; deeper Field
            // elements are ignored.
            List<IFieldCommander> flds = FieldCommandFactory.GetFieldCommand(xpn.SelectChildren("Field", ""));

            BulkInsert bi = new BulkInsert(destination, tableFac, signature);

            // Append each field commander
            bi.FieldCommands.AddRange(flds);

            return bi;
        }

        /// <summary>
        /// Like GetBulkInsert, but it also collects the condition children and passes the
        /// combination attribute through unchanged.
        /// </summary>
        public static ICommand GetBulkInsertWithCondition(XPathNavigator xpn, IDataTableFactory tableFac, LogSignature signature = null)
        {
            if (xpn == null || tableFac == null) throw new ArgumentNullException();

            
            string destination = xpn.GetAttribute("destination", "");
            string combination = xpn.GetAttribute("combination", "");

            List<IFieldCommander> flds = FieldCommandFactory.GetFieldCommand(xpn.SelectChildren("Field", ""));

            XPathNodeIterator it;
            List<Condition> conditions = new List<Condition>();
            // Only direct condition children are read, in document order, so the list keeps the
            // order of the XML.
            it = xpn.SelectChildren("condition", "");
            while (it.MoveNext())
            {
                Condition cond = new Condition();
                XPathNavigator conditionXpn = it.Current;
                // The SLFID attribute goes to slfid and the attribute named "if" goes to
                // comparison.
                cond.slfid = conditionXpn.GetAttribute("SLFID", "");
                cond.comparison = conditionXpn.GetAttribute("if", "");
                cond.value = conditionXpn.GetAttribute("value", "");
                cond.type = conditionXpn.GetAttribute("type", "");
                conditions.Add(cond);
            }

            ICommand bi = new BulkInsertWithCondition(destination, combination, tableFac, flds, conditions, signature);
            

            return bi;
            
        }

    }

    public class URLNormalizer
    {
        /// <summary>
        /// Normalizes the URL and writes the MD5 hash of the normalized form into
        /// SLF_URLCorrelationKey. If normalization returns an empty string, the column is left
        /// untouched.
        /// </summary>
        public static void AppendURLCorrelationKey(ref string strRequest, ref DataRow row)
        {
            string strResordedRequest = string.Empty;
            TMUFEWrapper.DoNormalize(strRequest, ref strResordedRequest);
            Logger.Instance.DebugFormat("Original URL : {0}, Normalized URL is : {1}", strRequest, strResordedRequest);
            if (strResordedRequest.Length > 0)
            {
                row["SLF_URLCorrelationKey"] = CALLEDORHashAlgorithm.GetMD5Hash(strResordedRequest);
            }
        }

        /// <summary>
        /// Chooses a source column and an eligibility test by lowercased table name, then hashes
        /// that column's text into the correlation key. Tables not listed pass through unchanged.
        /// </summary>
        public static void GenURLKey(ref DataRow row)
        {
            Logger.Instance.DebugFormat(" Table Name is : {0}", row.Table.TableName);
            try
            {
                switch (row.Table.TableName.ToLower())
                {
                    case "tb_websecuritylog":
                        {
                            // A key that is already present and non-empty is kept, so calling this
                            // again on the same row does not recompute it.
                            if (!row.IsNull("SLF_URLCorrelationKey") && row["SLF_URLCorrelationKey"].ToString().Length > 0)
                            {
                                break;
                            }
                            if (row.IsNull("SLF_ObjectNameURL"))
                            {
                                break;
                            }
                            string strRequest = row["SLF_ObjectNameURL"].ToString();
                            AppendURLCorrelationKey(ref strRequest, ref row);
                            break;
                        }
                    case "tb_logblacklistinfojournal":
                        // SLF_Type : Web_Reputation_Log = 1,
                        if (row.IsNull("SLF_Type") || Convert.ToInt32(row["SLF_Type"].ToString()) != 1 || row.IsNull("SLF_Data"))
                        {
                            break;
                        }
                        {
                            string strRequest = row["SLF_Data"].ToString();
                            AppendURLCorrelationKey(ref strRequest, ref row);
                            break;
                        }
                    case "tb_loggeneral":
                        // SLF_CCCA_DestinationFormat,  URI = 2
                        if (row.IsNull("SLF_CCCA_DestinationFormat") || Convert.ToInt32(row["SLF_CCCA_DestinationFormat"].ToString()) != 2 || row.IsNull("SLF_CCCA_Destination"))
                        {
                            break;
                        }
                        {
                            string strRequest = row["SLF_CCCA_Destination"].ToString();
                            AppendURLCorrelationKey(ref strRequest, ref row);
                            break;
                        }
                    case "tb_logip":
                        // tb_logip rows are hashed whenever URL is non-null; there is no type
                        // check.
                        if (row.IsNull("URL"))
                        {
                            break;
                        }
                        {
                            string strRequest = row["URL"].ToString();
                            AppendURLCorrelationKey(ref strRequest, ref row);
                            break;
                        }
                    case "tb_securitylog":
                        // Only rows whose SLF_CCCA_DetectedPart equals 16 and that have a
                        // destination are hashed.
                        if (row.IsNull("SLF_CCCA_DetectedPart") || Convert.ToInt32(row["SLF_CCCA_DetectedPart"].ToString()) != 16 || row.IsNull("SLF_CCCA_Destination"))
                        {
                            break;
                        }
                        {
                            string strRequest = row["SLF_CCCA_Destination"].ToString();
                            AppendURLCorrelationKey(ref strRequest, ref row);
                            break;
                        }
                    case "tb_sandboxdetectionlog":
                        // SLF_SampleType is converted with no null check, so a null or non-numeric
                        // value throws inside Convert.ToInt32. That exception lands in the catch
                        // below and the row is left unchanged.
                        if ((Convert.ToInt32(row["SLF_SampleType"].ToString()) == 1) && (row.Table.Columns.Contains("SLF_URL")) && (!row.IsNull("SLF_URL")) && (row["SLF_URL"].ToString().Length > 0)
                            && (row.Table.Columns.Contains("SLF_URLCorrelationKey")))
                        {
                            string strRequest = row["SLF_URL"].ToString();
                            AppendURLCorrelationKey(ref strRequest, ref row);
                        }
                        break;
                    default:
                        break;

                }
            }
            catch (Exception e)
            {
                // Any failure, such as a missing column or a non-numeric type value, is logged by
                // message only and the row stays as it was.
                Logger.Instance.ErrorFormat(" Exception : {0}", e.Message);
            }
        }
    }

    /// <summary>
    /// Critical Threat Category field should be append for some tables.
    /// To save as a char of [A-Z], ex. A,B,C,...
    /// </summary>
    class CriticalThreat
    {
        /// <summary>
        /// Builds the log's field map once, takes categories from the engine first, then appends
        /// TMIA categories not already present, keeping first-seen order. Example: engine [2,5] and
        /// TMIA [5,1] give [2,5,1], written as "B,E,A".
        /// </summary>
        public static void AppendCriticalThreats(DataRow dataRow, List<IFieldCommander> fieldCommands, LogSignature signature)
        {
            List<int> lstCategories = new List<int>();
            String category = String.Empty;

            try
            {
                Dictionary<int, string> dicLog = getDicLog(dataRow, fieldCommands);

                List<int> lstCategoriesFromEngine = getCategoriesFromEngine(dicLog, signature.MsgId);
                lstCategories.AddRange(lstCategoriesFromEngine);
                List<int> lstCategoriesFromTMIA = getCategoriesFromTMIA(dicLog, signature.MsgId);
                foreach (int _catecory in lstCategoriesFromTMIA)
                    if (!lstCategories.Contains(_catecory))
                        lstCategories.Add(_catecory);

                foreach (int _category in lstCategories)
                {
                    // The first letter is written with no leading comma; each later letter is
                    // prefixed with ",".
                    if (String.IsNullOrEmpty(category))
                        category += categoryNumToAlphabet(_category);
                    else
                        category = category + "," + categoryNumToAlphabet(_category);
                }

                // The string is written only if the table has CE_FilterID. With no categories, an
                // empty string is written.
                if (dataRow.Table.Columns.Contains("CE_FilterID"))
                    dataRow["CE_FilterID"] = category;
            }
            catch (Exception e)
            {
                Logger.Instance.ErrorFormat("Exception: {0}", e.ToString());
                Logger.Instance.ErrorFormat("Log MsgID: {0}", signature.MsgId);
            }
        }

        /// <summary>
        /// Maps by offset from 'A'. Example: 3 gives 'A' + 2 = 'C'. 0, negative numbers and
        /// anything above 26 give an empty string.
        /// </summary>
        private static string categoryNumToAlphabet(int category)
        {
            //we can only show 26 categories at maximum (if there is more then 26, we return an empty string)
            if (category >= 1 && category <= 26)
                return Convert.ToString((char)('A' + category - 1));
            else
                return String.Empty;
        }

        /// <summary>
        /// Applies only to the five listed message IDs. Esp is added when SLF_TMIAVirusType parses
        /// to 1. The same test then chooses a lookup value and data type per message ID, and APT is
        /// added when TMIARetriver.IsAPTCnC reports a match.
        /// </summary>
        private static List<int> getCategoriesFromTMIA(Dictionary<int, string> dicLog, int MsgID)
        {
            List<int> lstCategories = new List<int>();

            string data = String.Empty;
            // Stays 0 for message 1723 when SLF_TMIAResultType is missing; int.TryParse also sets
            // it to 0 when parsing fails.
            int dataTypeInMCE = 0;

            if (new List<int> {
                1705, 1733, 1756, // File/Net Reputation
                1723, 1739, // GT Web Reputation
            }.Contains(MsgID))
            {
                int isTMIASrc = 0;
                if (dicLog.ContainsKey((int)FieldLogDefineManager.FieldLogID.SLF_TMIAVirusType)
                    && int.TryParse(dicLog[(int)FieldLogDefineManager.FieldLogID.SLF_TMIAVirusType], out isTMIASrc)
                    && isTMIASrc == 1)
                {
                    lstCategories.Add((int)CriticalThreatCategory.Esp);
                }

                // isTMIASrc is 1 only if the check above passed. A missing field keeps 0, and a
                // failed parse sets it to 0.
                if (isTMIASrc == 1)
                {
                    switch (MsgID)
                    {
                        case 1723: // GT Web Reputation Web Log
                            // SLF_TMIAVirusName data type: message
                            // 1: Web reputation detection (by default)
                            // 3: URL Detail (URL entered by user)
                            // 4: Certificate Detail (Certificate issued and/or signed with SHA1 algorithm)
                            // 5: Certificate Revocation List (Certificates that have been revoked by the signing CA)
                            // 6: SSL Blacklist (Self-Defined SSL Certificate Blacklist)
                            // 7: DRS (Detected by Digital Risk Score)
                            // SLF_TMIAResultType data type: integer
                            // 1: APT C&C, 2: APT Intelligence
                            if (dicLog.ContainsKey((int)FieldLogDefineManager.FieldLogID.SLF_TMIAVirusName))
                            {
                                data = dicLog[(int)FieldLogDefineManager.FieldLogID.SLF_TMIAVirusName];
                            }
                            if (dicLog.ContainsKey((int)FieldLogDefineManager.FieldLogID.SLF_TMIAResultType))
                            {
                                int.TryParse(dicLog[(int)FieldLogDefineManager.FieldLogID.SLF_TMIAResultType], out dataTypeInMCE);
                            }
                            break;
                        case 1733: // Network Content Inspection Engine Log
                            dataTypeInMCE = 2; // URI
                            if (dicLog.ContainsKey((int)FieldLogDefineManager.FieldLogID.SLF_CCCA_Destination))
                            {
                                data = dicLog[(int)FieldLogDefineManager.FieldLogID.SLF_CCCA_Destination];
                            }
                            break;
                        case 1756:
                            dataTypeInMCE = 1; // FileName
                            if (dicLog.ContainsKey((int)FieldLogDefineManager.FieldLogID.SLF_ObjectNameFilename))
                            {
                                data = dicLog[(int)FieldLogDefineManager.FieldLogID.SLF_ObjectNameFilename];
                            }
                            break;
                        case 1739:
                            dataTypeInMCE = 2; // URI
                            if (dicLog.ContainsKey((int)FieldLogDefineManager.FieldLogID.SLF_ObjectNameURL))
                            {
                                data = dicLog[(int)FieldLogDefineManager.FieldLogID.SLF_ObjectNameURL];
                            }
                            break;
                        case 1705:
                            dataTypeInMCE = 3; // IP
                            // Starts as IP (3) and switches to URI (2) only when SLF_RiskType
                            // parses to 16.
                            int isNetworkVirus = 0;
                            if (dicLog.ContainsKey((int)FieldLogDefineManager.FieldLogID.SLF_RiskType)
                                && int.TryParse(dicLog[(int)FieldLogDefineManager.FieldLogID.SLF_RiskType], out isNetworkVirus)
                                && isNetworkVirus == 16 /* isNetworkVirusLog */)
                            {
                                dataTypeInMCE = 2; // URI
                            }

                            // A non-empty destination is preferred; otherwise the virus name is
                            // used, even if it is empty.
                            if (dicLog.ContainsKey((int)FieldLogDefineManager.FieldLogID.SLF_CCCA_Destination)
                                            && !String.IsNullOrEmpty(dicLog[(int)FieldLogDefineManager.FieldLogID.SLF_CCCA_Destination]))
                            {
                                data = dicLog[(int)FieldLogDefineManager.FieldLogID.SLF_CCCA_Destination];
                            }
                            else if (dicLog.ContainsKey((int)FieldLogDefineManager.FieldLogID.SLF_TMIAVirusName))
                            {
                                data = dicLog[(int)FieldLogDefineManager.FieldLogID.SLF_TMIAVirusName];
                            }
                            break;
                        default:
                            break;
                    }

                    // An empty lookup value skips the APT check entirely.
                    if (!String.IsNullOrEmpty(data) && OfflineBatch.TMIARetriver.IsAPTCnC(dataTypeInMCE, data))
                    {
                        lstCategories.Add((int)CriticalThreatCategory.APT);
                    }
                }
            }

            return lstCategories;
        }

        private static Dictionary<int, string> getDicLog(DataRow dataRow, List<IFieldCommander> m_fieldCommands)
        {
            // key is column name, value is SLF_ID
            Dictionary<String, int> fieldIDsMapColNames = new Dictionary<string, int>();
            foreach(IFieldCommander ifc in m_fieldCommands)
            {
                if(ifc is FieldCommand)
                {
                    FieldCommand fc = ifc as FieldCommand;
                    if (fc != null && !fieldIDsMapColNames.ContainsKey(fc.Name))
                    {
                        fieldIDsMapColNames.Add(fc.Name, fc.SLFID);
                    }
                }
            }

            // key is SLF_ID, value is pasred value
            Dictionary<int, string> dicLog = new Dictionary<int, string>();
            foreach (DataColumn col in dataRow.Table.Columns)
            {
                string colName = col.ColumnName;
                if (fieldIDsMapColNames.ContainsKey(colName) && dataRow[colName] != null && !dataRow.IsNull(colName))
                {
                    int SLFID = fieldIDsMapColNames[colName];
                    string val = dataRow[colName].ToString();
                    // When two columns share an SLFID, the first column in table order wins.
                    if (!dicLog.ContainsKey(SLFID))
                    {
                        dicLog.Add(SLFID, val);
                    }
                }
            }

            return dicLog;
        }

        /// <summary>
        /// While the engine is not initialized, the result is empty, so only TMIA categories can
        /// appear.
        /// </summary>
        private static List<int> getCategoriesFromEngine(Dictionary<int, string> dicLog, int MsgID)
        {
            if (CriticalThreatEngine.IsInitial())
                return CriticalThreatEngine.Match(MsgID, dicLog);

            return new List<int>();
        }
    }

    /// <summary>
    /// Map keys are lowercased and lookups use the lowercased table name, so table-name case does
    /// not matter.
    /// </summary>
    class SHA1Normalizer
    {
        // Table name maps to a list of column names which need to be handled        
        private static readonly Dictionary<string, List<string>> TableColumnMappings = new Dictionary<string, List<string>>
        {
            { "tb_FileHashDetectionLog".ToLower(),                  new List<string> { "SLF_FileSHA1" } },
            { "tb_MachineLearning_Detection_Log".ToLower(),         new List<string> { "SLF_FileSHA1" } },
            { "tb_SpywareDetail".ToLower(),                         new List<string> { "SLF_FileSHA1" } },
            { "tb_AVVirusLog".ToLower(),                            new List<string> { "SLF_FileSHA1" } },
            { "tb_LogBlacklistInfoJournal".ToLower(),               new List<string> { "RootFileSHA1", "SourceFileSHA1" } },
            { "tb_SandboxDetectionlog".ToLower(),                   new List<string> { "SLF_SampleSHA1" } },
            { "tb_MessageDetectionAttachmentThreatInfo".ToLower(),  new List<string> { "SLF_AttachmentSHA1" } },
            { "tb_LogFile".ToLower(),                               new List<string> { "SHA1", "SHA1inArc" } },
            { "tb_SuspiciousLog_H".ToLower(),                       new List<string> { "SHA1" } },
            { "tb_SuspiciousLog_M".ToLower(),                       new List<string> { "SHA1" } },
            { "tb_SuspiciousLog_L".ToLower(),                       new List<string> { "SHA1" } },
            { "tb_SuspiciousLog_I".ToLower(),                       new List<string> { "SHA1" } },
            { "tb_LogMail".ToLower(),                               new List<string> { "AttachmentSHA1" } },
        };

        /// <summary>
        /// Uppercases the hash text in each listed column. Example: "ab12cd" becomes "AB12CD". A
        /// listed column missing from the table throws; the exception is caught and the remaining
        /// columns are skipped.
        /// </summary>
        public static void ReplaceSHA1(ref DataRow row)
        {
            try
            {
                Logger.Instance.DebugFormat("[SHA1Normalizer] Table Name: {0}", row.Table.TableName);

                List<string> colNames;
                if (TableColumnMappings.TryGetValue(row.Table.TableName.ToLower(), out colNames))
                {
                    foreach (string colName in colNames)
                    {
                        // Null and empty values are left as they are.
                        if (!row.IsNull(colName) && !string.IsNullOrEmpty(row[colName].ToString()))
                        {
                            Logger.Instance.DebugFormat("[SHA1Normalizer] normalize column {0}: {1} to {2}", colName, row[colName].ToString(), row[colName].ToString().ToUpper());
                            row[colName] = row[colName].ToString().ToUpper();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.ErrorFormat("[SHA1Normalizer] Exception: {0}", e.ToString());
            }
        }
    }

    /// <summary>
    /// Item1 is passed as the convertIPv4 flag and Item2 lists the columns to rewrite. The keys are
    /// already lowercase to match the lookup below.
    /// </summary>
    class IPv6Normalizer
    {
        // Table name maps to where is a IPAddrList and 
        // whether IPv4 address needs to be converted or not
        // [tableName, IP is Src OR Dest , colName]
        private static readonly Dictionary<string, Tuple<bool, List<string>>> TableColumnMappings = new Dictionary<string, Tuple<bool, List<string>>>
        {
            { "tb_statuslogjournalcommon",       Tuple.Create(false, new List<string>{ "SLF_IPAddressList" })},
            { "tb_batchregjournal",              Tuple.Create(false, new List<string>{ "SLF_IPAddressList" })},
            { "tb_loggeneral",                   Tuple.Create(true, new List<string>{ "SLF_InterestedIP" })},
            { "tb_logip",                        Tuple.Create(true, new List<string>{ "SourceIP" })},
            { "tb_avviruslog",                   Tuple.Create(true, new List<string>{ "VLF_InfectionDestination" })},
            { "tb_websecuritylog",               Tuple.Create(true, new List<string>{ "SLF_ClientIP" })},
            { "tb_filehashdetectionlog",         Tuple.Create(true, new List<string>{ "SLF_ClientIP" })},
            { "tb_logbehaviormonitor",           Tuple.Create(true, new List<string>{ "EndpointIP" })},
            { "tb_ade_detection_log",            Tuple.Create(true, new List<string>{ "SLF_ClientIP" })}
        };
        
        public static void ReplaceIPAddr(ref DataRow row)
        {
            try
            {
                Logger.Instance.DebugFormat("[IPv6] Table Name is : {0}", row.Table.TableName);

                // On a miss, TryGetValue overwrites this initial value with null; val is read only
                // on a hit.
                Tuple<bool, List<string>> val = Tuple.Create(false, new List<string>());
                if (TableColumnMappings.TryGetValue(row.Table.TableName.ToLower(), out val))
                {
                    bool convertIPv4 = val.Item1;
                    foreach (string colName in val.Item2)
                    {
                        if (!row.IsNull(colName))
                        {
                            // The column's text is replaced with whatever
                            // GetIPAddressListStandardNotation returns for it.
                            row[colName] = TMCMIPv6Util.GetIPAddressListStandardNotation(row[colName].ToString(), convertIPv4);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.ErrorFormat("[IPv6] Exception : {0}", e.ToString());
            }
        }
    }

    /// <summary>
    /// Each entry names the timestamp column, then the time zone column, then the daylight-saving
    /// column. An empty name means that value stays 0.
    /// </summary>
    class TimeConverter
    {
        // Table name maps to a tuple of [timestamp, timezone, isDayLightSaving]
        private static readonly Dictionary<string, Tuple<string, string, string>> TableColumnMappings = new Dictionary<string, Tuple<string, string, string>>
        {
            { "tb_LogGeneral".ToLower(),                                new Tuple<string, string, string>("LogGenUTCDatetime", string.Empty, string.Empty)},
            { "tb_AVVirusLog".ToLower(),                                new Tuple<string, string, string>("CLF_LogGenerationTime", "CLF_LogGenerationTimeZone", "CLF_IsDayLightSaving")},
            { "tb_CVW_Log".ToLower(),                                   new Tuple<string, string, string>("CVW_ToTime", "CLF_LogGenerationTimeZone", "CLF_IsDayLightSaving")},
            { "tb_PacketsVirusLog".ToLower(),                           new Tuple<string, string, string>("CLF_LogGenerationTime", "CLF_LogGenerationTimeZone", "CLF_IsDayLightSaving")},
            { "tb_SpywareLog".ToLower(),                                new Tuple<string, string, string>("LogGenUTCDatetime", string.Empty, string.Empty)},
            { "tb_LogDataLossPrevention".ToLower(),                     new Tuple<string, string, string>("SLF_LogGenLocalDatetime", "SLF_TimeZoneInMins", "SLF_DaylightSavingInMins")},
            { "tb_SecurityLog".ToLower(),                               new Tuple<string, string, string>("CLF_LogGenerationTime", "CLF_LogGenerationTimeZone", "CLF_IsDayLightSaving")},
            { "tb_NRSLog".ToLower(),                                    new Tuple<string, string, string>("LogGenUTCDatetime", string.Empty, string.Empty)},
            { "tb_WebSecurityLog".ToLower(),                            new Tuple<string, string, string>("CLF_LogGenerationTime", "CLF_LogGenerationTimeZone", "CLF_IsDayLightSaving")},
            { "tb_ApplicationControlEvent".ToLower(),                   new Tuple<string, string, string>("SLF_LogGenLocalDatetime", "SLF_TimeZoneInMins", "SLF_DaylightSavingInMins")},
            { "tb_Device_Access_Control_Log".ToLower(),                 new Tuple<string, string, string>("SLF_LogGenUTCDatetime", string.Empty, string.Empty)},
            { "tb_FileHashDetectionLog".ToLower(),                      new Tuple<string, string, string>("SLF_LogGenerationTime", "SLF_LogGenerationTimeZone", "SLF_IsDayLightSaving")},
            { "tb_PersonalFirewallLog".ToLower(),                       new Tuple<string, string, string>("LogGenLocalDatetime", "TimeZoneInMins", "DaylightSavingInMins")},
            { "tb_LogIntegrityMonitor".ToLower(),                       new Tuple<string, string, string>("LogGenLocalDatetime", "TimeZoneInMins", "DaylightSavingInMins")},
            { "tb_LogIntrusionPrevention".ToLower(),                    new Tuple<string, string, string>("LogGenLocalDatetime", "TimeZoneInMins", "DaylightSavingInMins")},
            { "tb_MachineLearning_Detection_Log".ToLower(),             new Tuple<string, string, string>("SLF_LogGenLocalDateTime", "SLF_TimeZoneInMins", "SLF_DaylightSavingInMins")},
            { "tb_Network_Content_Inspection_Engine_Log".ToLower(),    new Tuple<string, string, string>("SLF_LogGenUTCDatetime", string.Empty, string.Empty)},
            { "tb_ADE_Detection_Log".ToLower(),                         new Tuple<string, string, string>("SLF_LogGenerationTime", "SLF_LogGenerationTimeZone", "SLF_IsDayLightSaving")},
            { "tb_SandboxDetectionlog".ToLower(),                       new Tuple<string, string, string>("SLF_LogGenLocalDatetime", "SLF_TimeZoneInMins", "SLF_DaylightSavingInMins")}    
        };

        // Timezone offsts relative to UTC. For example, +0800 or -0300.
        // To Formular CM Local Time from LogLocalTime -
        // First Calculate LogGMTTime, for that we add log Timezone offset to LocalTime
        // Now add Daylight saving to logGMTTime
        // This will give us logGMTTime time
        
        private static DateTime genCMLocalTime(DateTime dtLocalTime, int nTimezone, int nIsDayLightSaving)
        {
            // If the daylight-saving value is exactly 1, 60 minutes are subtracted from the zone;
            // any other value is added as minutes. Example: zone 480 with value 1 gives 420, with
            // 0 gives 480, and with 60 gives 540.
            int nLogGMTDiff = 0;
            if (nIsDayLightSaving == 1) // this means DST is on
            {
                nLogGMTDiff = nTimezone - 60;
            }
            else
            {
                nLogGMTDiff = nTimezone + nIsDayLightSaving;
            }
            // The configured CM offset and the log difference are summed and added in minutes.
            return dtLocalTime.AddMinutes(OfflineBatch.SystemConfigTable.getCMTimeOffset() + nLogGMTDiff);
        }

        public static void AppendLogGenCMLocalTime(ref DataRow row)
        {
            try
            {
                Logger.Instance.DebugFormat("[TimeConverter] Table Name: {0}", row.Table.TableName);

                Tuple<string, string, string> columnNames;
                if(TableColumnMappings.TryGetValue(row.Table.TableName.ToLower(), out columnNames))
                {
                    // A null or unparsable timestamp throws here; the catch logs it and leaves
                    // CLF_LogGenCMLocalTime unset.
                    DateTime ulLogLocalTime = Convert.ToDateTime(row[columnNames.Item1].ToString());

                    int nTimezone = 0;
                    if (!string.IsNullOrEmpty(columnNames.Item2))
                    {
                        // A non-numeric zone leaves nTimezone at 0, because int.TryParse writes 0
                        // on failure.
                        int.TryParse(row[columnNames.Item2].ToString(), out nTimezone);
                    }

                    int nIsDayLightSaving = 0;
                    if (!string.IsNullOrEmpty(columnNames.Item3))
                    {
                        int.TryParse(row[columnNames.Item3].ToString(), out nIsDayLightSaving);
                    }

                    DateTime dtNewLogGenTime = genCMLocalTime(ulLogLocalTime, nTimezone, nIsDayLightSaving);
                    // Stored as text formatted by DateTime.ToString in the current culture; rows
                    // without this column are not changed.
                    if (row.Table.Columns.Contains("CLF_LogGenCMLocalTime"))
                        row["CLF_LogGenCMLocalTime"] = dtNewLogGenTime.ToString();
                }
            }
            catch (Exception e)
            {
                Logger.Instance.ErrorFormat("[TimeConverter] Exception: {0}", e.ToString());
            }
        }
    }
}
