/*
 * Serves a web API for one managed node, returning every answer as a JSON string. Each public
 * method gathers data either through the database helper built in the constructor or through IPC
 * requests, then wraps it in a GeneralResponse: meta comes from ReturnCodeUtility.CreateMeta and
 * data carries the payload, so callers learn success or failure from meta rather than from
 * exceptions. Commands that change a child node first create a command tracking record, then send
 * the IPC request with the command ID that record produced, and return the tracking number with
 * localized messages from the string table XML. Log-upload settings arrive as JSON, travel over
 * IPC as XML, and are converted by a private compose and parse pair. Deploy and scan requests take
 * the node GUID and login token from the membership user before calling IPC.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using log4net;
using Newtonsoft.Json;
using AlmeZo.CALLEDOR.Utilities.IPC;
using AlmeZo.CALLEDOR.Utilities.XmlUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIProductDirectoryUtility.DataModels;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIProductDirectoryUtility
{

    /// <summary>
    /// Bound to the membership user given to the constructor: that user's name is stored with every
    /// command tracking record this class creates, and its login token and page information feed
    /// the deploy and scan requests.
    /// </summary>
    public class ProductDirectoryResource
    {
        /// <summary>
        /// Prefix written at the start of most log lines from this class so its entries can be
        /// grouped; SendEnableScanRequest writes its own literal prefix instead.
        /// </summary>
        static string m_strDbgName = "__WebAPIProductDirectory__";

        /// <summary>
        /// Static log4net logger shared by every instance of this class.
        /// </summary>
        private static readonly ILog m_log = LogManager.GetLogger(typeof(ProductDirectoryResource));
        /// <summary>
        /// Static, so it is shared by all instances; each constructor call replaces it with a newly
        /// built wrapper.
        /// </summary>
        private static SystemConfigurationXmlWrapper m_sysCfg = null;

        /// <summary>
        /// Created per instance for the same user; every database query and every
        /// CreateCommandTracking call in this class goes through it.
        /// </summary>
        private ProductDirectoryDatabaseUtility m_DBUtil;
        /// <summary>
        /// Kept so command tracking can record UserName and deploy and scan calls can read
        /// LoginToken and page information.
        /// </summary>
        private CALLEDOR_MembershipUser m_objUser;

        /// <summary>
        /// Builds the database helper and the configuration wrapper for the given user. The IPC
        /// objects are not held here: each method that needs one creates its own per call.
        /// </summary>
        public ProductDirectoryResource(CALLEDOR_MembershipUser objUser)
        {
            m_objUser = objUser;
            m_DBUtil = new ProductDirectoryDatabaseUtility(objUser);
            m_sysCfg = new SystemConfigurationXmlWrapper(true);
        }

        /// <summary>
        /// Chooses one of six summary queries by an exact, case-sensitive match on strType, so
        /// "Virus" runs QueryVirusSummary while "virus" falls to the default branch. Each query
        /// receives err by ref. Any unmatched type, null included, produces IncorrectInput with
        /// null data and no database call.
        /// </summary>
        public string QueryLogSummary(string strNodeID, int iDayRange, string strType)
        {
            // Starts as UnknownError, so whatever the chosen query leaves in err through ref is
            // what reaches meta.
            GenericError err = GenericError.UnknownError;
            object lstData = null;

            switch (strType)
            {
                case "Virus":
                    lstData = m_DBUtil.QueryVirusSummary(strNodeID, iDayRange, ref err);
                    break;
                case "Spyware":
                    lstData = m_DBUtil.QuerySpywareSummary(strNodeID, iDayRange, ref err);
                    break;
                case "ContentSecurity":
                    lstData = m_DBUtil.QueryContentSecuritySummary(strNodeID, iDayRange, ref err);
                    break;
                case "WebSecurity":
                    lstData = m_DBUtil.QueryWebSecuritySummary(strNodeID, iDayRange, ref err);
                    break;
                case "NetworkVirus":
                    lstData = m_DBUtil.QueryNetworkVirusSummary(strNodeID, iDayRange, ref err);
                    break;
                case "ViolationStatus":
                    lstData = m_DBUtil.QueryViolationStatus(strNodeID, iDayRange, ref err);
                    break;
                default:
                    err = GenericError.IncorrectInput;
                    break;
            }

            // Built on every path, so a bad type still returns a well-formed response: meta
            // carries IncorrectInput and data serializes as null.
            GeneralResponse objResp = new GeneralResponse
            {
                meta = ReturnCodeUtility.CreateMeta(err),
                data = lstData,
            };
            return JsonConvert.SerializeObject(objResp);
        }

        /// <summary>
        /// Same pattern as QueryLogSummary with two types: "Component" runs the pattern summary
        /// query and "Engine" runs the engine summary query. Any other value yields IncorrectInput
        /// with null data.
        /// </summary>
        public string QueryComponentSummary(string strNodeID, int iDayRange, string strType)
        {
            GenericError err = GenericError.UnknownError;
            object lstData = null;

            switch (strType)
            {
                case "Component":
                    lstData = m_DBUtil.QueryPatternSummary(strNodeID, iDayRange, ref err);
                    break;
                case "Engine":
                    lstData = m_DBUtil.QueryEngineSummary(strNodeID, iDayRange, ref err);
                    break;
                default:
                    err = GenericError.IncorrectInput;
                    break;
            }

            GeneralResponse objResp = new GeneralResponse
            {
                meta = ReturnCodeUtility.CreateMeta(err),
                data = lstData,
            };
            return JsonConvert.SerializeObject(objResp);
        }

        /// <summary>
        /// Passes the node ID straight to the database helper. The meta reports whatever err the
        /// helper leaves behind, starting from UnknownError.
        /// </summary>
        public string QuerySystemInfo(string strNodeID)
        {
            GenericError err = GenericError.UnknownError;

            object objSysInfo = m_DBUtil.QuerySystemInfo(strNodeID, ref err);

            GeneralResponse objResp = new GeneralResponse
            {
                meta = ReturnCodeUtility.CreateMeta(err),
                data = objSysInfo,
            };
            return JsonConvert.SerializeObject(objResp);
        }

        /// <summary>
        /// Resolves the product's language to a key plus a list of alias names, queries license
        /// data for that key, and then keeps only the license rows whose Language equals one of the
        /// aliases. err is an out parameter here, so the database helper must assign it.
        /// </summary>
        public string QueryLicenseInfo(string strNodeID)
        {
            GenericError err;
            ProductLicenseInfo objLicense;
            // QueryLanguage returns a dictionary with exactly one entry, so FirstOrDefault takes
            // that entry: Key is the product's alias name and Value is every alias that starts
            // with it.
            KeyValuePair<string, IEnumerable<string>> curLanguage = this.QueryLanguage(strNodeID).FirstOrDefault();
            objLicense = m_DBUtil.QueryLicenseInfo(strNodeID, curLanguage.Key, out err);
            // The inner join acts as a filter. With aliases {A, AB}, rows whose Language is A or
            // AB are kept and a row with C is dropped. A row is repeated once for each alias equal
            // to its language, so duplicate aliases would duplicate rows. ToList forces the
            // deferred alias sequence at this point.
            objLicense.Data = objLicense.Data.Join(curLanguage.Value, licenseData => licenseData.Language, aliasLanguage => aliasLanguage, (licenseData, aliasLanguage) => licenseData).ToList();
            GeneralResponse objResp = new GeneralResponse
            {
                meta = ReturnCodeUtility.CreateMeta(err),
                data = objLicense,
            };
            return JsonConvert.SerializeObject(objResp);
        }

        /// <summary>
        /// Reads every ProductLanguage MapItem from the ID mapping XML and groups the alias names
        /// by prefix. An alias that starts with no existing key becomes a new key; one that does is
        /// added to that key's list. It then maps the product's language ID from the database to
        /// its alias and returns that alias together with every alias starting with it.
        /// </summary>
        private Dictionary<string, IEnumerable<string>> QueryLanguage(string strNodeID)
        {
            Dictionary<string, List<string>> dicLanguage = new Dictionary<string, List<string>>();

            IDMappingWrapper idMappingWrapper = null;
            var nodeList = new XmlQuery(HttpContext.Current.Server.MapPath(GlobalConfigPagh.IDMappingPath)).Select("/IDMapping/Category[@Type='SLF_PRODUCT_TVCS']/IDMappingTable[@Name='ProductLanguage']/MapItem");
            foreach (System.Xml.XPath.XPathNavigator node in nodeList)
            {
                string languageAliasName = node.GetAttribute("AliasName", "");
                // Grouping depends on file order. For the order A, AB, C the groups are A:[A, AB]
                // and C:[C]. For AB then A, "A" does not start with "AB", so A becomes its own
                // key. The final result in the return line flattens all groups before filtering,
                // so file order does not change which aliases are returned.
                var keyLanguage = dicLanguage.Keys.FirstOrDefault(k => languageAliasName.StartsWith(k));
                if (keyLanguage == null)
                {
                    dicLanguage.Add(languageAliasName, new List<string> { languageAliasName });
                }
                else
                {
                    dicLanguage[keyLanguage].Add(languageAliasName);
                }
            }
            // The numeric language ID stored for this node; it is translated back to an alias name
            // through the same mapping file.
            int iProductLanguage = m_DBUtil.QueryLanguage(strNodeID);
            // Loads the mapping file a second time through XmlResourceManager, which supplies the
            // lookup-by-ID method used next.
            idMappingWrapper = (IDMappingWrapper)XmlResourceManager.GetIDMappingResource(HttpContext.Current.Server.MapPath(GlobalConfigPagh.IDMappingPath));
            string strProductLanguage = idMappingWrapper.GetAliasNamebyIDFromIDMappingTable(iProductLanguage, "SLF_PRODUCT_TVCS", "ProductLanguage");
            // Where is deferred, so the alias filter runs only when the caller enumerates the
            // value, which QueryLicenseInfo does through its Join. Example: product alias A over
            // groups A:[A, AB] and C:[C] gives the single entry {A: [A, AB]}.
            return new Dictionary<string, IEnumerable<string>> { { strProductLanguage, dicLanguage.Values.SelectMany(v => v).Where(lan => lan.StartsWith(strProductLanguage)) } };
        }

        /// <summary>
        /// Returns the localized display text for stringID in the given product and table, using
        /// the user's code page. When the string table resource comes back null, the ID itself is
        /// returned, so callers receive a readable key rather than null.
        /// </summary>
        private string GetStringFromStringTable(string stringID, string strProductName, string strTableName)
        {
            string strDisplayName = stringID;
            StringTableXmlWrapper stringTable = (StringTableXmlWrapper)XmlResourceManager.GetStringTableResource(HttpContext.Current.Server.MapPath("~/App_Data/StringTable.xml"), CALLEDOR_MembershipUser.CodePage);

            if (stringTable != null)
            {
                strDisplayName = stringTable.GetDisplayNameByID(stringID, strProductName, strTableName, CALLEDOR_MembershipUser.CodePage);
            }
            return strDisplayName;
        }

        /// <summary>
        /// Pass-through to the database helper. The list and the err it returns go straight into
        /// the response.
        /// </summary>
        public string QueryChildCMInfo(string strNodeID)
        {
            GenericError err = GenericError.UnknownError;
            var lstData = m_DBUtil.QueryChildCMInfo(strNodeID, ref err);
            GeneralResponse objResp = new GeneralResponse
            {
                meta = ReturnCodeUtility.CreateMeta(err),
                data = lstData,
            };
            return JsonConvert.SerializeObject(objResp);
        }

        /// <summary>
        /// Same pass-through as QueryChildCMInfo, with strSortBy forwarded unchanged to the
        /// database helper.
        /// </summary>
        public string QueryChildCMReport(string strNodeID, string strSortBy)
        {
            GenericError err = GenericError.UnknownError;
            var lstData = m_DBUtil.QueryChildCMReport(strNodeID, strSortBy, ref err);
            GeneralResponse objResp = new GeneralResponse
            {
                meta = ReturnCodeUtility.CreateMeta(err),
                data = lstData,
            };
            return JsonConvert.SerializeObject(objResp);
        }

        /// <summary>
        /// Same pass-through, narrowed to a single data ID, with strSortBy forwarded unchanged.
        /// </summary>
        public string QueryChildCMReportItem(string strNodeID, string strDataID, string strSortBy)
        {
            GenericError err = GenericError.UnknownError;
            var lstData = m_DBUtil.QueryChildCMReportItem(strNodeID, strDataID,strSortBy, ref err);
            GeneralResponse objResp = new GeneralResponse
            {
                meta = ReturnCodeUtility.CreateMeta(err),
                data = lstData,
            };
            return JsonConvert.SerializeObject(objResp);
        }

        /// <summary>
        /// Enables or disables the connection to a child node. Only the exact string "Disable"
        /// switches to the disable task and sends false; any other action, including a misspelling,
        /// enables. The tracking record is created before the IPC request because the command ID it
        /// yields is sent with that request.
        /// </summary>
        public string EnableChildCMConnection(string strNodeID,string strAction)
        {
            string sMessage = string.Empty;
            GenericError err = GenericError.Success;
            bool bEnable = true;
            int iTaskID = (int)Global.Command.Operation.ID_TASKS_ENABLE_CHILD_CM;
            uint unStatus = 0;
            string strTrackingNum = string.Empty;
            string strCommandID = string.Empty;

            if (strAction == "Disable")
            {
                bEnable = false;
                iTaskID = (int)Global.Command.Operation.ID_TASKS_DISABLE_CHILD_CM;
            }

            // Every handler below logs the full exception and sets SystemInternalException, so the
            // listed types differ only in what is logged. If CreateCommandTracking throws, no IPC
            // request is sent and the tracking number stays empty.
            try
            {
                m_DBUtil.CreateCommandTracking(iTaskID, strNodeID, m_objUser.UserName, ref strTrackingNum, ref strCommandID);

                CALLEDOREnableChildCMIPC ipc = new CALLEDOREnableChildCMIPC();
                ipc.SendEnableChildCMRequest(strNodeID, bEnable, strCommandID, ref unStatus);

                // unStatus from the IPC call is only logged; err stays Success unless an exception
                // was thrown.
                m_log.DebugFormat("{0}: {1}: Enable Child CM Status= {2}", m_strDbgName, System.Reflection.MethodBase.GetCurrentMethod().Name, unStatus);
            }
            catch (System.Security.SecurityException ex)
            {
                m_log.ErrorFormat("{0}: {1}: Exception={2}", m_strDbgName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                err = GenericError.SystemInternalException;
            }
            catch (UnauthorizedAccessException ex)
            {
                m_log.ErrorFormat("{0}: {1}: Exception={2}", m_strDbgName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                err = GenericError.SystemInternalException;
            }
            catch (System.Net.NetworkInformation.PingException ex)
            {
                m_log.ErrorFormat("{0}: {1}: Exception={2}", m_strDbgName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                err = GenericError.SystemInternalException;
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                m_log.ErrorFormat("{0}: {1}: Exception={2}", m_strDbgName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                err = GenericError.SystemInternalException;
            }
            catch (IOException ex)
            {
                m_log.ErrorFormat("{0}: {1}: Exception={2}", m_strDbgName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                err = GenericError.SystemInternalException;
            }
            catch (System.Data.OleDb.OleDbException ex)
            {
                m_log.ErrorFormat("{0}: {1}: Exception={2}", m_strDbgName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                err = GenericError.SystemInternalException;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("{0}: {1}: Exception={2}", m_strDbgName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                err = GenericError.SystemInternalException;
            }

            // The response is built on both success and failure, carrying whatever tracking number
            // was obtained, which is empty when tracking creation failed.
            var result=new GeneralResponse();
            EnableChildCMResult oResult = new EnableChildCMResult();
            oResult.TrackingID = strTrackingNum;

            string strProductName = "SLF_PRODUCT_TVCS";
            string strTableName = "CascadingConfigure";

            // These two messages are looked up the same way whatever err holds, so callers must
            // check meta to tell success from failure.
            oResult.MessageMain = GetStringFromStringTable("ID_CASCADING_CONFIG_DEPLOY_SUCCESS", strProductName, strTableName);
            oResult.MessageDetail = GetStringFromStringTable("ID_CASCADING_CONFIG_DEPLOY_SUCCESS_DETAIL", strProductName, strTableName);

            result.data=oResult;
            result.meta=ReturnCodeUtility.CreateMeta(err);

            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Asks the child node for its connection state over IPC and maps the numeric status to
        /// text: E_CS_ENABLED becomes "Enabled" and E_CS_UNREGISTERED becomes "Disabled". No
        /// tracking record is created because nothing is changed.
        /// </summary>
        public string QueryChildCMConnection(string strNodeID)
        {
            string sMessage = string.Empty;
            GenericError err = GenericError.Success;
            int iStatus = 0;

            try
            {
                CALLEDOREnableChildCMIPC ipc = new CALLEDOREnableChildCMIPC();
                // iStatus keeps its initial 0 if this call throws.
                ipc.QueryChildCMStatus(strNodeID, ref iStatus);

                m_log.DebugFormat("{0}: {1}: Query Child CM iStatus= {2}", m_strDbgName, System.Reflection.MethodBase.GetCurrentMethod().Name, iStatus);
            }
            catch (System.Security.SecurityException ex)
            {
                m_log.ErrorFormat("{0}: {1}: Exception={2}", m_strDbgName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                err = GenericError.SystemInternalException;
            }
            catch (UnauthorizedAccessException ex)
            {
                m_log.ErrorFormat("{0}: {1}: Exception={2}", m_strDbgName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                err = GenericError.SystemInternalException;
            }
            catch (System.Net.NetworkInformation.PingException ex)
            {
                m_log.ErrorFormat("{0}: {1}: Exception={2}", m_strDbgName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                err = GenericError.SystemInternalException;
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                m_log.ErrorFormat("{0}: {1}: Exception={2}", m_strDbgName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                err = GenericError.SystemInternalException;
            }
            catch (IOException ex)
            {
                m_log.ErrorFormat("{0}: {1}: Exception={2}", m_strDbgName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                err = GenericError.SystemInternalException;
            }
            catch (System.Data.OleDb.OleDbException ex)
            {
                m_log.ErrorFormat("{0}: {1}: Exception={2}", m_strDbgName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                err = GenericError.SystemInternalException;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("{0}: {1}: Exception={2}", m_strDbgName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                err = GenericError.SystemInternalException;
            }

            var result = new GeneralResponse();
            ChildCMStauts objStatus = new ChildCMStauts();
            // Any status matching neither constant leaves Status unset and sets err to
            // UnknownError, replacing a SystemInternalException that a catch block may have set.
            if ((int)Global.Command.Status.E_CS_ENABLED == iStatus)
            {
                objStatus.Status = "Enabled";
            }
            else if ((int)Global.Command.Status.E_CS_UNREGISTERED == iStatus)
            {
                objStatus.Status = "Disabled";
            }
            else
            {
                err = GenericError.UnknownError;
            }

            result.data = objStatus;
            result.meta = ReturnCodeUtility.CreateMeta(err);
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Reads the log-upload XML returned over IPC into data. Flags are compared with exact
        /// lowercase "true", so "True" reads as false. Each flag is given its default before it is
        /// checked: upload off, "Immediate", "Daily". Any exception is logged and swallowed, so
        /// fields read before the failure keep their parsed values, later ones keep what the caller
        /// passed in, and the caller still reports Success.
        /// </summary>
        private void parseUploadConfigXML(string strMessage, ref LogUploadSettings data)
        {
            try
            {
                System.Xml.XmlDocument xd = new System.Xml.XmlDocument();
                xd.LoadXml(strMessage);

                // Document/CascadingLogConfiguration(attribute-EnableUpload="true",  EnableSchedule)
                System.Xml.XmlElement rootNode = (System.Xml.XmlElement)xd.SelectSingleNode("Document/CascadingLogConfiguration");
                // Default first, so a missing EnableUpload attribute leaves upload disabled.
                data.EnableUpload = false;
                if (rootNode.GetAttribute("EnableUpload") == "true")
                {
                    data.EnableUpload = true;
                }
                // EnableSchedule "true" selects "BySchedule"; anything else leaves "Immediate".
                data.UploadMethod = "Immediate";
                if (rootNode.GetAttribute("EnableSchedule") == "true")
                {
                    data.UploadMethod = "BySchedule";
                }

                // Document/CascadingLogConfiguration/ScheduleSetting/Frequency(attribute-Value=3->Daily or 4->Weekly)
                data.Freq = "Daily";
                System.Xml.XmlElement odeFreq = (System.Xml.XmlElement)xd.SelectSingleNode("Document/CascadingLogConfiguration/ScheduleSetting/Frequency");
                // Only a Value of 4 maps to "Weekly"; 3 or any other number stays "Daily".
                // composeUploadConfigXML writes 4 or 3 back for the same two cases.
                if (Convert.ToInt32(odeFreq.GetAttribute("Value")) == 4)
                {
                    data.Freq = "Weekly";
                }

                // Document/CascadingLogConfiguration/ScheduleSetting/Day
                System.Xml.XmlElement odeDay = (System.Xml.XmlElement)xd.SelectSingleNode("Document/CascadingLogConfiguration/ScheduleSetting/Day");
                // The Day value is copied as a number without range checks, as are the hour,
                // minute and limit values that follow.
                data.Week = Convert.ToInt32(odeDay.GetAttribute("Value"));

                // Document/CascadingLogConfiguration/ScheduleSetting/StartTimeHour
                System.Xml.XmlElement odeHour = (System.Xml.XmlElement)xd.SelectSingleNode("Document/CascadingLogConfiguration/ScheduleSetting/StartTimeHour");
                data.Hour = Convert.ToInt32(odeHour.GetAttribute("Value"));

                // Document/CascadingLogConfiguration/ScheduleSetting/StartTimeMin
                System.Xml.XmlElement odeMin = (System.Xml.XmlElement)xd.SelectSingleNode("Document/CascadingLogConfiguration/ScheduleSetting/StartTimeMin");
                data.Minute = Convert.ToInt32(odeMin.GetAttribute("Value"));

                // Document/CascadingLogConfiguration/ScheduleSetting/EnableLimitScheduleUploadTime
                System.Xml.XmlElement odeLimit = (System.Xml.XmlElement)xd.SelectSingleNode("Document/CascadingLogConfiguration/ScheduleSetting/EnableLimitScheduleUploadTime");
                data.CBXLimitHour = false;
                // Same exact lowercase comparison as the other flags.
                if ("true" == odeLimit.GetAttribute("Value"))
                {
                    data.CBXLimitHour = true;
                }

                // Document/CascadingLogConfiguration/ScheduleSetting/LimitScheduleUploadTime
                System.Xml.XmlElement odeLimitHour = (System.Xml.XmlElement)xd.SelectSingleNode("Document/CascadingLogConfiguration/ScheduleSetting/LimitScheduleUploadTime");
                data.LimitHour = Convert.ToInt32(odeLimitHour.GetAttribute("Value"));
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("{0}: {1}: Exception={2}", m_strDbgName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
            }
        }

        /// <summary>
        /// Builds the XML sent to the child node, the inverse of parseUploadConfigXML. Version,
        /// MaxBufferSize 1024, the real-time TimeInterval of 3 and the enabled filter element are
        /// fixed in the template and are not taken from data. Example: Weekly, Week 2, Hour 9,
        /// Minute 30 produces Frequency Value="4", Day Value="2", StartTimeHour Value="9",
        /// StartTimeMin Value="30".
        /// </summary>
        private string composeUploadConfigXML(LogUploadSettings data)
        {
            // Placeholders {0} to {7} follow the argument order in the string.Format call below;
            // adding a field means adding both a placeholder and an argument in the same position.
            string sXml = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Document><CascadingLogConfiguration Version=\"1.0\" EnableUpload=\"{0}\" MaxBufferSize=\"1024\" EnableSchedule=\"{1}\"><RealTimeSetting><TimeInterval Value=\"3\"></TimeInterval></RealTimeSetting><ScheduleSetting><Frequency Value=\"{2}\"></Frequency><Day Value=\"{3}\"></Day><StartTimeHour Value=\"{4}\"></StartTimeHour><StartTimeMin Value=\"{5}\"></StartTimeMin><EnableLimitScheduleUploadTime Value=\"{6}\"></EnableLimitScheduleUploadTime><LimitScheduleUploadTime Value=\"{7}\"></LimitScheduleUploadTime></ScheduleSetting></CascadingLogConfiguration><CascadingLogFilterInfos Enable=\"true\"></CascadingLogFilterInfos></Document>";

            bool bEnableUpload = data.EnableUpload;
            // Only the exact "BySchedule" sets EnableSchedule; "Immediate" or any other method
            // writes false.
            bool bBySchedule = (data.UploadMethod == "BySchedule") ? true : false;
            // 3 is written for "Daily" and for any value other than exactly "Weekly".
            int iFreq = 3;
            if (data.Freq == "Weekly")
            {
                iFreq = 4;
            }
            int iWeek = data.Week;
            int iHour = data.Hour;
            int iMin = data.Minute;
            bool bCBXLimitHour = data.CBXLimitHour;
            int iLimitHour = data.LimitHour;

            // Flags are written as lowercase "true" or "false", the form parseUploadConfigXML
            // accepts. For example, EnableUpload true becomes EnableUpload="true".
            return string.Format(sXml, bEnableUpload ? "true" : "false", bBySchedule ? "true" : "false", iFreq, iWeek, iHour, iMin, bCBXLimitHour ? "true" : "false", iLimitHour);
        }

        /// <summary>
        /// Fetches a child node's log-upload configuration over IPC and returns it as a
        /// LogUploadSettings object. On an IPC failure the data is a freshly constructed object
        /// with no parsed values, and meta.ErrorMsg carries a localized query-error message.
        /// </summary>
        public string QueryChildCMLogUploadConfig(string strNodeID)
        {
            string sMessage = string.Empty;
            GenericError err = GenericError.Success;
            string strMessage = string.Empty;

            try
            {
                CALLEDOREnableChildCMIPC ipc = new CALLEDOREnableChildCMIPC();
                ipc.QueryChildCMLogUploadConfig(strNodeID, ref strMessage);

                m_log.DebugFormat("{0}: {1}: Query Child CM strMessage= {2}", m_strDbgName, System.Reflection.MethodBase.GetCurrentMethod().Name, strMessage);
            }
            catch (System.Security.SecurityException ex)
            {
                m_log.ErrorFormat("{0}: {1}: Exception={2}", m_strDbgName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                err = GenericError.SystemInternalException;
            }
            catch (UnauthorizedAccessException ex)
            {
                m_log.ErrorFormat("{0}: {1}: Exception={2}", m_strDbgName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                err = GenericError.SystemInternalException;
            }
            catch (System.Net.NetworkInformation.PingException ex)
            {
                m_log.ErrorFormat("{0}: {1}: Exception={2}", m_strDbgName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                err = GenericError.SystemInternalException;
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                m_log.ErrorFormat("{0}: {1}: Exception={2}", m_strDbgName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                err = GenericError.SystemInternalException;
            }
            catch (IOException ex)
            {
                m_log.ErrorFormat("{0}: {1}: Exception={2}", m_strDbgName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                err = GenericError.SystemInternalException;
            }
            catch (System.Data.OleDb.OleDbException ex)
            {
                m_log.ErrorFormat("{0}: {1}: Exception={2}", m_strDbgName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                err = GenericError.SystemInternalException;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("{0}: {1}: Exception={2}", m_strDbgName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                err = GenericError.SystemInternalException;
            }

            string strResultMsg = string.Empty;
            LogUploadSettings oConfig = new LogUploadSettings();
            // The XML is parsed only when the IPC call did not throw. A parse failure is logged
            // inside parseUploadConfigXML and does not change err.
            if (GenericError.Success == err)
            {
                parseUploadConfigXML(strMessage, ref oConfig);
            }
            else
            {
                string strProductName = "SLF_PRODUCT_TVCS";
                string strTableName = "CascadingConfigure";
                strResultMsg = GetStringFromStringTable("ID_CASCADING_CONFIG_QUERY_LOG_UPLOAD_ERR", strProductName, strTableName);
            }

            var response = new GeneralResponse();
            response.data = oConfig;
            response.meta = ReturnCodeUtility.CreateMeta(err);

            // Assigned after CreateMeta so the localized text replaces whatever message CreateMeta
            // put there; on success the CreateMeta message is kept.
            if (GenericError.Success != err)
                response.meta.ErrorMsg = strResultMsg;

            return JsonConvert.SerializeObject(response);
        }

        /// <summary>
        /// Converts the JSON settings in strParam to XML, records a tracking entry, and sends the
        /// XML to the child node over IPC. The response shape and messages match
        /// EnableChildCMConnection, including the tracking number and the lookups that ignore err.
        /// </summary>
        public string SetChildCMLogUploadConfig(string strNodeID, string strParam)
        {
            string sMessage = string.Empty;
            GenericError err = GenericError.Success;

            string strMessage = string.Empty;
            int iTaskID = (int)Global.Command.Operation.ID_TASKS_CHILDCM_LOG_UPLOAD_CONFIG;
            uint unStatus = 0;
            string strTrackingNum = string.Empty;
            string strCommandID = string.Empty;

            LogUploadSettings oConfig = new LogUploadSettings();
            // Deserialization and XML composition run before the try block, so malformed or null
            // JSON throws out of this method instead of becoming a SystemInternalException
            // response. The instance created on the line above is replaced here.
            oConfig = JsonConvert.DeserializeObject<LogUploadSettings>(strParam);

            strMessage = composeUploadConfigXML(oConfig);
            m_log.DebugFormat("{0}: {1}: SetChildCMLogUploadConfig strMessage= {2}", m_strDbgName, System.Reflection.MethodBase.GetCurrentMethod().Name, strMessage);

            try
            {
                // Same order as EnableChildCMConnection: the command ID from the tracking record
                // is sent with the IPC request.
                m_DBUtil.CreateCommandTracking(iTaskID, strNodeID, m_objUser.UserName, ref strTrackingNum, ref strCommandID);

                CALLEDOREnableChildCMIPC ipc = new CALLEDOREnableChildCMIPC();
                ipc.SetChildCMLogUploadConfig(strNodeID, strCommandID, strMessage, ref unStatus);

                // As with the enable command, unStatus is logged but does not change err.
                m_log.DebugFormat("{0}: {1}: SetChildCMLogUploadConfig unStatus= {2}", m_strDbgName, System.Reflection.MethodBase.GetCurrentMethod().Name, unStatus);
            }
            catch (System.Security.SecurityException ex)
            {
                m_log.ErrorFormat("{0}: {1}: Exception={2}", m_strDbgName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                err = GenericError.SystemInternalException;
            }
            catch (UnauthorizedAccessException ex)
            {
                m_log.ErrorFormat("{0}: {1}: Exception={2}", m_strDbgName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                err = GenericError.SystemInternalException;
            }
            catch (System.Net.NetworkInformation.PingException ex)
            {
                m_log.ErrorFormat("{0}: {1}: Exception={2}", m_strDbgName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                err = GenericError.SystemInternalException;
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                m_log.ErrorFormat("{0}: {1}: Exception={2}", m_strDbgName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                err = GenericError.SystemInternalException;
            }
            catch (IOException ex)
            {
                m_log.ErrorFormat("{0}: {1}: Exception={2}", m_strDbgName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                err = GenericError.SystemInternalException;
            }
            catch (System.Data.OleDb.OleDbException ex)
            {
                m_log.ErrorFormat("{0}: {1}: Exception={2}", m_strDbgName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                err = GenericError.SystemInternalException;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("{0}: {1}: Exception={2}", m_strDbgName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                err = GenericError.SystemInternalException;
            }

            var result = new GeneralResponse();
            SetLogUploadCMResult oResult = new SetLogUploadCMResult();
            oResult.TrackingID = strTrackingNum;

            string strProductName = "SLF_PRODUCT_TVCS";
            string strTableName = "CascadingConfigure";

            oResult.MessageMain = GetStringFromStringTable("ID_CASCADING_CONFIG_DEPLOY_SUCCESS", strProductName, strTableName);
            oResult.MessageDetail = GetStringFromStringTable("ID_CASCADING_CONFIG_DEPLOY_SUCCESS_DETAIL", strProductName, strTableName);

            result.data = oResult;
            result.meta = ReturnCodeUtility.CreateMeta(err);

            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Maps the four exact type names to deploy enum values. Any other string, null included,
        /// yields eDT_DEPLOY_NONE, which is passed to IPC unchanged.
        /// </summary>
        private IPC.CALLEDORDeployNowIPC.eDEPLOY_TYPE GetDeployTypeEnum(string strType)
        {
            var enType = IPC.CALLEDORDeployNowIPC.eDEPLOY_TYPE.eDT_DEPLOY_NONE;
            switch (strType)
            {
                case "Engine":
                    enType = IPC.CALLEDORDeployNowIPC.eDEPLOY_TYPE.eDT_DEPLOY_ENGINE;
                    break;
                case "Pattern":
                    enType = IPC.CALLEDORDeployNowIPC.eDEPLOY_TYPE.eDT_DEPLOY_PATTERN;
                    break;
                case "Rule":
                    enType = IPC.CALLEDORDeployNowIPC.eDEPLOY_TYPE.eDT_DEPLOY_RULE;
                    break;
                case "Program":
                    enType = IPC.CALLEDORDeployNowIPC.eDEPLOY_TYPE.eDT_DEPLOY_PROGRAM;
                    break;
            }
            return enType;
        }

        /// <summary>
        /// Sends a deploy-now request for one component type and returns the tracking number plus
        /// two localized messages chosen by the IPC result and the type. Any exception leaves the
        /// result fields empty and reports SystemInternalException.
        /// </summary>
        public string DeployNow(string strNodeInfo, string strType)
        {
            m_log.DebugFormat("{0}: >>>> Enter {1}.{2}", m_strDbgName, GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            GenericError err = GenericError.Success;
            RESP_Deploy result = new RESP_Deploy();

            try
            {
                var deployType = GetDeployTypeEnum(strType);
                string strNodeGUID = string.Empty;
                string strLoginToken = this.m_objUser.LoginToken;
                // Passed by ref, so strNodeInfo, the node GUID and the login token may all be
                // replaced here; the token starts from the user's LoginToken, and the GUID starts
                // empty.
                this.m_objUser.GetPageApInfo(ref strNodeGUID, ref strLoginToken, ref strNodeInfo);
                var userName = this.m_objUser.UserName;

                string sTrackingNumber = string.Empty;
                IPC.CALLEDORDeployNowIPC.eDEPLOY_RESULT enRes = IPC.CALLEDORDeployNowIPC.eDEPLOY_RESULT.eDR_NONE;
                IPC.CALLEDORDeployNowIPC oIPC = new IPC.CALLEDORDeployNowIPC();
                // sTrackingNumber and enRes are filled by ref. enRes starts at eDR_NONE, so if the
                // call leaves it unchanged the "nothing to deploy" messages are used.
                oIPC.DeployNow(deployType, strNodeInfo, userName, strNodeGUID, strLoginToken, ref sTrackingNumber, ref enRes);

                string sTypeText = string.Empty;
                string sProceedTrackingInfo = string.Empty;
                // strType is passed as given rather than as the enum, so message selection uses
                // the same exact names that GetDeployTypeEnum matches.
                GetDeployReturnMessage(enRes, strType, ref sTypeText, ref sProceedTrackingInfo);
                m_log.DebugFormat("{0}: strTrackingNum={1}", m_strDbgName, sTrackingNumber);

                result.TrackingID = sTrackingNumber;
                result.MessageMain = sTypeText;
                result.MessageDetail = sProceedTrackingInfo;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("{0}: {1}: Exception={2}", m_strDbgName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                err = GenericError.SystemInternalException;
            }

            var objResponse = new GeneralResponse
            {
                data = result,
                meta = ReturnCodeUtility.CreateMeta(err)
            };
            string strReturn = JsonConvert.SerializeObject(objResponse);
            m_log.DebugFormat("{0}: <<<< Leave {1}.{2}", m_strDbgName, GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return strReturn;
        }

        /// <summary>
        /// Asks for client information to be synchronized for one node and returns the tracking
        /// number with localized messages. A node that GetNodeInfo cannot resolve is still sent
        /// with an empty NodeID.
        /// </summary>
        public string SyncOSCEClient(string strNodeInfo)
        {
            m_log.DebugFormat("{0}: >>>> Enter {1}.{2}", m_strDbgName, GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            GenericError err = GenericError.Success;
            RESP_Deploy result = new RESP_Deploy();

            try
            {
                var objNodeInfo = m_objUser.GetNodeInfo(strNodeInfo);
                var strNodeID = objNodeInfo == null ? string.Empty : objNodeInfo.NodeID;
                var userName = this.m_objUser.UserName;

                m_log.DebugFormat("{0}: NodeID={1}, UserName={2}", m_strDbgName, strNodeID, userName);

                string sTrackingNumber = string.Empty;
                IPC.CALLEDORDeployNowIPC.eDEPLOY_RESULT enRes = IPC.CALLEDORDeployNowIPC.eDEPLOY_RESULT.eDR_NONE;
                IPC.CALLEDORDeployNowIPC oIPC = new IPC.CALLEDORDeployNowIPC();
                oIPC.SyncOSCEClientInfo(strNodeID, userName, ref sTrackingNumber, ref enRes);

                string sTypeText = string.Empty;
                string sProceedTrackingInfo = string.Empty;
                // The type is empty here, so only the eDR_OK_ACTION_SYNCOSCECLIENT result selects
                // a specific main message. Other results log an unknown-type warning and leave the
                // main string ID empty.
                GetDeployReturnMessage(enRes, string.Empty, ref sTypeText, ref sProceedTrackingInfo);
                m_log.DebugFormat("{0}: strTrackingNum={1}", m_strDbgName, sTrackingNumber);

                result.TrackingID = sTrackingNumber;
                result.MessageMain = sTypeText;
                result.MessageDetail = sProceedTrackingInfo;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("{0}: {1}: Exception={2}", m_strDbgName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                err = GenericError.SystemInternalException;
            }

            var objResponse = new GeneralResponse
            {
                data = result,
                meta = ReturnCodeUtility.CreateMeta(err)
            };
            string strReturn = JsonConvert.SerializeObject(objResponse);
            m_log.DebugFormat("{0}: <<<< Leave {1}.{2}", m_strDbgName, GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return strReturn;
        }

        /// <summary>
        /// Chooses two string IDs from the "UpdateMsg" table: the main one by result and type, and
        /// the tracking one by result alone. Example: eDR_NO_NEED with "Rule" gives
        /// NO_SPAM_RULE_NEEDED_TO_DEPLOY_TEXT and ID_NO_NEEDED_TO_DEPLOY. An unrecognized result
        /// logs a warning and leaves both IDs empty. Both lookups run on every path.
        /// </summary>
        private void GetDeployReturnMessage(IPC.CALLEDORDeployNowIPC.eDEPLOY_RESULT eResult, string strType, ref string strTypeText, ref string strProceedTrackingInfo)
        {
            string strProductName = "SLF_PRODUCT_TVCS";
            string strTableName = "UpdateMsg";
            string stringID = string.Empty;
            string stringIDForTracking = string.Empty;
            if (IPC.CALLEDORDeployNowIPC.eDEPLOY_RESULT.eDR_OK == eResult)
            {
                if ("Engine" == strType)
                {
                    stringID = "DEPLOY_SCAN_ENGINE_TEXT";
                }
                else if ("Pattern" == strType)
                {
                    stringID = "DEPLOY_VIRUS_PATTERN_TEXT";
                }
                else if ("Rule" == strType)
                {
                    stringID = "DEPLOY_SPAM_RULE_TEXT";
                }
                else if ("Program" == strType)
                {
                    stringID = "DEPLOY_PROGRAM_TEXT";
                }
                else
                {
                    m_log.WarnFormat("{0}: Unknown Deploy Type=>{1}", m_strDbgName, strType);
                }
				// Set for every eDR_OK case, even when the type was unknown and the main ID stayed
				// empty.
				stringIDForTracking = "ID_PROCEED_TRACKING_INFO";
            }
            else if (IPC.CALLEDORDeployNowIPC.eDEPLOY_RESULT.eDR_NONE == eResult)
            {
                if ("Engine" == strType)
                {
                    stringID = "NO_ENGINE_TO_DEPLOY_TEXT";
                }
                else if ("Pattern" == strType)
                {
                    stringID = "NO_PATTERN_TO_DEPLOY_TEXT";
                }
                else if ("Rule" == strType)
                {
                    stringID = "NO_SPAM_RULE_TO_DEPLOY_TEXT";
                }
                else if ("Program" == strType)
                {
                    stringID = "NO_PROGRAM_TO_DEPLOY_TEXT";
                }
                else
                {
                    m_log.WarnFormat("{0}: Unknown Deploy Type=>{1}", m_strDbgName, strType);
                }
                stringIDForTracking = "ID_NO_DEPLOY_INFO";
            }
            else if (IPC.CALLEDORDeployNowIPC.eDEPLOY_RESULT.eDR_NO_NEED == eResult)
            {
                if ("Engine" == strType)
                {
                    stringID = "NO_ENGINE_NEEDED_TO_DEPLOY_TEXT";
                }
                else if ("Pattern" == strType)
                {
                    stringID = "NO_PATTERN_NEEDED_TO_DEPLOY_TEXT";
                }
                else if ("Rule" == strType)
                {
                    stringID = "NO_SPAM_RULE_NEEDED_TO_DEPLOY_TEXT";
                }
                else if ("Program" == strType)
                {
                    stringID = "NO_PROGRAM_NEEDED_TO_DEPLOY_TEXT";
                }
                else
                {
                    m_log.WarnFormat("{0}: Unknown Deploy Type=>{1}", m_strDbgName, strType);
                }
                stringIDForTracking = "ID_NO_NEEDED_TO_DEPLOY";
            }
            else if (IPC.CALLEDORDeployNowIPC.eDEPLOY_RESULT.eDR_OK_ACTION_SYNCOSCECLIENT == eResult)
            {
                // This result ignores strType, which is why SyncOSCEClient can pass an empty type.
                stringID = "DEPLOY_SYNC_OSCE_CLIENT_INFO_TEXT";
                stringIDForTracking = "ID_PROCEED_TRACKING_INFO";
            }
            else
            {
                m_log.WarnFormat("{0}: Unknown Deploy Result=>{1}", m_strDbgName, eResult);
            }
            // The lookups run even when an ID stayed empty, so both out values are assigned on
            // every path.
            strTypeText = GetStringFromStringTable(stringID, strProductName, strTableName);
            strProceedTrackingInfo = GetStringFromStringTable(stringIDForTracking, strProductName, strTableName);
        }

        /// <summary>
        /// Pass-through to the database helper: the product type list and its err become the
        /// response.
        /// </summary>
        public string QueryProductTypesInfo(string strNodeID)
        {
            GenericError err = GenericError.UnknownError;
            object objData = m_DBUtil.QueryProductTypeList(strNodeID, ref err);
            GeneralResponse objResp = new GeneralResponse
            {
                meta = ReturnCodeUtility.CreateMeta(err),
                data = objData,
            };
            return JsonConvert.SerializeObject(objResp);
        }

        /// <summary>
        /// Sends an enable-scan command for the node GUID obtained from GetPageApInfo.
        /// iCommandType, iEnable and strProductTypes are passed through unchanged. Success is set
        /// only after the IPC call returns. The fixed scan-setting and tracking messages are looked
        /// up only on that path.
        /// </summary>
        public string SendEnableScanRequest(string strNodeInfo, int iCommandType, int iEnable, string strProductTypes)
        {
            m_log.DebugFormat("__WebAPIProductDirectoryUtility__: >>>> Enter {0}.{1}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            GenericError enErr = GenericError.UnknownError;

            GeneralResponse objResponse = new GeneralResponse();

            string tracking_number = string.Empty;
            string strProceedTrackingInfo = string.Empty;
            string strTypeText = string.Empty;
            string strProductName = "SLF_PRODUCT_TVCS";
            string strTableName = "UpdateMsg";
            string strResult = string.Empty;

            RESP_Deploy result = new RESP_Deploy();

            try
            {
                CALLEDOREnableScanIPC ipc = new CALLEDOREnableScanIPC();

                string strNodeGUID = string.Empty;
                string strLoginToken = this.m_objUser.LoginToken;
                // As in DeployNow, the GUID and token come back by ref; the GUID, not strNodeInfo,
                // is what identifies the node in the request.
                this.m_objUser.GetPageApInfo(ref strNodeGUID, ref strLoginToken, ref strNodeInfo);

                ipc.SendEnableScanRequest(strNodeGUID, this.m_objUser.UserName, iCommandType, iEnable, strProductTypes,
                    ref tracking_number);

                enErr = GenericError.Success;
                strTypeText = "DEPLOY_SCAN_SETTING_INFO_TEXT";
                strProceedTrackingInfo = "ID_PROCEED_TRACKING_INFO";
                strTypeText = GetStringFromStringTable(strTypeText, strProductName, strTableName);
                strProceedTrackingInfo = GetStringFromStringTable(strProceedTrackingInfo, strProductName, strTableName);

                result.TrackingID = tracking_number;
                result.MessageMain = strTypeText;
                result.MessageDetail = strProceedTrackingInfo;
            }
            catch (Exception exc)
            {
                m_log.ErrorFormat("{0}: Exception = {1}", GetType().Name, exc.Message);
                enErr = GenericError.UnknownError;
            }

            objResponse.meta = ReturnCodeUtility.CreateMeta(enErr);

            objResponse.data = result;

            strResult = JsonConvert.SerializeObject(objResponse);

            // The serialized response, including the tracking number, is written to the debug log
            // before being returned.
            m_log.DebugFormat("__WebAPIProductDirectoryUtility__: <<<< Leave {0}.{1}, Result = {2}", 
                GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, strResult);

            return strResult;
        }
    }
}
