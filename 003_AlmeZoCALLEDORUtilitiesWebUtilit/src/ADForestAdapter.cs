/*
 * Builds AD domain records for the forest reached from the configured server and for every forest
 * reached through that forest's trust relationships. GetAllServersInForest asks
 * GetAllDomainNamesGroupByForest for a map from root domain name to domain names, plus a list of
 * names that could not be read. That method gets the first forest's domains from
 * GetAllDomainsGenerically, which tries up to four lookups in turn and keeps the first non-null
 * collection. When asked to, each lookup also stores the forest's trusts in m_trusts, which the
 * grouping step then walks to list each trusted forest. Unreadable domains are collected as
 * failures instead of stopping the run, and every record reuses the constructor's user and
 * password.
 */
using System;
using CALLEDOR.Utilities.Data.SmallObjectUtils;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using AlmeZo.CALLEDOR.Utilities.DB;
using System.Reflection;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices
{
    /// <summary>
    /// This ADForestAdapter is designed to get all servers in forest.
    /// </summary>
    public class ADForestAdapter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ADForestAdapter"/> class.
        /// </summary>
        /// <param name="adRec">AD record</param>
        public ADForestAdapter(ADConnectInfo adRec)
        {
            // Copies the connection settings only; this overload leaves m_connpool null.
            m_path = adRec.Server;
            m_username = adRec.User;
            m_password = adRec.Password;
        }

        /// <summary>
        /// Filled by the lookup methods only when their isRecordTrust argument is true, and read
        /// afterwards by GetAllDomainNamesGroupByForest. While it is null, no trusted forest is
        /// visited. A value stored by an earlier call on the same instance stays in place if a
        /// later lookup fails before replacing it.
        /// </summary>
        private TrustRelationshipInformationCollection m_trusts = null;
        private IConnectionPool m_connpool;
        private static readonly log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(ADForestAdapter));
        /// <summary>
        /// Server or domain name passed to every DirectoryContext built with credentials;
        /// GetAllDomainNamesGroupByForest swaps it briefly while it visits a trusted forest.
        /// </summary>
        private string m_path = string.Empty;
        /// <summary>
        /// An empty user name switches every lookup to the computer's own domain or current forest,
        /// without explicit credentials.
        /// </summary>
        private string m_username = string.Empty;
        private string m_password = string.Empty;

        public ADForestAdapter(ADConnectInfo adRec, IConnectionPool connPool)
        {
            m_path = adRec.Server;
            m_username = adRec.User;
            m_password = adRec.Password;
            m_connpool = connPool;
        }

        /// <summary>
        /// Get all servers in forest
        /// </summary>
        /// <returns>SmallObjectHeapList&lt;ADDomainRecord&gt; List of domain object</returns>
        public SmallObjectHeapList<ADDomainRecord> GetAllServersInForest()
        {
            SmallObjectHeapList<string> failDomainNames;
            // Same result, with the list of failed domain names thrown away.
            return GetAllServersInForest(out failDomainNames);
        }

        /// <summary>
        /// Without a user name it resolves the computer's domain and the current forest. With one,
        /// it resolves the domain at m_path and then opens the forest by that domain's forest name.
        /// Any exception is logged at debug level and turned into a null return, which callers must
        /// handle.
        /// </summary>
        public Forest GetForest()
        {
            try
            {
                // Get domain instance first so that we could get forest instance.
                var currentDomain = string.IsNullOrEmpty(m_username)
                    ? Domain.GetComputerDomain()
                    : Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, m_path, m_username, m_password));
                return string.IsNullOrEmpty(m_username)
                    ? Forest.GetCurrentForest()
                    : Forest.GetForest(new DirectoryContext(DirectoryContextType.Forest, currentDomain.Forest.Name, m_username, m_password));
            }
            catch (Exception ex)
            {
                m_log.DebugFormat("__{0}__: {1} Get forest!, exception:{2}", GetType().Name, MethodBase.GetCurrentMethod().Name, ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Get all servers in forest
        /// </summary>
        /// <returns>SmallObjectHeapList&lt;ADDomainRecord&gt; List of domain object</returns>
        public SmallObjectHeapList<ADDomainRecord> GetAllServersInForest(out SmallObjectHeapList<string> failDomainNames)
        {
            var serverList = new SmallObjectHeapList<ADDomainRecord>();
            var domain2Children = GetAllDomainNamesGroupByForest();
            var rootDomain2ChildrenDict = domain2Children.Item1;
            // Names here were unreachable or failed to list; none of them get a record.
            failDomainNames = domain2Children.Item2;

            // Example: a.com with child b.a.com and a trust to x.com whose forest also holds
            // y.x.com maps to {a.com: [a.com, b.a.com], x.com: [x.com, y.x.com]}. That yields four
            // records, each carrying the root of its own forest.
            foreach (var rootDomain in rootDomain2ChildrenDict.Keys)
            {
                var childDomains = rootDomain2ChildrenDict[rootDomain];
                if (childDomains.Count > 0)
                {
                    foreach (var dn in childDomains)
                    {
                        serverList.Add(GetAdRecord(dn, rootDomain));
                    }
                }
                else
                {
                    // Any record built here uses m_path, which names the configured server.
                    serverList.Add(GetAdRecord(m_path));
                }
            }
            return serverList;
        }

        /// <summary>
        /// Used when a root has no listed domains, so the path stands in as its own root domain.
        /// </summary>
        private ADDomainRecord GetAdRecord(string path)
        {
            return new ADDomainRecord { Server = path, User = m_username, Password = m_password, RootDomain = path };
        }

        private ADDomainRecord GetAdRecord(string path, string rootDomain)
        {
            return new ADDomainRecord
            {
                Server = path,
                User = m_username,
                Password = m_password,
                RootDomain = rootDomain
            };
        }

        /// <summary>
        /// Returns a tuple: Item1 maps each forest's root domain name to the domain names found in
        /// that forest, and Item2 lists the names that failed. Because the outer catch only logs, a
        /// failure part-way still returns whatever was gathered up to that point.
        /// </summary>
        private Tuple<SmallObjectHeapDictionary<string, SmallObjectHeapList<string>>, SmallObjectHeapList<string>>
        GetAllDomainNamesGroupByForest()
        {
            m_log.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            var rootDomain2ChildrenDict = new SmallObjectHeapDictionary<string, SmallObjectHeapList<string>>();
            var failDomainNames = new SmallObjectHeapList<string>();
            var recordDomains = new SmallObjectHeapList<string>();
            try
            {
                // Passing true lets the chosen lookup store the forest's trusts in m_trusts for
                // the loop further down.
                var allDomains = GetAllDomainsGenerically(true);
                // If every lookup strategy failed, the configured server itself is reported as
                // failed.
                if (allDomains == null && !failDomainNames.Contains(m_path))
                {
                    failDomainNames.Add(m_path);
                }
                var domainNames = new SmallObjectHeapList<string>();
                string rootDomain = null;
                // The cast with ?? lets a null collection be walked as an empty one.
                foreach (Domain domain in (System.Collections.IEnumerable)allDomains ?? new Domain[0])
                {
                    try
                    {
                        // Reading DomainMode queries the domain, so a domain that cannot be
                        // reached throws here and goes to failDomainNames instead of domainNames.
                        var domainMode = domain.DomainMode;
                        if (!domainNames.Contains(domain.Name))
                        {
                            domainNames.Add(domain.Name);
                            // The root name is taken from the first readable domain; every domain
                            // in one collection belongs to the same forest.
                            rootDomain = rootDomain ?? domain.Forest.RootDomain.Name;
                        }
                    }
                    catch (Exception e)
                    {
                        if (!failDomainNames.Contains(domain.Name))
                        {
                            failDomainNames.Add(domain.Name);
                        }
                        m_log.DebugFormat("__AD__:  This domain:{0} is disconnect or disabeld now", domain.Name);
                        m_log.DebugFormat("__AD__:  Error Msg {0}", e.ToString());
                        //skip disconnect or disabeled domain
                        continue;
                    }
                }
                if (!string.IsNullOrEmpty(rootDomain) && domainNames.Count > 0)
                {
                    rootDomain2ChildrenDict.Add(rootDomain, domainNames);
                    // recordDomains holds a copy of every name already placed, so trust targets
                    // inside this forest are skipped and no domain is listed twice.
                    recordDomains = domainNames.ToSmallObjectHeapList();
                }
                // Walks the trusts stored by the first lookup; the nested lookups below pass
                // false, so they never replace this collection.
                foreach (TrustRelationshipInformation trust in (System.Collections.IEnumerable)m_trusts ?? new TrustRelationshipInformation[0])
                {
                    rootDomain = trust.TargetName;
                    //if we haven't recorded the trusted domain, add it and all its child domains to the dictionary
                    if (!recordDomains.Contains(rootDomain))
                    {
                        // Reuses the list already stored for this root if there is one, otherwise
                        // starts a new one.
                        if (!rootDomain2ChildrenDict.TryGetValue(rootDomain, out domainNames))
                        {
                            domainNames = new SmallObjectHeapList<string>();
                        }
                        // Adding the target first keeps the list non-empty. If its forest cannot
                        // be listed, the map still holds {x.com: [x.com]}, so a record is produced
                        // for it while x.com is also reported as failed.
                        domainNames.Add(rootDomain);
                        recordDomains.Add(rootDomain);
                        // Points the adapter at the trusted forest's root so that the next lookup
                        // enumerates that forest. The field is restored afterwards, so later calls
                        // on this instance start from the configured server.
                        var configuredPath = m_path;
                        m_path = rootDomain;
                        try
                        {
                            // Passing false keeps m_trusts from being replaced while it is still being
                            // enumerated by the surrounding loop. Without a user name the trusted
                            // forest is resolved by name with the current credentials.
                            allDomains = string.IsNullOrEmpty(m_username)
                                ? Forest.GetForest(new DirectoryContext(DirectoryContextType.Forest, rootDomain)).Domains
                                : GetAllDomainsGenerically(false);
                        }
                        catch (Exception e)
                        {
                            allDomains = null;
                            m_log.DebugFormat("__AD__:  Get domains of trusted forest {0} failed, ex: {1}", rootDomain, e.ToString());
                        }
                        // Restored whether or not the lookup above threw, because the catch has
                        // already handled the exception.
                        m_path = configuredPath;
                        if (allDomains == null && !failDomainNames.Contains(rootDomain))
                        {
                            failDomainNames.Add(rootDomain);
                        }
                        foreach (Domain domain in (System.Collections.IEnumerable)allDomains ?? new Domain[0])
                        {
                            // Starts empty, so a domain whose Name itself throws is recorded in
                            // the failure list as an empty string.
                            string checkedName = string.Empty;
                            try
                            {
                                checkedName = domain.Name;
                                var domainMode = domain.DomainMode;
                                // The target root, already recorded above, is skipped here even
                                // though its forest's Domains collection includes it.
                                if (!recordDomains.Contains(checkedName))
                                {
                                    domainNames.Add(checkedName);
                                    recordDomains.Add(checkedName);
                                }
                            }
                            catch (Exception)
                            {
                                if (!failDomainNames.Contains(checkedName))
                                {
                                    failDomainNames.Add(checkedName);
                                }
                                m_log.DebugFormat("__AD__:  This domain:{0} from trusted forest  is disconnect or disabeld now", checkedName);
                                //skip disconnect or disabeled domain
                                continue;
                            }
                        }
                        // TargetName may be empty; such a trust is never stored as a key.
                        if (!string.IsNullOrEmpty(rootDomain) && domainNames.Count > 0)
                        {
                            if (rootDomain2ChildrenDict.ContainsKey(rootDomain))
                            {
                                rootDomain2ChildrenDict[rootDomain] = domainNames;
                            }
                            else
                            {
                                rootDomain2ChildrenDict.Add(rootDomain, domainNames);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Logs and falls through, so the tuple still returns the map and failures
                // collected up to the point of the exception.
                m_log.DebugFormat("__AD__:  Get domain names failed, ex: {0}", e.ToString());
            }
            m_log.DebugFormat("__{0}__: {1}: End Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            return Tuple.Create(rootDomain2ChildrenDict, failDomainNames);
        }

        /// <summary>
        /// Tries up to four strategies in order, stopping at the first that returns a collection:
        /// forest via GetForest, forest opened with a Forest context, forest opened with a
        /// DirectoryServer context, then climbing from a single domain. Each strategy returns null
        /// on failure, so null here means all of them failed. isRecordTrust is passed to whichever
        /// strategy runs.
        /// </summary>
        private DomainCollection GetAllDomainsGenerically(bool isRecordTrust)
        {
            m_log.Warn("__AD__: Try to get all domains by domain and forest");
            DomainCollection allDomains = GetAllDomainsByDomainAndForest(isRecordTrust);
            if (allDomains == null)
            {
                m_log.WarnFormat("__AD__: Try to get all domains by forest, DirectoryContextType: {0}", DirectoryContextType.Forest);
                allDomains = GetAllDomainsByForest(DirectoryContextType.Forest, isRecordTrust);
            }
            if (allDomains == null)
            {
                m_log.WarnFormat("__AD__: Try to get all domains by forest, DirectoryContextType: {0}", DirectoryContextType.DirectoryServer);
                allDomains = GetAllDomainsByForest(DirectoryContextType.DirectoryServer, isRecordTrust);
            }
            if (allDomains == null)
            {
                m_log.WarnFormat("__AD__: Try to get all domains by one domain, DirectoryContextType: {0}", DirectoryContextType.Domain);
                allDomains = GetAllDomainsByOneDomain(DirectoryContextType.Domain, isRecordTrust);
            }
            if (allDomains != null)
            {
                m_log.WarnFormat("__AD__: Domain count in forest: {0}", allDomains.Count);
            }
            return allDomains;
        }

        /// <summary>
        /// If GetForest returns null, reading forest.Domains throws. The outer catch then returns
        /// null and the next strategy runs.
        /// </summary>
        private DomainCollection GetAllDomainsByDomainAndForest(bool isRecordTrust)
        {
            try
            {
                var forest = GetForest();
                if (isRecordTrust)
                {
                    try
                    {
                        // A failure to read trusts is only logged; the domain list is still
                        // returned.
                        m_trusts = forest.GetAllTrustRelationships();
                    }
                    catch (Exception e)
                    {
                        m_log.ErrorFormat("__AD__: Get all trusted relationships failed, ex: {0}", e.ToString());
                    }
                }
                m_log.Debug("__AD__: Get domains by domain and forest succeeded");
                return forest.Domains;
            }
            catch (Exception e)
            {
                m_log.DebugFormat("__AD__: Get domains by domain and forest failed, ex: {0}", e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Without a user name the type argument plays no part and the current forest is used. With
        /// one, m_path is read as a forest name or as a directory server, depending on the type.
        /// </summary>
        private DomainCollection GetAllDomainsByForest(DirectoryContextType type, bool isRecordTrust)
        {
            try
            {
                var forest = string.IsNullOrEmpty(m_username)
                    ? Forest.GetCurrentForest()
                    : Forest.GetForest(new DirectoryContext(type, m_path, m_username, m_password));
                if (isRecordTrust)
                {
                    try
                    {
                        m_trusts = forest.GetAllTrustRelationships();
                    }
                    catch (Exception e)
                    {
                        m_log.ErrorFormat("__AD__: Get all trusted relationships failed, ex: {0}", e.ToString());
                    }
                }
                var allDomains = forest.Domains;
                m_log.DebugFormat("__AD__: Get domains by forest succeeded, type: {0}", type.ToString());
                return allDomains;
            }
            catch (Exception e)
            {
                m_log.DebugFormat("__AD__: Get domains by forest failed, type: {0}, ex: {1}", type.ToString(), e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Climbs Parent links to the top domain of the tree before reading its forest's domains
        /// and, if asked, its trusts. Without a user name it starts from the computer's domain.
        /// </summary>
        private DomainCollection GetAllDomainsByOneDomain(DirectoryContextType type, bool isRecordTrust)
        {
            try
            {
                var domain = string.IsNullOrEmpty(m_username)
                    ? Domain.GetComputerDomain()
                    : Domain.GetDomain(new DirectoryContext(type, m_path, m_username, m_password));
                while (domain.Parent != null)
                {
                    domain = domain.Parent;
                }
                if (isRecordTrust)
                {
                    try
                    {
                        m_trusts = domain.Forest.GetAllTrustRelationships();
                    }
                    catch (Exception e)
                    {
                        m_log.ErrorFormat("__AD__: Get all trusted relationships failed, ex: {0}", e.ToString());
                    }
                }
                var allDomains = domain.Forest.Domains;
                m_log.DebugFormat("__AD__: Get domains by one specific domain succeeded, type: {0}", type.ToString());
                return allDomains;
            }
            catch (Exception e)
            {
                m_log.DebugFormat("__AD__: Get domains by one specific domain failed, type: {0}, ex: {1}", type.ToString(), e.ToString());
                return null;
            }
        }
    }
}
