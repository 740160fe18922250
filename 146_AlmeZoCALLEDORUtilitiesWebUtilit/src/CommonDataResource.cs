/*
 * Exposes web API handlers that take request strings and return JSON strings, mostly by calling a
 * CommonDataDatabaseUtility created once per instance. The AD search handlers decode a JSON object
 * and read SearchKey. Keys of 64 or more characters are rejected through InputDataValid; otherwise
 * the handlers return whatever JSON the database helper produces. Too-long keys and exceptions are
 * wrapped in the same envelope with an IncorrectInput meta. Profile data comes from system
 * configuration rather than the database. Statistics requests pass through
 * CheckAndGetBIFParameters before UpdateStatisticsData dispatches on the request type to one
 * insert call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

#region

using System.Security.Policy;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPICommonDataUtility.DataModels;
using System.Reflection;

#endregion

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPICommonDataUtility
{
    #region

    #endregion

    public class CommonDataResource
    {
        private static readonly ILog m_log = LogManager.GetLogger(typeof(CommonDataResource));

        /// <summary>
        /// Member names are compared through ToString with the request's type string, so a request
        /// must use exactly "menu", "inventory" or "widget"; the string comparison is
        /// case-sensitive.
        /// </summary>
        private enum BIF_Type
        {
            menu,
            inventory,
            widget
        }

        /// <summary>
        /// Names compared with BIFInventory.resource in CheckAndGetBIFParameters, so the matching
        /// spellings are exactly User and Endpoint.
        /// </summary>
        private enum BIF_Inventory_Resource_Type
        {
            User,
            Endpoint
        }
        /// <summary>
        /// Names compared with BIFInventory.view; the match is case-sensitive, so "Overview" does
        /// not equal OverView.
        /// </summary>
        private enum BIF_Inventory_View_Type
        {
            OverView,
            DetailView,
            ThreatView
        }

        /// <summary>
        /// Single database helper shared by every handler on this instance; it is set in the
        /// constructor and not reassigned in this class.
        /// </summary>
        private CommonDataDatabaseUtility m_CommonDataDBUtil;

        public CommonDataResource()
        {
            m_CommonDataDBUtil = new CommonDataDatabaseUtility();
        }

        /// <summary>
        /// Accepts 0 to 63 characters and rejects 64 or more, so an empty key passes. A null input
        /// would throw; the callers check SearchKey for null first and run this inside a try.
        /// </summary>
        private bool InputDataValid(string input)
        {
            if (input.Length >= 64)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Returns the combined user and group search as JSON. If the body does not decode to an
        /// object, or SearchKey is null, it returns the ReturnCodeFormatter IncorrectParameter JSON
        /// at once. A key of 64 or more characters, and any exception, both yield a ListRootObject
        /// with an empty SearchResult list and ErrorCode "10".
        /// </summary>
        public string QueryADUserAndGroupList(string strData)
        {
            m_log.DebugFormat("__WebAPICommonDataUtility__: Enter {0}.{1}", GetType().Name, MethodBase.GetCurrentMethod().Name);
            m_log.InfoFormat("__WebAPICommonDataUtility__: Request Params. Data = {0}", strData);

            Hashtable htResult = null;
            string strSearchKey = string.Empty;
            string strResult = string.Empty;

            try
            {
                // The cast throws if the decoded value is not a Hashtable, for example for a JSON
                // array body, and the catch below turns that into the IncorrectInput response.
                htResult = (Hashtable)JSON.JsonDecode(strData);
                m_log.DebugFormat("__WebAPICommonDataUtility__: strData = {0}", strData);
                // Indexing a Hashtable with a missing key gives null, so this one test covers both
                // an absent and a null SearchKey.
                if(htResult == null || htResult["SearchKey"] == null)
                {
                    return ReturnCodeFormatter.ConvertReturnCodeToJson(AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility.InventoryGenericError.IncorrectParameter); 
                }
                if (htResult.ContainsKey("SearchKey"))
                {
                    m_log.DebugFormat("__WebAPICommonDataUtility__: strSearchKey = {0}", strSearchKey);
                    // The cast throws for a non-string value such as a JSON number, which also
                    // ends in the catch.
                    strSearchKey = (string)htResult["SearchKey"];
                }
                
                if (InputDataValid(strSearchKey))
                {
                    // The helper builds the whole response JSON, Meta included, so its string is
                    // returned unchanged.
                    strResult = m_CommonDataDBUtil.QueryADUserAndGroupList(strSearchKey);                    
                }
                else
                {
                    // Keeps the ListRootObject shape for a too-long key, with an empty list rather
                    // than null, and ErrorCode "10".
                    ListRootObject searchData = new ListRootObject
                    {
                        SearchResult = new List<SearchResult>(),
                        Meta = CommonDataReturnCodeUtility.CreateMeta(CommonDataGenericError.IncorrectInput)
                    };
                    strResult = Newtonsoft.Json.JsonConvert.SerializeObject(searchData);
                    m_log.DebugFormat("__WebAPICommonDataUtility__: Error code = {0}", Enum.GetName(typeof(CommonDataGenericError), CommonDataGenericError.IncorrectInput));
                }                
            }
            catch (Exception error)
            {
                // Any exception, including one thrown inside the database helper, is reported as
                // IncorrectInput rather than an internal error, and is logged only at debug level.
                ListRootObject searchData = new ListRootObject
                {
                    SearchResult = new List<SearchResult>(),
                    Meta = CommonDataReturnCodeUtility.CreateMeta(CommonDataGenericError.IncorrectInput)
                };
                strResult = Newtonsoft.Json.JsonConvert.SerializeObject(searchData);
                m_log.DebugFormat("__WebAPICommonDataUtility__: Error = {0}", error.ToString());
            }
            m_log.DebugFormat("__WebAPICommonDataUtility__: Result = {0}", strResult);

            m_log.DebugFormat("__WebAPICommonDataUtility__: Leave {0}.{1}", GetType().Name, MethodBase.GetCurrentMethod().Name);
            return strResult;
        }

        /// <summary>
        /// Same flow as QueryADUserAndGroupList, but calls QueryADUserList and wraps errors in
        /// ADQueryRootObject with an empty Data list.
        /// </summary>
        public string QueryADuser(string strData)
        {
            m_log.DebugFormat("__WebAPICommonDataUtility__: Enter {0}.{1}", GetType().Name, MethodBase.GetCurrentMethod().Name);
            m_log.InfoFormat("__WebAPICommonDataUtility__: Request Params. Data = {0}", strData);

            Hashtable htResult = null;
            string strSearchKey = string.Empty;
            string strResult = string.Empty;

            try
            {
                htResult = (Hashtable)JSON.JsonDecode(strData);
                m_log.DebugFormat("__WebAPICommonDataUtility__: strData = {0}", strData);
                if (htResult == null || htResult["SearchKey"] == null)
                {
                    return ReturnCodeFormatter.ConvertReturnCodeToJson(AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility.InventoryGenericError.IncorrectParameter);
                }
                if (htResult.ContainsKey("SearchKey"))
                {
                    m_log.DebugFormat("__WebAPICommonDataUtility__: strSearchKey = {0}", strSearchKey);
                    strSearchKey = (string)htResult["SearchKey"];
                }

                if (InputDataValid(strSearchKey))
                {
                    strResult = m_CommonDataDBUtil.QueryADUserList(strSearchKey);
                }
                else
                {
                    // Keys of 64 or more characters get an empty Data list with ErrorCode "10".
                    ADQueryRootObject aduser = new ADQueryRootObject
                    {
                        Data = new List<CommonDataResponse>(),
                        Meta = CommonDataReturnCodeUtility.CreateMeta(CommonDataGenericError.IncorrectInput)
                    };
                    strResult = Newtonsoft.Json.JsonConvert.SerializeObject(aduser);
                    m_log.DebugFormat("__WebAPICommonDataUtility__: Error code = {0}", Enum.GetName(typeof(CommonDataGenericError), CommonDataGenericError.IncorrectInput));
                }
            }
            catch (Exception error)
            {
                // Exceptions here also map to IncorrectInput, not SystemInternalException.
                ADQueryRootObject aduser = new ADQueryRootObject
                {
                    Data = new List<CommonDataResponse>(),
                    Meta = CommonDataReturnCodeUtility.CreateMeta(CommonDataGenericError.IncorrectInput)
                };
                strResult = Newtonsoft.Json.JsonConvert.SerializeObject(aduser);
                m_log.DebugFormat("__WebAPICommonDataUtility__: Error = {0}", error.ToString());
            }
            m_log.DebugFormat("__WebAPICommonDataUtility__: Result = {0}", strResult);

            m_log.DebugFormat("__WebAPICommonDataUtility__: Leave {0}.{1}", GetType().Name, MethodBase.GetCurrentMethod().Name);
            return strResult;
        }

        /// <summary>
        /// Returns the helper's JSON unchanged. Only when an exception occurs does it build a
        /// TMCMADStatusRootObject with null Data and ErrorCode "5"; it then logs the exception at
        /// error level.
        /// </summary>
        public string QueryADStatus()
        {
            m_log.DebugFormat("__WebAPICommonDataUtility__: Enter {0}.{1}", GetType().Name, MethodBase.GetCurrentMethod().Name);
            string strResult = string.Empty;
            try
            {
                strResult = m_CommonDataDBUtil.QueryADServiceStatus();
            }
            catch (Exception ex)
            {
                TMCMADStatusRootObject calledorADStatusRootObject = new TMCMADStatusRootObject();
                calledorADStatusRootObject.Data = null;
                calledorADStatusRootObject.Meta = CommonDataReturnCodeUtility.CreateMeta(CommonDataGenericError.SystemInternalException);
                strResult = Newtonsoft.Json.JsonConvert.SerializeObject(calledorADStatusRootObject);
                m_log.ErrorFormat("__WebAPICommonDataUtility__: Exception={0}", ex.ToString());
            }

            m_log.DebugFormat("__WebAPICommonDataUtility__: Leave {0}.{1}", GetType().Name, MethodBase.GetCurrentMethod().Name);
            return strResult;
        }

        /// <summary>
        /// Same flow as QueryADUser, but the key goes to QueryADGroupList together with the fixed
        /// second argument -1, and that call's JSON is returned directly.
        /// </summary>
        public string QueryADGroup(string strData)
        {
            m_log.DebugFormat("__WebAPICommonDataUtility__: Enter {0}.{1}", GetType().Name, MethodBase.GetCurrentMethod().Name);
            m_log.InfoFormat("__WebAPICommonDataUtility__: Request Params. Data = {0}", strData);

            Hashtable htResult = null;
            string strSearchKey = string.Empty;
            string strResult = string.Empty;

            try
            {
                htResult = (Hashtable)JSON.JsonDecode(strData);
                m_log.DebugFormat("__WebAPICommonDataUtility__: strData = {0}", strData);
                if (htResult == null || htResult["SearchKey"] == null)
                {
                    return ReturnCodeFormatter.ConvertReturnCodeToJson(AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility.InventoryGenericError.IncorrectParameter);
                }
                if (htResult.ContainsKey("SearchKey"))
                {
                    m_log.DebugFormat("__WebAPICommonDataUtility__: strSearchKey = {0}", strSearchKey);
                    strSearchKey = (string)htResult["SearchKey"];
                }

                if (InputDataValid(strSearchKey))
                {
                    strResult = m_CommonDataDBUtil.QueryADGroupList(strSearchKey, -1);
                }
                else
                {
                    // Response for a too-long key: an empty Data list and ErrorCode "10".
                    ADQueryRootObject adquery = new ADQueryRootObject
                    {
                        Data = new List<CommonDataResponse>(),
                        Meta = CommonDataReturnCodeUtility.CreateMeta(CommonDataGenericError.IncorrectInput)
                    };
                    strResult = Newtonsoft.Json.JsonConvert.SerializeObject(adquery);
                    m_log.DebugFormat("__WebAPICommonDataUtility__: Error code = {0}", Enum.GetName(typeof(CommonDataGenericError), CommonDataGenericError.IncorrectInput));
                }
            }
            catch (Exception error)
            {
                ADQueryRootObject adquery = new ADQueryRootObject
                {
                    Data = new List<CommonDataResponse>(),
                    Meta = CommonDataReturnCodeUtility.CreateMeta(CommonDataGenericError.IncorrectInput)
                };
                strResult = Newtonsoft.Json.JsonConvert.SerializeObject(adquery);
                m_log.DebugFormat("__WebAPICommonDataUtility__: Error = {0}", error.ToString());
            }
            m_log.DebugFormat("__WebAPICommonDataUtility__: Result = {0}", strResult);

            m_log.DebugFormat("__WebAPICommonDataUtility__: Leave {0}.{1}", GetType().Name, MethodBase.GetCurrentMethod().Name);
            return strResult;
        }

        /// <summary>
        /// Unlike the AD handlers, this logs nothing and reports failures as UnknownError ("2").
        /// The fallback fills both Data and Data.users, so the JSON carries an empty users array
        /// rather than null.
        /// </summary>
        public string QueryCALLEDORUsers()
        {
            string strResult = null;
            try
            {
                strResult = m_CommonDataDBUtil.QueryCALLEDORUsers();
            }
            catch (Exception)
            {
                CALLEDORUserListRootObject calledorUserListRootObject = new CALLEDORUserListRootObject();
                calledorUserListRootObject.Data = new CALLEDORUserList();
                calledorUserListRootObject.Data.users = new List<string>();
                calledorUserListRootObject.Meta = CommonDataReturnCodeUtility.CreateMeta(CommonDataGenericError.UnknownError);
                strResult = Newtonsoft.Json.JsonConvert.SerializeObject(calledorUserListRootObject);
            }
            return strResult;
        }


        /// <summary>
        /// Builds the profile from system configuration values rather than the database. Meta is
        /// Success only when every read completes. Any exception, such as a null configuration
        /// value reaching ToLower or IndexOf, leaves Data null and sets ErrorCode "5".
        /// Serialization happens after the finally block, so both paths return JSON.
        /// </summary>
        public string QueryCALLEDORProfile()
        {
            m_log.DebugFormat("QueryCALLEDORProfile: QueryCALLEDORProfile() >>>");
            string strResult = string.Empty;
            // Created outside the try so the catch can still set its Meta and the serialization
            // after finally can use it.
            CALLEDORProfileRootObject calledorProfileRootObject = new CALLEDORProfileRootObject();
            // Created outside the try so the finally block can call ClearResource whether or not
            // loading succeeded.
            SystemConfigurationXmlWrapper systemConfigurationXmlWrapper = new SystemConfigurationXmlWrapper();
            try
            {
                CALLEDORProfileData calledorProfileData = new CALLEDORProfileData();
                systemConfigurationXmlWrapper.LoadFromFile(string.Empty);
                // Only the exact string "1" selects mode 1; any other value, including "true" or "
                // 1", gives 0.
                int nCALLEDORRunningMode = systemConfigurationXmlWrapper.GetValueByParameterName("m_EnableSaaSMode") == "1" ? 1 : 0;
                calledorProfileData.CALLEDORRunningMode = nCALLEDORRunningMode;
                m_log.DebugFormat("QueryTMCMrofile: CALLEDOR running mode = {0}", nCALLEDORRunningMode);

                string strSupportProductList = systemConfigurationXmlWrapper.GetValueByParameterName("m_SupportProductList");
                m_log.DebugFormat("QueryTMCMrofile: Support product ID list = {0}", strSupportProductList);
                // Compared after ToLower, so "ALL" or "All" also mean every product.
                if (strSupportProductList.ToLower() == "all")
                {
                    calledorProfileData.IsSupportAllProduct = true;
                }
                else
                {
                    calledorProfileData.IsSupportAllProduct = false;
                    // IDs are separated by semicolons with empty entries dropped, e.g. "a;;b;"
                    // becomes ["a", "b"].
                    calledorProfileData.SupportProductList = strSupportProductList.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                }

                // IndexOf tests for a substring, so the flag turns false whenever those characters
                // appear anywhere in the hide list text, not only as a whole entry.
                if (systemConfigurationXmlWrapper.GetValueByParameterName("m_MenuIdHideList").IndexOf("6500") >= 0)
                {
                    calledorProfileData.IsMDREnable = false;
                }
                else
                {
                    calledorProfileData.IsMDREnable = true;
                }

                calledorProfileRootObject.Data = calledorProfileData;
                calledorProfileRootObject.Meta = CommonDataReturnCodeUtility.CreateMeta(CommonDataGenericError.Success);
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("QueryCALLEDORProfile: Exception = {0}", ex.ToString());
                calledorProfileRootObject.Meta = CommonDataReturnCodeUtility.CreateMeta(CommonDataGenericError.SystemInternalException);
            }
            finally
            {
                if(systemConfigurationXmlWrapper != null)
                {
                    systemConfigurationXmlWrapper.ClearResource();
                }
            }

            strResult = Newtonsoft.Json.JsonConvert.SerializeObject(calledorProfileRootObject);
            m_log.DebugFormat("QueryCALLEDORProfile: result = {0}", strResult);
            m_log.DebugFormat("QueryCALLEDORProfile: QueryCALLEDORProfile() <<<");
            return strResult;
        }

        /// <summary>
        /// Pass-through with no try or logging, so exceptions from the helper reach the caller.
        /// </summary>
        public string QueryCALLEDORVersion()
        {
            return m_CommonDataDBUtil.QueryCALLEDORVersionEx();
        }

        /// <summary>
        /// Also a pass-through: the user GUID goes to the helper as given, and any exception
        /// propagates.
        /// </summary>
        public string QueryEndpointAgentInstallationInfo(string strUserGuid)
        {
            return m_CommonDataDBUtil.QueryEndpointAgentInstallationInfo(strUserGuid);
        }

        /// <summary>
        /// Parses and vets a statistics request, returning null when it is rejected. Null comes
        /// back for unparsable JSON, for data that is not a JSON object, and for an unknown type.
        /// It also comes back for data that cannot convert to the type's model. When the parsed
        /// request has an empty type or null data, the checks are skipped and the request is
        /// returned as parsed.
        /// </summary>
        private BIFRequest CheckAndGetBIFParameters(string strParam)
        {
            m_log.DebugFormat("CheckBIFParameters: CheckBIFParameters() >>>");
            BIFRequest bifRequest = null;
            try
            {
                // With data declared as object, Newtonsoft keeps a nested JSON object as a
                // JObject, which is what lets the as-cast below succeed; a JSON array becomes a
                // JArray and the cast yields null.
                bifRequest = JsonConvert.DeserializeObject<BIFRequest>(strParam);

                if(bifRequest != null && !string.IsNullOrEmpty(bifRequest.type) && bifRequest.data != null)
                {
                    JObject jObj = bifRequest.data as JObject;
                    if (jObj == null)
                    {
                        return null;
                    }

                    if(bifRequest.type == BIF_Type.inventory.ToString())
                    {
                        BIFInventory bifInventory = jObj.ToObject<BIFInventory>();
                        // Rejection here needs all three conditions: resource or view is empty,
                        // resource is neither Endpoint nor User, and view matches none of the
                        // three view names. Traced: resource "" with view "" is rejected. Resource
                        // "User" with view "" is kept. Resource "Foo" with view "Bar" is kept
                        // because neither is empty.
                        if (string.IsNullOrEmpty(bifInventory.resource) || string.IsNullOrEmpty(bifInventory.view))
                        {
                            if((bifInventory.resource != BIF_Inventory_Resource_Type.Endpoint.ToString()) && (bifInventory.resource != BIF_Inventory_Resource_Type.User.ToString()))
                            {
                                if((bifInventory.view != BIF_Inventory_View_Type.DetailView.ToString()) && (bifInventory.view != BIF_Inventory_View_Type.OverView.ToString()) && (bifInventory.view != BIF_Inventory_View_Type.ThreatView.ToString()))
                                {
                                    bifRequest = null;
                                }
                            }
                        }
                    }
                    else if (bifRequest.type == BIF_Type.menu.ToString())
                    {
                        // The converted object is not kept. The conversion matters only because it
                        // throws when the data cannot map to BIFMenu, such as a non-numeric ID,
                        // and the catch then returns null.
                        BIFMenu bifMenu = jObj.ToObject<BIFMenu>();
                    }
                    else if (bifRequest.type == BIF_Type.widget.ToString())
                    {
                        // Same shape check for widget data; a widgetList that cannot map to
                        // List<string>, such as a JSON object, makes ToObject throw.
                        BIFWidget bifWidget = jObj.ToObject<BIFWidget>();
                    }
                    else
                    {
                        // Any type string other than the three BIF_Type names is rejected.
                        bifRequest = null;
                    }
                }
            }
            catch (Exception e)
            {
                // Malformed JSON and any ToObject conversion error end here, so callers receive
                // null rather than an exception.
                m_log.ErrorFormat("CheckBIFParameters: Invalid parameters. Exception = {0}", e.ToString());
                bifRequest = null;
            }

            if (bifRequest != null)
            {
                m_log.DebugFormat("CheckBIFParameters: The parameters is valid.");
            }

            m_log.DebugFormat("CheckBIFParameters: CheckBIFParameters() <<<");
            return bifRequest;
        }

        /// <summary>
        /// Records one usage-statistics event for the given user and returns a BIFResponse that
        /// carries only Meta. Rejected input gives ErrorCode "6" and an insert returning false
        /// gives "2". An exception gives "5", and success gives "0".
        /// </summary>
        public string UpdateStatisticsData(string strParam, string strUserGuid)
        {
            m_log.DebugFormat("__WebAPICommonDataUtility__: Enter {0}.{1}", GetType().Name, MethodBase.GetCurrentMethod().Name);
            m_log.DebugFormat("UpdateStatisticsData: input param={0}, user guid={1}", strParam, strUserGuid);

            BIFResponse bifResponse = new BIFResponse();
            string strResult = string.Empty;
            // Stays false when no type branch below matches. So a request that passed
            // CheckAndGetBIFParameters with an empty type but object data is answered with
            // UnknownError.
            bool bRet = false;

            try
            {
                BIFRequest bifReq = CheckAndGetBIFParameters(strParam);
                if (bifReq == null)
                {
                    bifResponse.Meta = CommonDataReturnCodeUtility.CreateMeta(CommonDataGenericError.IncorrectParameter);
                }
                else
                {
                    // Re-reads data as a JObject, which catches a request that
                    // CheckAndGetBIFParameters returned unchecked because its data was null.
                    JObject bifDataObj = bifReq.data as JObject;
                    if (bifDataObj == null)
                    {
                        bifResponse.Meta = CommonDataReturnCodeUtility.CreateMeta(CommonDataGenericError.IncorrectParameter);
                    }
                    else
                    {
                        if (bifReq.type == BIF_Type.inventory.ToString())
                        {
                            BIFInventory bifInventory = bifDataObj.ToObject<BIFInventory>();
                            // view and resource go to the helper as the strings sent, and
                            // isDrillDown is false when the request omits it.
                            bRet = m_CommonDataDBUtil.InsertBIFInventoryInfo(bifInventory.view, bifInventory.resource, bifInventory.isDrillDown, strUserGuid);
                        }
                        else if (bifReq.type == BIF_Type.menu.ToString())
                        {
                            BIFMenu bifMenu = bifDataObj.ToObject<BIFMenu>();
                            // ID is 0 when the menu data omits it, since an int property keeps its
                            // default.
                            bRet = m_CommonDataDBUtil.InsertBIFMenuInfo(bifMenu.ID, strUserGuid);

                        }
                        else if (bifReq.type == BIF_Type.widget.ToString())
                        {
                            BIFWidget bifWidget = bifDataObj.ToObject<BIFWidget>();
                            // widgetList is null if the request omitted it, and is handed to the
                            // helper as is.
                            bRet = m_CommonDataDBUtil.InsertBIFWidgetInfo(bifWidget.widgetList, strUserGuid);
                        }

                        if (bRet)
                        {
                            bifResponse.Meta = CommonDataReturnCodeUtility.CreateMeta(CommonDataGenericError.Success);
                        }
                        else
                        {
                            bifResponse.Meta = CommonDataReturnCodeUtility.CreateMeta(CommonDataGenericError.UnknownError);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Exceptions from the conversions or insert calls are logged and reported as
                // SystemInternalException instead of being thrown.
                m_log.ErrorFormat("UpdateStatisticsData: Exception={0}", ex.ToString());
                bifResponse.Meta = CommonDataReturnCodeUtility.CreateMeta(CommonDataGenericError.SystemInternalException);
            }

            strResult = Newtonsoft.Json.JsonConvert.SerializeObject(bifResponse);
            m_log.DebugFormat("__WebAPICommonDataUtility__: Leave {0}.{1}", GetType().Name, MethodBase.GetCurrentMethod().Name);
            return strResult;
        }
    }
}
