/*
 * Serves the web debug page. It lists the processes and event handlers whose debugging can be
 * changed, and it changes their debug level or status by sending IPC requests to each process's
 * listen port. Handler names come from the CmdProcessor and CasProcessor handler XML files under
 * the install path, process names come from a fixed list, and ports come from
 * DebugPageDatabaseUtility. Most public methods return a GeneralResponse serialized to JSON whose
 * Meta is built by ReturnCodeUtility. The list methods put "All" first and the setters expand
 * "All" back into the full list, so any entry of a list result can be passed to a setter.
 */
using System;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using log4net;

using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIDebugPageUtility.DataModels;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.IPC;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIDebugPageUtility
{
    public class DebugPageResource
    {
        log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(DebugPageResource));

        private CALLEDOR_MembershipUser m_objUser;
        private readonly String m_strUserGuid;
        private readonly String m_strUserName;
        private readonly String m_strInstallPath;
        private readonly DebugPageDatabaseUtility m_DbUtil;

        /// <summary>
        /// The selector that means every entry. String.Compare is case-sensitive here, so "all" is
        /// treated as a single name.
        /// </summary>
        private const String m_strAll = "All";

        public DebugPageResource(CALLEDOR_MembershipUser objUser)
        {
            m_objUser = objUser;
            m_strUserGuid = objUser.UserGuid;
            m_strUserName = ((System.Web.Security.MembershipUser)objUser).UserName;
            m_DbUtil = new DebugPageDatabaseUtility(m_objUser);
            // The install path is read once here and used by getHandlerList to locate the handler
            // XML files.
            SystemConfigurationXmlWrapper objSysConfigXmlWrapper = new SystemConfigurationXmlWrapper(true);
            m_strInstallPath = objSysConfigXmlWrapper.GetValueByParameterName("m_strTMS_InstallPath");
        }

        /// <summary>
        /// Maps a level string from "1" to "7" to the integer code sent over IPC. Disabling, or any
        /// other string including null or "0", yields 0. For example, bEnable true with "3" gives
        /// 17244040, and bEnable false with "3" gives 0.
        /// </summary>
        private int getDebugLevelCode(bool bEnable, String strLevel)
        {
            if (bEnable)
            {
                if (strLevel == "1")
                {
                    return 17252344;
                }
                else if (strLevel == "2")
                {
                    return 17249088;
                }
                else if (strLevel == "3")
                {
                    return 17244040;
                }
                else if (strLevel == "4")
                {
                    return 17243272;
                }
                else if (strLevel == "5")
                {
                    return 17243136;
                }
                else if (strLevel == "6")
                {
                    return 17240064;
                }
                else if (strLevel == "7")
                {
                    return 458752;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }

        #region DebugPage

        //
        //Cas Handler Debug
        //

        public String SetCasHandlerDebugLevel(String strHandler, String strLevel, bool bEnable)
        {
            // Starts as Success, and only the IPC call below can change it; the handler list and
            // port lookup report their own failures through the log.
            GenericError nErrorCode = GenericError.Success;
            List<String> listCasHandler = new List<String>();
            // "All" expands to every handler in CasProcessorEventHandler.xml. If that file can't
            // be read, the list is empty and the request goes out with no handlers. Any other
            // value is sent as a single name without being checked against the file.
            if (String.Compare(strHandler, m_strAll) == 0)
            {
                foreach (var Handler in getCasHandlerList())
                {
                    listCasHandler.Add(Handler);
                }
            }
            else
            {
                listCasHandler.Add(strHandler);
            }

            int nDebugLevelCode = getDebugLevelCode(bEnable, strLevel);

            CALLEDORDebugPageIPC objDPIPC = new CALLEDORDebugPageIPC();
            // Handler levels are set through CasProcessor.exe's port; a port of 0 from a failed
            // lookup is still passed on.
            int nListenPort = m_DbUtil.QueryProcessListenPort("CasProcessor.exe");

            try
            {
                objDPIPC.UpdateCasHandlerDebugLevel(nListenPort, nDebugLevelCode, listCasHandler);
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("SetCasHandlerDebugLevel: Exception={0}", ex.ToString());
                nErrorCode = GenericError.SystemInternalException;
            }

            // Only Meta is set, so data serializes as null.
            return Newtonsoft.Json.JsonConvert.SerializeObject(new GeneralResponse
            {
                Meta = ReturnCodeUtility.CreateMeta(nErrorCode)
            });
        }

        //
        // CMD Handler Debug
        //
        public String SetCmdHandlerDebugLevel(String strHandler, String strLevel, bool bEnable)
        {
            // Same flow as SetCasHandlerDebugLevel, but using the CmdProcessor handler file and
            // port.
            GenericError nErrorCode = GenericError.Success;
            List<String> listCmdHandler = new List<String>();
            if (String.Compare(strHandler, m_strAll) == 0)
            {
                foreach (var Handler in getCmdHandlerList())
                {
                    listCmdHandler.Add(Handler);
                }
            }
            else
            {
                listCmdHandler.Add(strHandler);
            }

            int nDebugLevelCode = getDebugLevelCode(bEnable, strLevel);

            CALLEDORDebugPageIPC objDPIPC = new CALLEDORDebugPageIPC();

            //We should use CmdProcessor.exe port to do CMD Handler debug
            int nListenPort = m_DbUtil.QueryProcessListenPort("CmdProcessor.exe");

            try
            {
                objDPIPC.UpdateCmdHandlerDebugLevel(nListenPort, nDebugLevelCode, listCmdHandler);
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("SetCmdHandlerDebugLevel: Exception={0}", ex.ToString());
                nErrorCode = GenericError.SystemInternalException;
            }

            return Newtonsoft.Json.JsonConvert.SerializeObject(new GeneralResponse
            {
                Meta = ReturnCodeUtility.CreateMeta(nErrorCode)
            });
        }

        //
        // Private
        //

        private void setBRAVIBEXDebugLevel(bool bEnable, int nDebugLevel)
        {
            // Exceptions are logged and swallowed, so a BRAVIBEX failure never changes the result
            // code of SetProcessDebugStatus.
            try
            {
                CALLEDORDebugPageIPC objDPIPC = new CALLEDORDebugPageIPC();
                //We need to set BRAVIBEX Debug level by CmdProcessor.exe port
                int nListenPort = m_DbUtil.QueryProcessListenPort("CmdProcessor.exe");
                objDPIPC.SetBRAVIBEXProcessDebugLevel(nListenPort, bEnable, nDebugLevel);
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("setBRAVIBEXDebugLevel: Exception={0}", ex.ToString());
            }
        }

        /// <summary>
        /// Each process is tried separately. A failure is logged and marks the whole result
        /// SystemInternalException, and the loop goes on with the next process.
        /// </summary>
        public String SetProcessDebugStatus(String strProcess, bool bEnable)
        {
            GenericError nErrorCode = GenericError.Success;
            List<String> listProcess = new List<String>();
            if (String.Compare(strProcess, m_strAll) == 0)
            {
                foreach (var Process in getProcessList())
                {
                    listProcess.Add(Process);
                }
            }
            else
            {
                listProcess.Add(strProcess);
            }

            // BRAVIBEX is set to 1 or 0 first, before the per-process updates, then set to 7 at the
            // end, so the final BRAVIBEX level is 7 whichever way bEnable goes.
            setBRAVIBEXDebugLevel(bEnable, bEnable ? 1 : 0);

            CALLEDORDebugPageIPC objDPIPC = new CALLEDORDebugPageIPC();
            foreach (var Process in listProcess)
            {
                try
                {
                    // The match is on the exact name. Every other entry, including a name supplied
                    // by the caller that is not in the fixed list, is looked up in tb_ProcessInfo
                    // under that name.
                    if (Process == "MsgReceiver.exe")
                    {
                        //We should use CmdProcessor.exe port to do MsgReceiver debug
                        int nListenPort = m_DbUtil.QueryProcessListenPort("CmdProcessor.exe");
                        objDPIPC.UpdateMsgReceiverDebugStatus(nListenPort, bEnable);
                    }
                    else
                    {
                        int nListenPort = m_DbUtil.QueryProcessListenPort(Process);
                        objDPIPC.UpdateProcessDebugStatus(nListenPort, bEnable);
                    }
                }
                catch (Exception ex)
                {
                    m_log.ErrorFormat("SetProcessDebugStatus: Process:{0}, Exception={1}", Process, ex.ToString());
                    nErrorCode = GenericError.SystemInternalException;
                }
            }

            setBRAVIBEXDebugLevel(bEnable, 7);

            return Newtonsoft.Json.JsonConvert.SerializeObject(new GeneralResponse
            {
                Meta = ReturnCodeUtility.CreateMeta(nErrorCode)
            });
        }

        /// <summary>
        /// Loads strXMLName from the install folder and returns the distinct Filename attributes of
        /// the Handler elements under strRootName, in document order. For example, Filename values
        /// a, b, a give [a, b]. On any error it returns whatever was collected before the error,
        /// which may be nothing.
        /// </summary>
        private List<String> getHandlerList(String strXMLName, string strRootName)
        {
            List<String> listHandler = new List<String>();
            string strXMLPath = Path.Combine(m_strInstallPath, strXMLName);
            String strName = String.Empty;

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, loading does not fetch external DTDs or entities that the file
                // refers to.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(strXMLPath);
                // The path is evaluated from the document node, so strRootName must be the
                // document element's name; otherwise nothing matches and the list stays empty.
                XmlNodeList nodeList = xmlDoc.SelectNodes(String.Format("{0}/Handler", strRootName));

                foreach (XmlNode node in nodeList)
                {
                    // A Handler element without a Filename attribute throws here, which ends the
                    // loop and keeps only the names read so far.
                    strName = node.Attributes["Filename"].Value;
                    if (!listHandler.Contains(strName))
                    {
                        listHandler.Add(strName);
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("getCmdHandlerList: Exception={0}", ex.ToString());
            }

            return listHandler;
        }

        private List<String> getCmdHandlerList()
        {
            return getHandlerList("CmdProcessorEventHandler.xml", "CmdProcessorEventHandler");
        }

        private List<String> getCasHandlerList()
        {
            return getHandlerList("CasProcessorEventHandler.xml", "CasProcessorEventHandler");
        }

        /// <summary>
        /// Always reports Success; a missing or unreadable handler file just yields a list that
        /// holds only "All".
        /// </summary>
        public String GetCmdHandlerList()
        {
            GenericError nErrorCode = GenericError.Success;

            HandlerList objCmdHandlerList = new HandlerList();
            objCmdHandlerList.Handlers = new List<string>();
            objCmdHandlerList.Handlers.Add(m_strAll);

            foreach (var handler in getCmdHandlerList())
            {
                objCmdHandlerList.Handlers.Add(handler);
            }

            return Newtonsoft.Json.JsonConvert.SerializeObject(new GeneralResponse
            {
                Meta = ReturnCodeUtility.CreateMeta(nErrorCode),
                data = objCmdHandlerList
            });
        }

        /// <summary>
        /// Mirrors GetCmdHandlerList for the CasProcessor handler file.
        /// </summary>
        public String GetCasHandlerList()
        {
            GenericError nErrorCode = GenericError.Success;

            HandlerList objCasHandlerList = new HandlerList();
            objCasHandlerList.Handlers = new List<string>();
            objCasHandlerList.Handlers.Add(m_strAll);

            foreach (var handler in getCasHandlerList())
            {
                objCasHandlerList.Handlers.Add(handler);
            }

            return Newtonsoft.Json.JsonConvert.SerializeObject(new GeneralResponse
            {
                Meta = ReturnCodeUtility.CreateMeta(nErrorCode),
                data = objCasHandlerList
            });
        }

        /// <summary>
        /// This order is also the order in which SetProcessDebugStatus contacts the processes for
        /// "All". CmdProcessor.NET.exe, which the CDT methods use, is not in this list.
        /// </summary>
        private String[] getProcessList()
        {
            String[] Process = {"CmdProcessor.exe",
                                "LogReceiver.exe",
                                "LogRetriever.exe",
                                "ReportServer.exe",
                                "MsgReceiver.exe",
                                "CasProcessor.exe"
                               };
            return Process;
        }

        /// <summary>
        /// Returns "All" followed by the six fixed names, always with Success.
        /// </summary>
        public String GetProcessList()
        {
            GenericError nErrorCode = GenericError.Success;

            ProcessList objProcessList = new ProcessList();
            objProcessList.Process = new List<string>();
            objProcessList.Process.Add(m_strAll);

            foreach (var process in getProcessList())
            {
                objProcessList.Process.Add(process);
            }

            return Newtonsoft.Json.JsonConvert.SerializeObject(new GeneralResponse
            {
                Meta = ReturnCodeUtility.CreateMeta(nErrorCode),
                data = objProcessList
            });
        }

        /// <summary>
        /// Forwards a CDT action for a user to CmdProcessor.NET.exe and returns its reply string in
        /// data. The code starts as SystemInternalException and becomes Success only after the IPC
        /// call returns, so any exception yields Result "0" with null data. ndebugTime defaults to
        /// 0 and is passed through unchanged.
        /// </summary>
        public String DoCDTAction(String srtUserGuid, int action, int ndebugTime = 0)
        {
            GenericError nErrorCode = GenericError.SystemInternalException;
            GeneralResponse outObj = new GeneralResponse();
            try
            {
                CALLEDORDebugPageIPC objDPIPC = new CALLEDORDebugPageIPC();
                //We should use CmdProcessor.NET.exe port to do CDT
                int nListenPort = m_DbUtil.QueryProcessListenPort("CmdProcessor.NET.exe");
                String resContent = objDPIPC.DoCDTAction(nListenPort, srtUserGuid, action, ndebugTime);
                nErrorCode = GenericError.Success;
                outObj.data = resContent;
                
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("setBRAVIBEXDebugLevel: Exception={0}", ex.ToString());
            }
            outObj.Meta = ReturnCodeUtility.CreateMeta(nErrorCode);
            return Newtonsoft.Json.JsonConvert.SerializeObject(outObj);
            
        }

        /// <summary>
        /// Unlike the other public methods, this returns the IPC reply as it is, with no
        /// GeneralResponse envelope. On any exception it returns an empty string.
        /// </summary>
        public String GetCDTStatus()
        {
            String resContent = String.Empty;
            try
            {
                
                CALLEDORDebugPageIPC objDPIPC = new CALLEDORDebugPageIPC();
                //We should use CmdProcessor.NET.exe port to do CDT
                int nListenPort = m_DbUtil.QueryProcessListenPort("CmdProcessor.NET.exe");
                resContent = objDPIPC.GetCDTStatus(nListenPort);


            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("setBRAVIBEXDebugLevel: Exception={0}", ex.ToString());
            }
            return resContent;
        }
        #endregion
    }
}
