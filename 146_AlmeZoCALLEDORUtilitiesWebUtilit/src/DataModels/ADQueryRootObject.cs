/*
 * Defines the plain classes that the common-data handlers serialize to or from JSON with
 * Newtonsoft. Most responses pair a Data payload with a GeneralMeta. Property names appear in the
 * JSON exactly as written, since no attributes rename them. The BIF classes model the statistics
 * request, whose data is first held as a loose object and later converted to the model chosen by
 * its type.
 */
using System;
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPICommonDataUtility.DataModels
{
    public class GeneralMeta
    {
        /// <summary>
        /// In the shown handlers these values come from CreateMeta: Result is "1" or "0" as a
        /// string, and ErrorCode is a number written as text.
        /// </summary>
        public string Result { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMsg { get; set; }
    }

    public class CommonDataResponse
    {
        public string GUID { get; set; }
        public string DOMAIN { get; set; }
        public string NAME { get; set; }
    }

    public class SearchResult
    {
        public string NAME { get; set; }
        public string DOMAIN { get; set; }
        public string OBJECTGUID { get; set; }
        public string TYPE { get; set; }
    }

    
    public class ADQueryRootObject
    {
        public List<CommonDataResponse> Data { get; set; }
        public GeneralMeta Meta { get; set; }

    }

    public class ListRootObject
    {
        /// <summary>
        /// Serialized under the key SearchResult rather than Data, unlike the other envelopes.
        /// </summary>
        public List<SearchResult>SearchResult { get; set; }
        public GeneralMeta Meta{get; set; }
    }

    public class CALLEDORUserList
    {
        public List<string> users { get; set; }
    }

    public class CALLEDORUserListRootObject
    {
        public CALLEDORUserList Data { get; set; }
        public GeneralMeta Meta { get; set; }
    }

    public class CALLEDORVersionData
    {
        public string Version { get; set; }
        public string BuildNumber { get; set; }
        public string ServicePack { get; set; }
        public string HotFix { get; set; }
        public string CurrentSaaSToolVersion { get; set; }
    }

    public class CALLEDORProfileRootObject
    {
        public CALLEDORProfileData Data { get; set; }
        public GeneralMeta Meta { get; set; }
    }

    public class CALLEDORVersionRootObject
    {
        public CALLEDORVersionData Data { get; set; }
        public GeneralMeta Meta { get; set; }
    }

    public class TMCMADStatusRootObject
    {
        /// <summary>
        /// Null when QueryADStatus fails, so the JSON then carries "Data": null.
        /// </summary>
        public ADStatus Data { get; set; }
        public GeneralMeta Meta { get; set; }
    }

    public class ADStatus
    {
        public bool IsEnable { get; set; }
        public int ADForestsCount { get; set; }
    }

    /// <summary>
    /// CALLEDORRunningMode is only ever 1 or 0. SupportProductList is null when IsSupportAllProduct
    /// is true.
    /// </summary>
    public class CALLEDORProfileData
    {
        public int CALLEDORRunningMode { get; set; }
        public bool IsMDREnable { get; set; }
        public bool IsSupportAllProduct { get; set; }
        public string[] SupportProductList { get; set; }
    }

    public class BIFRequest
    {
        public string type{ get; set; }
        /// <summary>
        /// Typed as object so Newtonsoft keeps nested JSON as a JObject. Callers cast it and
        /// convert it to BIFInventory, BIFMenu or BIFWidget according to type.
        /// </summary>
        public object data { get; set; }
    }

    public class BIFWidget
    {
        public List<string>widgetList { get; set; }
    }

    public class BIFInventory
    {
        public string view{ get; set; }
        public string resource{ get; set; }
        public bool isDrillDown{ get; set; }
    }

    public class BIFResponse
    {
        public GeneralMeta Meta { get; set; }
    }

    public class BIFMenu
    {
        public int ID { get; set; }
    }

    public class EndpointAgentInstallRoot
    {
        public SrvList Data { get; set; }
        public GeneralMeta Meta { get; set; }
        public class SrvList
        {
            /// <summary>
            /// A public field rather than a property; Newtonsoft serializes public fields as well.
            /// </summary>
            public List<ServerInfo> ServerList;
        }
        public class ServerInfo
        {
            public string ServerID { get; set; }
            public string DisplayName { get; set; }
            public string ProductID { get; set; }
            public string ProductName { get; set; }
            public string ProductVersion { get; set; }
            public string IsSaaS { get; set; }
        }

    }
}
