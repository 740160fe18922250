/*
 * Reads an Active Directory forest through the Global Catalog by binding a DirectoryEntry with the
 * GC scheme, checking credentials against that one entry, and building site and OU/computer
 * listings from directory searches. InializeDirectoryInstance must run first, because it fills the
 * shared entry, path and credential fields the other methods use. GetAllSites searches site
 * objects and expands their subnet back-links into records with hex start and end addresses.
 * QueryOUAndMachine runs five searches, starting with one for domainDNS objects so that each
 * domain found becomes a root record, and merges all results into one sorted dictionary.
 */
using System;
using CALLEDOR.Utilities.Data.SmallObjectUtils;
using System.Collections.Generic;
using System.Reflection;
using System.DirectoryServices;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices.Enum;
using System.Security.AccessControl;
using log4net;
using System.Security.Principal;
using System.Collections;
using System.Net;
using System.Linq;
using System.Security.Cryptography;
using System.IO;


namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices
{
    /// <summary>
    /// Global Catalog variant of ADServerWrapper; it takes root records from search results and
    /// checks credentials only against its own entry.
    /// </summary>
    class GlobalCatalog : ADServerWrapper
    {
        internal GlobalCatalog(string strOuPath, string strUsername, string strPassword, ADServiceConnectType adConnectType) : base(strOuPath, strUsername, strPassword, adConnectType)
        {
        }
        /// <summary>
        /// Callback for the domainDNS search that turns one result into a root record. It returns
        /// null, after logging the adspath, when the result carries two or fewer properties, and
        /// also returns null when reading the result throws.
        /// </summary>
        protected ADOuComputerRecord GetRootRecord(SearchResult result)
        {
            try
            {
                if (result.Properties.Count > 2)
                {
                    string path = result.Properties["distinguishedname"][0].ToString();
                    // Keeps only the DC= components of the distinguished name and joins them with
                    // dots, so OU=Sales,DC=corp,DC=local becomes corp.local; this value fills both
                    // name and fullDomain.
                    string fulldomain = string.Join(".", path.Split(',').Where((s) => s.StartsWith("DC")).Select((s) => s.Replace("DC=", "")));
                    ADOuComputerRecord displayRecord = new ADOuComputerRecord()
                    {
                        guid = new Guid((byte[])result.Properties["objectguid"][0]).ToString(),
                        parentGuid = new Guid("00000000000000000000000000000000").ToString(),
                        name = fulldomain,
                        type = "1",
                        dn = result.Properties["distinguishedname"][0].ToString(),
                        domainName = "NULL",
                        fullDomain = fulldomain,
                    };
                    return displayRecord;
                }
                else
                {
                    m_log.InfoFormat("__AD__: Warn ={0}  ", result.Properties["adspath"][0].ToString());
                    return null;
                }
            }
            catch(Exception ex)
            {
                // Errors are logged at info level and swallowed, and the method then falls through
                // to return null.
                m_log.InfoFormat("__AD__: Error ={0}  ", ex.ToString());
            }
            return null;
            
        }

        protected override void InializeDirectoryInstance(string strOuPath, string strUsername, string strPassword, ADServiceConnectType adConnectType)
        {
            m_log.DebugFormat("__AD__: Enter ADViaGlobalCatalog.InializeDirectoryInstance >>> adConnectType = {0}", (int)adConnectType);
            try
            {
                // The entry is created from the value RetrieveServerAddr returns, and the GC
                // prefix is added to m_strADPath only afterwards; no display name is derived here,
                // because root names come from search results in GetRootRecord.
                m_strADPath = RetrieveServerAddr(strOuPath);

                m_ADEntryObject = DirectoryEntryFactory.GetDirectoryEntryInstance(m_strADPath, strUsername, strPassword, adConnectType, "");

                m_strUsername = strUsername;
                m_strPassword = strPassword;

                m_strADPath = AdStringDefinition.STR_GC_PREFIX + m_strADPath;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("__AD__: << OU path: {0}, Username: {1}, Exception: {2}.", strOuPath, strUsername, ex.ToString());
                throw;
            }
        }

        protected override bool IsAuthenticatedADServer()
        {
            bool isSslEnabled = (ADConnectType & ADServiceConnectType.AD_CONNECT_TYPE_SSL) == ADServiceConnectType.AD_CONNECT_TYPE_SSL;
            try
            {
                // Binds only the entry created at initialisation rather than each forest server.
                // Reading Name forces DirectoryEntry's lazy bind, and any exception,
                // directory-specific or not, is logged with the SSL flag and reported as false.
                string strDomainName = m_ADEntryObject.Name;
                m_log.DebugFormat("__AD__: Check AD server is authenticate. Result = OK, Path = {0}, Domain Name = {1}", m_ADEntryObject.Path, strDomainName);
                return true;
            }
            catch (DirectoryServicesCOMException dsex)
            {
                m_log.ErrorFormat("__AD__: Check AD server (GC) is authenticate. Result = failed, Path = {0}, IsSslEnabled = {1}, ex:{2}", m_ADEntryObject.Path, isSslEnabled, dsex.ToString());
                return false;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("__AD__: Check AD server (GC) is authenticate. Result = failed, Path = {0}, IsSslEnabled = {1}, ex:{2}", m_ADEntryObject.Path, isSslEnabled, ex.ToString());
                return false;
            }
        }

        protected override string RemoveLdapPrefixIfNecessary(string path)
        {
            if (path.StartsWith("GC"))
            {
                return path.Replace("GC:", "").Replace("/", "");
            }

            return path;
        }

        public override SmallObjectHeapList<ADSiteRecord> GetAllSites(ADConnectInfo adSetting)
        {
            m_log.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            SmallObjectHeapList<ADSiteRecord> siteList = new SmallObjectHeapList<ADSiteRecord>();
            try
            {
                // siteobjectbl is the site's back-link list, holding one distinguished name per
                // subnet linked to the site; the first CN of each is taken as the subnet name.
                string[] properites = new string[] { "objectguid", "name", "siteobjectbl" };
                var results = QueryADbyFilterObj("(&(objectClass=site))", properites);
                foreach(SearchResult res in results)
                {
                    string guid = new Guid((byte[])res.Properties["objectguid"][0]).ToString();
                    string name = res.Properties["name"][0].ToString();
                    // Produces one record per back-linked subnet.
                    for (int i = 0, loopTo = res.Properties["siteobjectbl"].Count; i < loopTo; i++)
                    {
                        ADSiteRecord r = new ADSiteRecord();
                        r.siteID = guid;
                        r.siteName = name;
                        r.subnet = GetFirstCNFromDN(res.Properties["siteobjectbl"][i].ToString());
                        var _SubnetRecognize = r.subnet.Split('/');
                        if (_SubnetRecognize.Length == 2)
                        {
                            IPv6Subnet ipsubnet = GetIPv6Subnet(IPAddress.Parse(_SubnetRecognize[0]), Convert.ToInt32(_SubnetRecognize[1]));
                            r.subnetIPv6Start = BitConverter.ToString(ipsubnet.SubnetStartIP.GetAddressBytes()).Replace("-", string.Empty);
                            r.subnetIPv6End = BitConverter.ToString(ipsubnet.SubnetEndIP.GetAddressBytes()).Replace("-", string.Empty);
                            siteList.Add(r);
                        }
                    } 
                }             
            }
            catch (Exception ex)
            {
                // Any failure ends the scan; it is logged as an error and the records collected so
                // far are returned.
                m_log.ErrorFormat("__{0}__: {1} Get domain site failed!, exception:{2}", GetType().Name, MethodBase.GetCurrentMethod().Name, ex.ToString());
            }
            m_log.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            return siteList;
        }

        public override SmallObjectHeapSortedDictionary<string, ADOuComputerRecord> QueryOUAndMachine()
        {
            // Starts empty, because roots come from the domainDNS search below rather than from a
            // prebuilt record.
            IEnumerable<KeyValuePair<string, ADOuComputerRecord>> adInfo = new SmallObjectHeapSortedDictionary<string, ADOuComputerRecord>();

            // Requested by every search, including objectCategory and objectClass; computers also
            // add lastLogonTimestamp.
            string[] properties = new string[] { "objectguid", "name", "distinguishedname", "objectCategory", "objectClass" };
            // The domainDNS search is listed first so root records lead the merged sequence.
            List<OuAndMachinePropertiesModel> getRecordFuncModelList = new List<OuAndMachinePropertiesModel>()
            {
                new OuAndMachinePropertiesModel("(&(objectClass=domainDNS))", GetRootRecord, properties)
            };

            getRecordFuncModelList.Add(new OuAndMachinePropertiesModel("(&(objectCategory=computer))", GetComputerRecord, new List<string>(properties) { "lastLogonTimestamp" }));
            // Organizational units are matched by objectClass here, while the other searches
            // filter on objectCategory.
            getRecordFuncModelList.Add(new OuAndMachinePropertiesModel("(&(objectClass=organizationalUnit))", GetFolderRecord, properties));
            getRecordFuncModelList.Add(new OuAndMachinePropertiesModel("(&(objectCategory=container))", GetFolderRecord, properties));
            getRecordFuncModelList.Add(new OuAndMachinePropertiesModel("(&(objectCategory=builtinDomain))", GetFolderRecord, properties));

            foreach (OuAndMachinePropertiesModel model in getRecordFuncModelList)
            {
                var dict = QueryAndParserDataFromAD(model.Properties, model.Filter, model.GetRecordFunc);
                // Concat only chains the sequences; they are combined when the loop below
                // enumerates adInfo.
                adInfo = adInfo.Concat(dict);
            }

            // Copies the chained results into one sorted dictionary in search order.
            SmallObjectHeapSortedDictionary<string, ADOuComputerRecord> list = new SmallObjectHeapSortedDictionary<string, ADOuComputerRecord>();
            foreach (KeyValuePair<string, ADOuComputerRecord> item in adInfo)
            {
                list.Add(item.Key, item.Value);
            }

            return list;
        }
    }
}
