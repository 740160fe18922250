/*
 * Abstract base class for Active Directory access. Static factory methods pick a GlobalCatalog or
 * DomainController subclass from the connect-type flags. The base constructor calls the subclass's
 * InializeDirectoryInstance, which fills the shared directory entry, path, name and credential
 * fields. Searches run a DirectorySearcher over m_ADEntryObject. QueryAndParserDataFromAD passes
 * each result through a record-building delegate such as GetFolderRecord or GetComputerRecord and
 * collects the records in a sorted dictionary. Computer records get a NetBIOS domain name from a
 * map that is built lazily from the configuration naming context. The class also computes IPv6
 * subnet ranges and releases its directory objects through Dispose.
 */
using System;
using CALLEDOR.Utilities.Data.SmallObjectUtils;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices;
using System.Text.RegularExpressions;
using System.Linq;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices.Enum;
using System.Net;
using Microsoft.Win32.SafeHandles;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices
{
  public abstract class ADServerWrapper : IDisposable
  {
    /// <summary>
    /// Type of DN that to be queried for OU.
    /// </summary>
    protected const string TYPE_OU_DN = "1";
    
    /// <summary>
    /// Type of computer that to be queried for computer.
    /// </summary>
    protected const string TYPE_COMPUTER = "2";
    
    #region Query Group

    /// <summary>
    /// Used to store query result.
    /// </summary>
    protected SearchResultCollection m_ADSrc = null;
    
    /// <summary>
    /// Active Directory QueryMode.
    /// </summary>
    protected enum ADServiceQueryType
    {
      /// <summary>
      /// Query OU in 1 level only.
      /// </summary>
      AD_QUERY_OU_ONE_LEVEL = 1,
      
      /// <summary>
      /// Query OU tree (OUs in the OU are not included).
      /// </summary>
      AD_QUERY_OU_TREE,
      
      /// <summary>
      /// Query OU tree including all other OUs and CNs.
      /// </summary>
      AD_QUERY_OU_CN_TREE,
      
      /// <summary>
      /// Query all the CNs in the CN.
      /// </summary>
      AD_QUERY_CN_LIST
    }
    #endregion

    #region Private Instance Variables
    
    //The log4net.ILog instance.
    protected static log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(ADServerWrapper));
    
    #region Properties
    /// <summary>
    /// Backing store of the domain netbios name map.
    /// </summary>
    private SmallObjectHeapDictionary<string, string> domainNetBIOSNameMap { get; set; }

    /// <summary>
    /// The list of sub domains netbios name map with dnsRoot (ex: contoso.a.com -> CONTOSOA).
    /// </summary>
    protected SmallObjectHeapDictionary<string, string> DomainNetBIOSNameMap
    {
      get
      {
        // The first read builds the map with directory queries. CollectDomainName2NetBiosName
        // catches its own errors and returns an empty or partial map, and that map is kept because
        // it is no longer null, so a failed load is not retried.
        if (domainNetBIOSNameMap == null)
        {
          domainNetBIOSNameMap = CollectDomainName2NetBiosName();
        }
        return domainNetBIOSNameMap;
      }
    }

    /// <summary>
    /// Used as the server path for the RootDSE lookup. With the LDAP and GC prefixes stripped, it
    /// is also the server name for the PrincipalContext.
    /// </summary>
    protected string m_strADPath = string.Empty;
    
    /// <summary>
    /// Connect to AD server by SSL or Normal type.
    /// </summary>
    protected ADServiceConnectType ADConnectType { get; set; }
    #endregion

    /// <summary>
    /// Internally passes to method SafeHandle.DangerousAddRef the value false,
    /// indicating that the reference counter is not to be updated if an exception occurs.
    /// This helps prevent underflow of the reference counter.
    /// </summary>
    System.Runtime.InteropServices.SafeHandle handle = new SafeFileHandle(IntPtr.Zero, true);
    
    #endregion
    
    #region Constructors
    protected ADServerWrapper(string strOuPath, string strUsername, string strPassword, ADServiceConnectType adConnectType)
    {
      // Set before the abstract initializer runs so the subclass can read it. The override runs
      // from the base constructor, before the subclass's own constructor body.
      this.ADConnectType = adConnectType;
      InializeDirectoryInstance(strOuPath, strUsername, strPassword, adConnectType);
    }
    #endregion
    
    #region Private Methods
    /// <summary>
    /// Trims the DN at the first ",DC=", then ",OU=", then ",CN=", and returns the leading CN
    /// value. Example: "CN=PC01,CN=Computers,OU=Sales,DC=corp,DC=local" gives "PC01". A DN that
    /// starts with "OU=" returns null.
    /// </summary>
    protected static string GetFirstCNFromDN(string dn)
    {
      string[] afterRemoveDC = dn.Split(new string[] { ",DC=" }, StringSplitOptions.None);

      var strArrayOU = afterRemoveDC[0].Split(new string[] { ",OU=" }, StringSplitOptions.None);

      var strArrayCN = strArrayOU[0].Split(new string[] { ",CN=" }, StringSplitOptions.None);

      string strCommonCand = strArrayCN[0];

      if (false == Regex.IsMatch(strCommonCand, @"^CN="))
        return null;

      return Regex.Replace(strCommonCand, @"^CN=", string.Empty);
    }

    protected string RetrieveServerAddr(string strOuPath)
    {
      string serverAddr = strOuPath;
      int nStartIndex = -1;
      nStartIndex = serverAddr.IndexOf("//");
      if (nStartIndex != -1) {
        serverAddr = serverAddr.Substring(nStartIndex + 2, (serverAddr.Length - nStartIndex) - 2);
        nStartIndex = serverAddr.IndexOf("/");
        if (nStartIndex != -1) {
          serverAddr = serverAddr.Substring(0, nStartIndex);
        }
      } else {
        nStartIndex = serverAddr.IndexOf("/");
        if (nStartIndex != -1) {
          serverAddr = serverAddr.Substring(0, nStartIndex);
        }
      }
      return serverAddr;
    }
    
    private static ADServiceConnectType SplitAdServerType(ADServiceConnectType aDServiceConnectType)
    {
      // The GC bit takes priority. Any other combination, including SSL alone, maps to LDAP.
      if ((aDServiceConnectType & ADServiceConnectType.AD_CONNECT_TYPE_GC) == ADServiceConnectType.AD_CONNECT_TYPE_GC)
        return ADServiceConnectType.AD_CONNECT_TYPE_GC;
      else
        return ADServiceConnectType.AD_CONNECT_TYPE_LDAP;
    }
    #endregion

    #region Public Methods
    public static bool IsAuthenticated(string strOuPath)
    {
      return IsAuthenticated(strOuPath, null, null);
    }
    
    public static bool IsAuthenticated(string strOuPath, string strUsername, string strPassword)
    {
      // Always checks through a plain LDAP DomainController; the credentials may be null, as in
      // the overload above.
      DomainController test = new DomainController(strOuPath, strUsername, strPassword, ADServiceConnectType.AD_CONNECT_TYPE_LDAP);
      
      return test.IsAuthenticatedADServer();
    }

    public static bool IsAuthenticated(ADSetting connectInfo)
    {
      // GC picks the base type, and SSL is OR'd on top. Example: IsEnableGC and IsEnableSSL both
      // true give GC|SSL, which goes to the GlobalCatalog constructor.
      ADServiceConnectType adServiceConnectType = connectInfo.IsEnableGC ? ADServiceConnectType.AD_CONNECT_TYPE_GC : ADServiceConnectType.AD_CONNECT_TYPE_LDAP;
      adServiceConnectType = connectInfo.IsEnableSSL ? (adServiceConnectType | ADServiceConnectType.AD_CONNECT_TYPE_SSL) : adServiceConnectType;

      ADServerWrapper test = connectInfo.IsEnableGC ? 
        (ADServerWrapper)new GlobalCatalog(connectInfo.Server, connectInfo.User, connectInfo.Password, adServiceConnectType) : 
        new DomainController(connectInfo.Server, connectInfo.User, connectInfo.Password, adServiceConnectType);
      
      return test.IsAuthenticatedADServer();
    }
    public static ADServerWrapper GetADServerWrapper(string strOuPath, ADServiceConnectType adConnectType)
    {
      return GetADServerWrapper(strOuPath, null, null, adConnectType);
    }

    public static ADServerWrapper GetADServerWrapper(ADConnectInfo adRecordOrSetting, ADServiceConnectType adConnectType)
    {
      return GetADServerWrapper(adRecordOrSetting.Server, adRecordOrSetting.User, adRecordOrSetting.Password, adConnectType);
    }
    
    public static ADServerWrapper GetADServerWrapper(string strOuPath, string strUsername, string strPassword, ADServiceConnectType adConnectType)
    {
      // Only the GC/LDAP split decides the subclass. The full flag value, SSL included, still goes
      // to the constructor.
      switch (SplitAdServerType(adConnectType))
      {
        case ADServiceConnectType.AD_CONNECT_TYPE_GC:
          return new GlobalCatalog(strOuPath, strUsername, strPassword, adConnectType);
        default:
          return new DomainController(strOuPath, strUsername, strPassword, adConnectType);
      }
    }
    
    public SmallObjectHeapList<SearchResult> QueryADbyFilterObj(string strFilter, string[] properties)
    {
      try
      {
        SmallObjectHeapList<SearchResult> srh = new SmallObjectHeapList<SearchResult>();
        
        using (DirectorySearcher srch = new DirectorySearcher(m_ADEntryObject))
        {
          srch.Filter = strFilter;
          // Both limits are set to int.MaxValue, and results are not cached, so the whole matching
          // set is read and each page is as large as possible.
          srch.SizeLimit = int.MaxValue;
          srch.PageSize = int.MaxValue;
          srch.CacheResults = false;

          srch.PropertiesToLoad.AddRange(properties);
          
          // Each SearchResult is copied into the returned list before the collection is disposed.
          // Any failure is logged with the full exception and then rethrown.
          using (SearchResultCollection results = srch.FindAll())
          {
            foreach (SearchResult r in results)
            {
              srh.Add(r);
            }
          }
        }
        
        return srh;
      }
      catch (Exception ex)
      {
        m_log.Error("[ADServerWrapper]" + ex.ToString());
        throw;
      }
    }

    public GroupPrincipal QueryADGroupPrincipalObj(string groupGuid)
    {
      GroupPrincipal group = null;

      try
      {
        // Strips the LDAP and GC prefixes so the PrincipalContext gets a bare server name.
        string serverName = m_strADPath.Replace(AdStringDefinition.STR_LDAP_PREFIX, "").Replace(AdStringDefinition.STR_GC_PREFIX, "");
        // Returns null when no group matches. Any exception is logged at debug level and also
        // yields null.
        group = GroupPrincipal.FindByIdentity(new PrincipalContext(ContextType.Domain, serverName, m_strUsername, m_strPassword), IdentityType.Guid, groupGuid);
      }
      catch (Exception)
      {
        m_log.DebugFormat("QueryADGroupPrincipalObj Fail: Can't find Identity, groupGuid :[{0}]", groupGuid);
      }
      return group;
    }

    public SmallObjectHeapDictionary<string, string> CollectDomainName2NetBiosName()
    {
      DirectoryEntry rootDSEDirectoryEntry = null;
      DirectoryEntry configNCDirectoryEntry = null;
      SmallObjectHeapDictionary<string, string> dicDnsRootToNetBIOSName = new SmallObjectHeapDictionary<string, string>();

      // Reduces the connection to LDAP or LDAP over SSL. The GC flag is dropped, so this lookup
      // uses LDAP even on a GlobalCatalog wrapper.
      ADServiceConnectType connectType = (this.ADConnectType & ADServiceConnectType.AD_CONNECT_TYPE_SSL) == ADServiceConnectType.AD_CONNECT_TYPE_SSL ?
        ADServiceConnectType.AD_CONNECT_TYPE_LDAP_SSL : ADServiceConnectType.AD_CONNECT_TYPE_LDAP;

      try
      {
        rootDSEDirectoryEntry = DirectoryEntryFactory.GetDirectoryEntryInstance(m_strADPath, this.m_strUsername, this.m_strPassword, connectType, "RootDSE");
        m_log.Info("[ADServerWrapper]: RootDSE -> " + rootDSEDirectoryEntry.Path);
        // The configuration partition DN read from RootDSE, for example
        // "CN=Configuration,DC=corp,DC=local". It becomes the search base below.
        string configNamingContextName = rootDSEDirectoryEntry.Properties["configurationNamingContext"].Value.ToString();
        configNCDirectoryEntry = DirectoryEntryFactory.GetDirectoryEntryInstance(m_strADPath, this.m_strUsername, this.m_strPassword, connectType, configNamingContextName);
        m_log.Info("[ADServerWrapper]: ConfigNC -> " + configNCDirectoryEntry.Path);
        using (DirectorySearcher dirSearcher = new DirectorySearcher(configNCDirectoryEntry))
        {
          // Selects objects under the configuration partition that carry a NETBIOSName, mapping
          // each dnsroot such as "corp.local" to its NetBIOS name.
          dirSearcher.Filter = "(NETBIOSName=*)";
          dirSearcher.PropertiesToLoad.Add("dnsroot");
          dirSearcher.PropertiesToLoad.Add("NETBIOSName");
          using (SearchResultCollection src = dirSearcher.FindAll())
          {
            foreach (SearchResult searchResult in src)
            {
              // If a result lacks either value, the indexing throws. The outer catch then ends the
              // loop and keeps the entries added so far.
              var dnsRoot = searchResult.Properties["dnsroot"][0].ToString();
              var netbiosName = searchResult.Properties["NETBIOSName"][0].ToString();
              m_log.InfoFormat("[ADServerWrapper]: {0} -> {1}", dnsRoot, netbiosName);
              dicDnsRootToNetBIOSName.Add(dnsRoot, netbiosName);
            }
          }
        }
      }
      catch (Exception ex)
      {
        m_log.Error("[ADServerWrapper]: CollectDomainName2NetBiosName() error !!! \n" + ex.ToString());
      }
      finally
      {
        // Both entries are closed even when the search fails. Either may still be null if creating
        // it threw.
        if (rootDSEDirectoryEntry != null)
          rootDSEDirectoryEntry.Close();
        if (configNCDirectoryEntry != null)
          configNCDirectoryEntry.Close();
      }

      return dicDnsRootToNetBIOSName;
    }
    
    /*
    https://networkengineering.stackexchange.com/questions/3155/how-to-determine-ipv6-network-ids
    routing prefix or network prefix, used in non-localised routing. The length of the routing prefix is indicated by a prefix length so that an IPv6 subnet is denoted by all of the following, with the example of the IPv6 address (2000::1) with prefix length of 10:
    2000::1/10
    2000::1 slash 10
    2000::1 prefix-length 10
    */
    public IPv6Subnet GetIPv6Subnet(IPAddress ip, int netID)
    {
      m_log.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);
      m_log.DebugFormat("__{0}__: {1}: ip={2}", this.GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, ip.ToString());
      m_log.DebugFormat("__{0}__: {1}: netID={2}", this.GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, netID.ToString());

      IPv6Subnet ipv6Subnet = new IPv6Subnet();

      ip = ip.MapToIPv6();
      if (ip.IsIPv4MappedToIPv6)
      {
        m_log.DebugFormat("__{0}__: {1}: ip={2} is IPv4", this.GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, ip.ToString());
        netID += 96;
      }

      byte[] maxAddressBytes = new byte[16];
      maxAddressBytes = IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:ffff:ffff").GetAddressBytes();
      // Prefix 0 covers the whole address space, from all zeros to all ones.
      if (netID == 0)
      {
        //"unknown subnet"
        ipv6Subnet.SubnetMask = IPAddress.Parse("0000:0000:0000:0000:0000:0000:0000:0000");  //IP mask: mask
        ipv6Subnet.SubnetStartIP = IPAddress.Parse("0000:0000:0000:0000:0000:0000:0000:0000"); //start IP
        ipv6Subnet.SubnetEndIP = IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:ffff:ffff"); //end IP
      }
      else if (netID > 0 && netID < 128)
      {
        // y from 0~8
        byte[] addressBytes = new byte[16];
        addressBytes = IPAddress.Parse("0000:0000:0000:0000:0000:0000:0000:0000").GetAddressBytes();

        // Integer count of whole mask bytes. Example: prefix 10 gives octet 1 and shiftBit 6, so
        // the mask starts ff c0, that is ffc0::. Prefix 120 gives octet 15 and shiftBit 8, and
        // (byte)(0xff << 8) is 0, so bytes 0 to 14 are ff.
        int octet = Convert.ToInt32(Math.Floor(Convert.ToDouble(netID) / 8.0)); //if netID=16, then start from octet=2
        m_log.DebugFormat("__{0}__: {1}: octet={2}", this.GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, octet.ToString());
        int shiftBit = 8 - (netID % 8);
        m_log.DebugFormat("__{0}__: {1}: shiftBit={2}", this.GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, shiftBit.ToString());
        for (int i = 0; i < addressBytes.Length; i++)
        {
          if (i < octet)
          {
            addressBytes[i] = maxAddressBytes[i];
          }
          else if (i == octet)
          {
            addressBytes[i] = (byte)(maxAddressBytes[i] << shiftBit);
          }
          else
          {
            // Bytes after the partial octet keep their zero value.
            break;
          }
        }
        ipv6Subnet.SubnetMask = new IPAddress(addressBytes);

        //mask this ip to get StartIP
        byte[] beforeXorAddressBytes = new byte[16];
        byte[] ipAddressBytes = ip.GetAddressBytes();
        for (int i = 0; i < ipAddressBytes.Length; i++)
        {
          // The network start is the address AND the mask. For 2000::1/10 this gives 2000::.
          beforeXorAddressBytes[i] = (byte)(ipAddressBytes[i] & addressBytes[i]);
        }
        ipv6Subnet.SubnetStartIP = new IPAddress(beforeXorAddressBytes);

        //mask this ip to get EndIP
        byte[] beforeOrAddressBytes = new byte[16];
        for (int i = 0; i < ipAddressBytes.Length; i++)
        {
          // The end is the address OR the inverted mask. ~ promotes to int, and the cast keeps the
          // low byte. For 2000::1/10 this gives 203f:ffff:ffff:ffff:ffff:ffff:ffff:ffff.
          beforeOrAddressBytes[i] = (byte)(ipAddressBytes[i] | ~addressBytes[i]);
        }
        ipv6Subnet.SubnetEndIP = new IPAddress(beforeOrAddressBytes);
      }
      else
      {
        ipv6Subnet.SubnetMask = ip;
        // Prefixes of 128 or more, which include IPv4 /32 after the +96, and negative prefixes
        // give a single-address range.
        ipv6Subnet.SubnetStartIP = ip;
        ipv6Subnet.SubnetEndIP = ip;
      }
      m_log.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);

      return ipv6Subnet;
    }

    public virtual Tuple<SmallObjectHeapList<ADDomainRecord>, SmallObjectHeapList<string>> GetAllDomainsInForest(ADSetting setting)
    {
      // Returns the domain records found in the forest, together with the names of domains the
      // adapter could not read.
      var forestAdapter = new ADForestAdapter((ADConnectInfo)setting);
      SmallObjectHeapList<string> failedDomainList;
      return Tuple.Create(forestAdapter.GetAllServersInForest(out failedDomainList), failedDomainList);
    }

    public void Dispose()
    {
      // Standard dispose pattern: release managed objects, then skip finalization.
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion

    /// <summary>
    /// 追加使用的Util函數.
    /// </summary>
    protected SmallObjectHeapSortedDictionary<string, ADOuComputerRecord> QueryAndParserDataFromAD(
      IEnumerable<string> properties, string filter, 
      Func<SearchResult, ADOuComputerRecord> getRecordFunc)
    {
      m_log.InfoFormat("__AD__: >>  QueryAndParserDataFromAD filter={0} ", filter);
      // The properties must include every attribute that getRecordFunc indexes, or its [0] lookups
      // fail.
      SmallObjectHeapList<SearchResult> srh = QueryADbyFilterObj(filter, properties.ToArray());
      SmallObjectHeapSortedDictionary<string, ADOuComputerRecord> adList = new SmallObjectHeapSortedDictionary<string, ADOuComputerRecord>();

      foreach (SearchResult result in srh)
      {
        try
        {
          ADOuComputerRecord record = getRecordFunc(result);
          // The key is the Dc value, an underscore, and the dnList parts joined with commas, with
          // spaces replaced by '@'. Example: Dc "corp.local" and dnList {"OU=New Sales","DC=corp"}
          // give "corp.local_OU=New@Sales,DC=corp". This key sets the sorted order.
          string strKey = record.Dc + "_" + string.Join(",", record.dnList).Replace(' ', '@');
          adList.Add(strKey, record);
        }
        catch(DirectoryServicesCOMException ex)
        {
          m_log.ErrorFormat("__AD__: Exception = {0}.", ex);
        }
        catch (System.Runtime.InteropServices.COMException ex)
        {
          m_log.ErrorFormat("__AD__: Exception = {0}.", ex);
        }
      }
      m_log.InfoFormat("__AD__: <<  QueryAndParserDataFromAD ");
      return adList;
    }
    
    protected ADOuComputerRecord GetFolderRecord(SearchResult result)
    {
      // Builds an OU record of type TYPE_OU_DN, with the domain name set to the literal "NULL". It
      // needs objectguid, name and distinguishedname to be loaded.
      var record = 
        new ADOuComputerRecord
        {
          guid = new Guid((byte[])result.Properties["objectguid"][0]).ToString(),
          name = result.Properties["name"][0].ToString(),
          type = TYPE_OU_DN,
          dn = result.Properties["distinguishedname"][0].ToString(),
          domainName = "NULL",
        };
      return record;
    }

    protected ADOuComputerRecord GetComputerRecord(SearchResult result)
    {
      // fullDomain comes from the instance's m_strADName, so every record from one wrapper shares
      // it.
      var record = 
        new ADOuComputerRecord()
        {
          fullDomain = m_strADName,
        };
      
      record.guid = new Guid((byte[])result.Properties["objectguid"][0]).ToString();
      record.name = result.Properties["name"][0].ToString();
      record.type = TYPE_COMPUTER;
      record.dn = result.Properties["distinguishedname"][0].ToString();

      if (result.Properties.Contains("lastLogonTimestamp"))
      {
        // lastLogonTimestamp is a FILETIME count. Zero or negative values, and values not below
        // DateTime.MaxValue.Ticks, are only logged and leave LastLogonTime unset. FromFileTime
        // returns local time.
        long value = (long)result.Properties["lastLogonTimestamp"][0];
        if (DateTime.MaxValue.Ticks > value && value > DateTime.MinValue.Ticks)
        {
          record.LastLogonTime = DateTime.FromFileTime(value);
        }
        else
        {
          m_log.DebugFormat("__AD__: Get Computer Record, there is no logon time . Name={0}  ", record.name);
          m_log.DebugFormat("__AD__: Max ticks is {0}, Min ticks is {1}, lastLogonTimestamp is {2}",
            DateTime.MaxValue.Ticks, DateTime.MinValue.Ticks, value);
        }
      }

      // The first computer record triggers the lazy load of the NetBIOS map.
      record.domainName = this.GetDomainNetBiosNameByDN(record.dn);
      return record;
    }
    
    private string GetDomainName(string dn)
    {
      // Removes the DC prefix constant and turns the remaining commas into dots, producing a
      // dotted domain name.
      return dn.Replace(AdStringDefinition.STR_DC_PREFIX, "").Replace(",", ".");
    }
    private string GetDomainNetBiosNameByDN(string strDN)
    {
      // The DN must contain "DC=". Example: "CN=PC01,OU=Sales,DC=corp,DC=local" is cut to
      // "DC=corp,DC=local", becomes "corp.local", and is looked up in the map. An unknown domain
      // returns an empty string.
      int index = strDN.IndexOf("DC=");
      string domainName = strDN.Substring(index, strDN.Length - index);

      domainName = domainName.Replace(",DC=", ".");
      domainName = domainName.Replace("DC=", "");

      if (DomainNetBIOSNameMap.ContainsKey(domainName))
      {
        return DomainNetBIOSNameMap[domainName];
      }
      return string.Empty;
    }
    
    #region Query Instances and Varaiables

    /// <summary>
    /// Subclasses set m_ADEntryObject, m_strADPath, m_strADName and the credential fields here. The
    /// queries above depend on these fields.
    /// </summary>
    protected abstract void InializeDirectoryInstance(string strOuPath, 
                                             string strUsername, 
                                             string strPassword, 
                                             ADServiceConnectType adConnectType);

    /// <summary>
    /// Used to execute query.
    /// </summary>
    protected DirectorySearcher m_ADSearcher = null;
    
    /// <summary>
    /// DirectoryEntry Object.
    /// </summary>
    protected DirectoryEntry m_ADEntryObject = null;
    #endregion
    
    #region Properties
    /// <summary>
    /// Name of AD Tree.
    /// </summary>
    protected string m_strADName = "";

    /// <summary>
    /// username to access ad server.
    /// </summary>
    protected string m_strUsername = "";
    
    /// <summary>
    /// password to access ad server.
    /// </summary>
    protected string m_strPassword = "";
    
    /// <summary>
    /// guid of AD server.
    /// </summary>
    protected Guid m_guidSelf = Guid.Empty;
    
    /// <summary>
    /// object guid of parent of current tree (AD server)
    /// </summary>
    protected Guid m_guidParent = Guid.Empty;
    #endregion

    #region AD Connection functions
    /// <summary>
    /// Used by the static IsAuthenticated helpers after they create a subclass instance.
    /// </summary>
    protected abstract bool IsAuthenticatedADServer();
    #endregion
    
    #region Public Methods
    
    /// <summary>
    /// Returns records keyed and sorted as built by QueryAndParserDataFromAD.
    /// </summary>
    public abstract SmallObjectHeapSortedDictionary<string, ADOuComputerRecord> QueryOUAndMachine();

    public abstract SmallObjectHeapList<ADSiteRecord> GetAllSites(ADConnectInfo adSetting);
    #endregion

    #region IDisposable Members

    private bool disposed;

    /// <summary>
    /// Bundles one filter, its record builder and its attribute list, matching the three parameters
    /// of QueryAndParserDataFromAD.
    /// </summary>
    protected class OuAndMachinePropertiesModel
    {
        public OuAndMachinePropertiesModel(string filter, Func<SearchResult, ADOuComputerRecord> getRecodrFunc, IEnumerable<string> properties)
        {
            Filter = filter;
            GetRecordFunc = getRecodrFunc;
            Properties = properties;
        }

        public string Filter { get; set; }

        public Func<SearchResult, ADOuComputerRecord> GetRecordFunc { get; set; }

        public IEnumerable<string> Properties { get; set; }
    }

    protected abstract string RemoveLdapPrefixIfNecessary(string path);

    protected virtual void Dispose(bool disposing)
    {
      // When disposing is true, the safe handle, the entry, any stored search results and the
      // searcher are released. The disposed flag is set either way, so later calls do nothing.
      if (!this.disposed)
      {
        if (disposing)
        {
          handle.Dispose();
          if (m_ADEntryObject != null)
          {
            m_ADEntryObject.Close();
            m_ADEntryObject.Dispose();
          }
          if (m_ADSrc != null)
            m_ADSrc.Dispose();
          
          if (m_ADSearcher != null)
            m_ADSearcher.Dispose();
        }
      }
      disposed = true;
    }
    
    #endregion
  }
}
