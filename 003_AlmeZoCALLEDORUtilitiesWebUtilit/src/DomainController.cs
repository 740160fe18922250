/*
 * Reads an Active Directory domain over LDAP by binding a DirectoryEntry to the configured server,
 * deriving a display name for it, and building site, subnet and OU/computer listings on that
 * binding. InializeDirectoryInstance must run first, because it fills the shared fields that every
 * other method reads: m_ADEntryObject, m_strADPath, m_strADName and the stored credentials.
 * IsAuthenticatedADServer gets the forest's servers through GetDomains and tries to bind to each
 * one with the stored credentials. GetAllSites walks the forest's sites and subnets, turning each
 * CIDR subnet into hex start and end addresses, and QueryOUAndMachine merges a root record with
 * four category searches into one sorted dictionary.
 */
using System;
using CALLEDOR.Utilities.Data.SmallObjectUtils;
using System.Collections.Generic;
using System.Reflection;
using System.DirectoryServices;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices.Enum;
using System.Net;
using System.Linq;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices
{
    /// <summary>
    /// Domain-controller variant of ADServerWrapper that overrides binding, the authentication
    /// check, prefix stripping, site listing and the OU/computer query.
    /// </summary>
    public class DomainController : ADServerWrapper
    {
        internal DomainController(string strOuPath, string strUsername, string strPassword, ADServiceConnectType adConnectType) : base(strOuPath, strUsername, strPassword, adConnectType)
        {
        }

        /// <summary>
        /// Builds the top node of the OU tree from the entry bound in InializeDirectoryInstance, so
        /// it needs that binding first; name and fullDomain both take m_strADName, and domainName
        /// holds the literal text NULL rather than a null reference.
        /// </summary>
        protected ADOuComputerRecord GetRootRecord()
        {
            ADOuComputerRecord displayRecord = new ADOuComputerRecord()
            {
                guid = m_ADEntryObject.Guid.ToString(),
                parentGuid = m_guidParent.ToString(),
                name = m_strADName,
                type = "1",
                dn = m_ADEntryObject.Properties["distinguishedName"].Value.ToString(),
                domainName = "NULL",
                fullDomain = m_strADName,
            };
            return displayRecord;
        }

        protected override void InializeDirectoryInstance(string strOuPath, string strUsername, string strPassword, ADServiceConnectType adConnectType)
        {
            m_log.DebugFormat("__AD__: Enter ADViaLDAP.InializeDirectoryInstance >>> adConnectType = {0}", (int)adConnectType);
            try
            {
                // The entry is created from the value RetrieveServerAddr returns, and the LDAP
                // prefix is added to m_strADPath only afterwards, so reordering these steps would
                // hand the factory a prefixed path.
                m_strADPath = RetrieveServerAddr(strOuPath);

                m_ADEntryObject = DirectoryEntryFactory.GetDirectoryEntryInstance(m_strADPath, strUsername, strPassword, adConnectType, "");

                // Credentials are stored only after the factory call returns, so a failed bind
                // leaves them unchanged; IsAuthenticatedADServer and GetDomains reuse them for
                // every later connection.
                m_strUsername = strUsername;
                m_strPassword = strPassword;

                m_strADPath = AdStringDefinition.STR_LDAP_PREFIX + m_strADPath;
                // For an OU path the display name is the entry's Name with the OU prefix cut off
                // the front; otherwise each DC prefix is removed from distinguishedName and commas
                // become dots, giving the dotted domain name that GetDomains later uses as the
                // forest server.
                m_strADName = m_ADEntryObject.Path.Contains(AdStringDefinition.STR_OU_PREFIX)
                    ? m_ADEntryObject.Name.Remove(0, AdStringDefinition.STR_OU_PREFIX.Length)
                    : m_ADEntryObject.Properties["distinguishedName"].Value.ToString().Replace(AdStringDefinition.STR_DC_PREFIX, "").Replace(",", ".");

                ADConnectType = adConnectType;
            }
            catch (Exception ex)
            {
                // Logs the failing path and user, then rethrows with the original stack so the
                // caller sees the failure.
                m_log.ErrorFormat("__AD__: << OU path: {0}, Username: {1}, Exception: {2}.", strOuPath, strUsername, ex.ToString());
                throw;
            }
        }

        protected override bool IsAuthenticatedADServer()
        {
            // Starts true and can only turn false, so one unreachable server fails the whole check
            // while the loop still tries and logs every other server; if no servers are found the
            // loop never runs and true is returned.
            bool result = true;

            // Exceptions from the forest query are not caught here and propagate to the caller.
            IEnumerable<ADDomainRecord> domains = GetDomains();

            bool isSslEnabled = (ADConnectType & ADServiceConnectType.AD_CONNECT_TYPE_SSL) == ADServiceConnectType.AD_CONNECT_TYPE_SSL;

            foreach (ADDomainRecord domain in domains)
            {
                DirectoryEntry oEntry = DirectoryEntryFactory.GetDirectoryEntryInstance(domain.Server, m_strUsername, m_strPassword, this.ADConnectType, "");
                try
                {
                    // DirectoryEntry binds lazily, so reading Name is the step that actually
                    // contacts the server and throws on bad credentials or an unreachable host.
                    string strDomainName = oEntry.Name;
                    m_log.DebugFormat("__AD__: Check AD server is authenticate. Result = OK, Path = {0}, Domain Name = {1}", oEntry.Path, strDomainName);
                }
                catch (DirectoryServicesCOMException dsex)
                {
                    m_log.ErrorFormat("__AD__: Check AD server (DC) is authenticate. Result = failed, Path = {0}, IsSslEnabled = {1}, ex:{2}",
                                 oEntry.Path, isSslEnabled, dsex.ToString());

                    result = false;
                }
                catch (Exception ex)
                {
                    m_log.ErrorFormat("__AD__: Check AD server (DC) is authenticate. Result = failed, Path = {0}, IsSslEnabled = {1} ,ex:{2}.",
                                 oEntry.Path, isSslEnabled, ex.ToString());

                    result = false;
                }
                finally
                {
                    // Runs whether or not the bind failed, releasing each per-server entry before
                    // the next one is created.
                    oEntry.Close();
                    oEntry.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Asks the forest named by m_strADName for all of its servers using the stored
        /// credentials. Query errors are logged and rethrown, while a null or empty result is
        /// logged and replaced by an empty list, so callers can enumerate the result without
        /// checking for null.
        /// </summary>
        IEnumerable<ADDomainRecord> GetDomains()
        {
            ADForestAdapter adForestAdapter = new ADForestAdapter(
                new ADConnectInfo
                {
                    Server = m_strADName,
                    Password = m_strPassword,
                    User = m_strUsername
                });

            SmallObjectHeapList<ADDomainRecord> domains;
            try
            {
                domains = adForestAdapter.GetAllServersInForest();
            }
            catch (DirectoryServicesCOMException dsex)
            {
                m_log.ErrorFormat("__AD__: << OU path: {0}, Username: {1}, Exception: {2}.", m_strADPath, m_strUsername, dsex.ToString());
                throw;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("__AD__: Check AD server is authenticate.(DC) Result = failed, Path = {0}, ex:{1}.", m_strADName, ex.ToString());
                throw;
            }

            if (domains == null || domains.Count <= 0)
            {
                m_log.ErrorFormat(@"__AD__: Check AD server is authenticate.(DC) Result = failed, Path = {0}. 
                                    Domains is null or Domain count is 0.", m_strADPath);
                return new List<ADDomainRecord>();
            }
            return domains;
        }

        protected override string RemoveLdapPrefixIfNecessary(string path)
        {
            if (path.StartsWith("LDAP"))
            {
                return path.Replace("LDAP:", "").Replace("/", "");
            }

            return path;
        }

        /// <summary>
        /// Locates the forest with the supplied connection settings rather than the stored ones,
        /// then hands the walk to GetSitesFromSpecificForest.
        /// </summary>
        public override SmallObjectHeapList<ADSiteRecord> GetAllSites(ADConnectInfo adSetting)
        {
            ADForestAdapter adForestAdapter=new ADForestAdapter(adSetting);
             System.DirectoryServices.ActiveDirectory.Forest currentForest = adForestAdapter.GetForest();
            return GetSitesFromSpecificForest(currentForest);
        }

        /// <summary>
        /// Emits one record per subnet of each site, so a site with no subnets produces no record.
        /// </summary>
        private SmallObjectHeapList<ADSiteRecord> GetSitesFromSpecificForest(System.DirectoryServices.ActiveDirectory.Forest forest)
        {
            SmallObjectHeapList<ADSiteRecord> siteList = new SmallObjectHeapList<ADSiteRecord>();
            try
            {
                foreach (System.DirectoryServices.ActiveDirectory.ActiveDirectorySite site in forest.Sites)
                {
                    string guid;
                    var de = site.GetDirectoryEntry();
                    guid = de.Guid.ToString();

                    // get all subnets
                    foreach (System.DirectoryServices.ActiveDirectory.ActiveDirectorySubnet subnet in site.Subnets)
                    {
                        ADSiteRecord r = new ADSiteRecord();
                        r.siteID = guid;
                        r.siteName = site.Name;
                        r.location = site.Location;
                        r.subnet = subnet.Name;

                        string[] buff = subnet.Name.Split('/');
                        if (buff.Length == 2)
                        {
                            IPv6Subnet ipsubnet = GetIPv6Subnet(IPAddress.Parse(buff[0]), Convert.ToInt32(buff[1]));

                            // BitConverter yields dash-separated hex and the dashes are removed,
                            // so address bytes 0A,00,00,00 are stored as 0A000000.
                            r.subnetIPv6Start = BitConverter.ToString(ipsubnet.SubnetStartIP.GetAddressBytes()).Replace("-", string.Empty);
                            r.subnetIPv6End = BitConverter.ToString(ipsubnet.SubnetEndIP.GetAddressBytes()).Replace("-", string.Empty);
                            siteList.Add(r);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as an unparsable subnet, ends the whole walk; the failure is
                // logged at debug level and the records gathered so far are still returned.
                m_log.DebugFormat("__{0}__: {1} Get domain site failed!, exception:{2}", GetType().Name, MethodBase.GetCurrentMethod().Name, ex.ToString());
            }

            return siteList;
        }
        public override SmallObjectHeapSortedDictionary<string, ADOuComputerRecord> QueryOUAndMachine()
        {
            // The root record goes in first, keyed by its DN components joined with commas, with
            // spaces replaced by @.
            ADOuComputerRecord adOuComputerRecord = GetRootRecord();
            IEnumerable<KeyValuePair<string, ADOuComputerRecord>> adInfo = new SmallObjectHeapSortedDictionary<string, ADOuComputerRecord>()
            {
                { string.Join(",",adOuComputerRecord.dnList).Replace(' ', '@'), adOuComputerRecord}
            };

            // Base attributes for every search; the computer search copies them and adds
            // lastLogonTimestamp.
            string[] properties = new string[] { "objectguid", "name", "distinguishedname" };

            List<OuAndMachinePropertiesModel> getRecordFuncModelList = new List<OuAndMachinePropertiesModel> ();

            // Each model pairs an LDAP filter with the callback that turns one search result into
            // a record; together they cover computers, organizational units, generic containers
            // and the built-in domain container.
            getRecordFuncModelList.Add(new OuAndMachinePropertiesModel("(&(objectCategory=computer))", GetComputerRecord, new List<string>(properties) { "lastLogonTimestamp" }));
            getRecordFuncModelList.Add(new OuAndMachinePropertiesModel("(&(objectCategory=organizationalUnit))", GetFolderRecord, properties));
            getRecordFuncModelList.Add(new OuAndMachinePropertiesModel("(&(objectCategory=container))", GetFolderRecord, properties));
            getRecordFuncModelList.Add(new OuAndMachinePropertiesModel("(&(objectCategory=builtinDomain))", GetFolderRecord, properties));

            foreach (OuAndMachinePropertiesModel model in getRecordFuncModelList)
            {
                var dict = QueryAndParserDataFromAD(model.Properties, model.Filter, model.GetRecordFunc);
                // Concat only chains the sequences; nothing is combined until the loop below
                // enumerates adInfo.
                adInfo = adInfo.Concat(dict);
            }

            // Copies the chained sequence into one sorted dictionary in the order root, computers,
            // OUs, containers, built-in domains.
            SmallObjectHeapSortedDictionary<string, ADOuComputerRecord> list = new SmallObjectHeapSortedDictionary<string, ADOuComputerRecord>();
            foreach (KeyValuePair<string, ADOuComputerRecord> item in adInfo)
            {
                list.Add(item.Key, item.Value);
            }

            return list;
        }
    }
}
