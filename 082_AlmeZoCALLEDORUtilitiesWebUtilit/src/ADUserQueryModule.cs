/*
 * Looks up Active Directory users and groups in two ways: directly, through DirectorySearcher and
 * the AccountManagement principal API, and through an IPC client that returns XML. The direct
 * paths search under a given base DN, or under the computer's own domain when the base is empty,
 * and copy attributes into UserADInfo or ADUserInfo. The IPC paths read a UInt16 flag and a
 * Unicode XML string from each reply, then pass the XML to _ParseADUserInfo. That parser fills an
 * ADResultInfo with return codes and appends one ADUserInfo per distinct object GUID to the
 * caller's list.
 */
using System;
using System.Data;
using System.Text;
using System.Collections;
using System.Xml;
using System.DirectoryServices;
using System.Collections.Generic;
using log4net;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices;
using AlmeZo.CALLEDOR.Utilities.Web;
using System.DirectoryServices.AccountManagement;
using System.IO;

using AlmeZo.CALLEDOR.Utilities.IPC;
using AlmeZo.CALLEDOR.Utilities.DB;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership
{
  public class ADUserQueryModule
  {
    #region Definitions

    /// <summary>
    /// Upper limit on how many users QueryUsersInfo asks the IPC side to return.
    /// </summary>
    private const int MAX_AD_USER_QUERY_NUMBER = 100;
    /// <summary>
    /// Element names inside each user node of the reply, reused as the DataTable column names; the
    /// sort in _ParseADUserInfo spells "id" literally, so the id constant must keep that value.
    /// </summary>
    private const string XML_NODE_NAME_ID = "id";
    private const string XML_NODE_NAME_DOMAIN = "domain";
    private const string XML_NODE_NAME_BDN = "bdn";
    private const string XML_NODE_NAME_OBJECT_GUID = "objectguid";
    private const string XML_NODE_NAME_STATUS = "status";
    private const string XML_NODE_NAME_OBJECT_CATEGORY = "objectcategory";

    static ILog m_log = LogManager.GetLogger(typeof(ADUserQueryModule));

    #endregion

    #region Private Member
    /// <summary>
    /// Stays null when the module is built with bWithIPC false, so QueryUsersInfo, SearchUserInfo
    /// and QueryUserStatus need one of the other constructors or they throw NullReferenceException.
    /// </summary>
    private CALLEDORQueryADUserInfoIPC m_IPCQueryADUserInfo = null;
    #endregion

    #region  Private Methods
    /// <summary>
    /// Reads the port of the "ID_CMD_PROCESSOR" entry from the process table named by the
    /// "db_CMConnectionString" connection string and opens the IPC client on it; a missing entry
    /// makes the dictionary lookup throw inside the constructor.
    /// </summary>
    private void _init()
    {
      int iPort = ProcessInfoTable
                                   .GetProcessInfoTable(new WebConnectionStrings("db_CMConnectionString"))
                                   .ProcessesInfo["ID_CMD_PROCESSOR"].Port;

      m_IPCQueryADUserInfo = new CALLEDORQueryADUserInfoIPC(iPort);
    }
    #endregion

    #region Public Methods
    public ADUserQueryModule()
    {
      _init();
    }

    /// <summary>
    /// Pass false when only the direct directory methods will be used, which skips the database and
    /// IPC setup.
    /// </summary>
    public ADUserQueryModule(bool bWithIPC)
    {
      if (bWithIPC == true)
      {
        _init();
      }
    }

    /// <summary>
    /// Filled by the first GetUserInfo overload; any attribute the directory does not return stays
    /// null, or false for bIsActive.
    /// </summary>
    public struct UserADInfo
    {
      public string strAccount;
      public string strMail;
      public string strTelNo;
      public string strMobilePhoneNo;
      public string strPager;
      public string strMSN;
      public string strObjectGUID;
      public string strObjectBaseDN;
      public List<string> lstMemberOf;
      public bool bIsActive;
    };
   

    /// <summary>
    /// 使用者的登入帳號主要是在BaseDN資料夾底下搜尋使用者基本訊息
    /// </summary>
    public bool GetUserInfo(string strBaseDN, string strFilterType, string strFilterValue, ref UserADInfo userADInfo)
    {
      m_log.Info("==> GetUserInfo(), strBaseDN = [" + strBaseDN + "], strFilterType =" + strFilterType +
                        ", strFilterValue = " + strFilterValue);

      bool bResult = true;
      DirectoryEntry de = null;
      SearchResult resultPrimary = null;

      string strBase = String.Empty;
      // An empty base makes the search run from the root of the domain this computer belongs to,
      // as resolved by SearchRoot.Path; otherwise the prefix is put in front of the given DN or
      // domain name.
      if (strBaseDN == "")
      {
        String strDN = AdStringDefinition.STR_LDAP_PREFIX +
                                     System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain().Name;

        DirectorySearcher temp = new DirectorySearcher(new DirectoryEntry(strDN));

        strBase = temp.SearchRoot.Path;
      }
      else
      {
        strBase = AdStringDefinition.STR_LDAP_PREFIX + strBaseDN;
      }

      de = new DirectoryEntry(strBase);

      DirectorySearcher ds = new DirectorySearcher(de);

      try
      {
        // The value is inserted as given, so callers must escape it first, as
        // SearchUserInfoWithoutIPC does with EscapeLdapFilter and GetAccountInfoByObjectGUID does
        // with byte escapes.
        ds.Filter = String.Format("({0}={1})", strFilterType, strFilterValue);
        ds.PropertiesToLoad.Add("mail");
        ds.PropertiesToLoad.Add("telephoneNumber");
        ds.PropertiesToLoad.Add("mobile");
        ds.PropertiesToLoad.Add("pager");
        ds.PropertiesToLoad.Add("msRTCSIP-PrimaryUserAddress");
        ds.PropertiesToLoad.Add("userAccountControl");
        ds.PropertiesToLoad.Add("objectGUID");
        ds.PropertiesToLoad.Add("distinguishedName");
        ds.PropertiesToLoad.Add("memberOf");

        // Only the first match is used; when several entries fit the filter, the others are
        // ignored.
        resultPrimary = ds.FindOne();

        if (resultPrimary != null)
        {
          // Names are compared after ToUpper, so the returned property names match whatever their
          // case.
          foreach (string strPropertyName in resultPrimary.Properties.PropertyNames)
          {
            if (strPropertyName.ToUpper() == "objectGUID".ToUpper())
            {
              // Each GUID byte becomes two lowercase hex digits in stored order with no dashes,
              // e.g. bytes 0A FF 01 give "0aff01".
              byte[] objectGuid = (byte[])(resultPrimary.Properties[strPropertyName][0]);
              StringBuilder strGuid = new StringBuilder();
              for (int i = 0; i < objectGuid.Length; i++)
              {
                strGuid.Append(String.Format("{0:x2}", (int)(objectGuid[i])));
              }

              // Appends to whatever the caller's struct already holds; the callers in this file
              // pass a fresh struct, so the field starts as null.
              userADInfo.strObjectGUID += strGuid.ToString();
            }
            else if (strPropertyName.ToUpper() == "userAccountControl".ToUpper())
            {
              // Bit 0x0002 of userAccountControl is the ACCOUNTDISABLE flag; e.g. 514 (0x202) has
              // it set and gives inactive, while 512 (0x200) gives active.
              if (((Int32)resultPrimary.Properties[strPropertyName][0] & 0x0002) == 0x0002)
              {
                userADInfo.bIsActive = false;
              }
              else
              {
                userADInfo.bIsActive = true;
              }
            }
            else if (strPropertyName.ToUpper() == "distinguishedName".ToUpper())
            {
              userADInfo.strObjectBaseDN = resultPrimary.Properties[strPropertyName][0].ToString();
            }
            else if (strPropertyName.ToUpper() == "memberOf".ToUpper())
            {
              if (resultPrimary.Properties[strPropertyName].Count > 0)
              {
                userADInfo.lstMemberOf = new List<string>();
                foreach (object itmp in resultPrimary.Properties["memberOf"])
                {
                  // Keeps only the first RDN of each group DN and strips "CN=", e.g.
                  // "CN=Sales,OU=Groups,DC=corp,DC=local" becomes "Sales"; GetGroupGUID expects
                  // names in this form.
                  string[] splitStrings = itmp.ToString().Split(new char[] { ',' }, 2);
                  userADInfo.lstMemberOf.Add( splitStrings[0].Replace("CN=",""));
                }
              }
            }
            else if (strPropertyName.ToUpper() == "mail".ToUpper() && resultPrimary.Properties[strPropertyName].Count > 0)
            {
              userADInfo.strMail = resultPrimary.Properties[strPropertyName][0].ToString();
            }
            else if (strPropertyName.ToUpper() == "telephoneNumber".ToUpper() && resultPrimary.Properties[strPropertyName].Count > 0)
            {
              userADInfo.strTelNo = resultPrimary.Properties[strPropertyName][0].ToString();
            }
            else if (strPropertyName.ToUpper() == "mobile".ToUpper() && resultPrimary.Properties[strPropertyName].Count > 0)
            {
              userADInfo.strMobilePhoneNo = resultPrimary.Properties[strPropertyName][0].ToString();
            }
            else if (strPropertyName.ToUpper() == "pager".ToUpper() && resultPrimary.Properties[strPropertyName].Count > 0)
            {
              userADInfo.strPager = resultPrimary.Properties[strPropertyName][0].ToString();
            }
            else if (strPropertyName.ToUpper() == "msRTCSIP-PrimaryUserAddress".ToUpper() && resultPrimary.Properties[strPropertyName].Count > 0)
            {
              userADInfo.strMSN = resultPrimary.Properties[strPropertyName][0].ToString();
            }
            else if (strPropertyName.ToUpper() == "objectCategory".ToUpper() && resultPrimary.Properties[strPropertyName].Count > 0 &&
                     resultPrimary.Properties[strPropertyName][0].ToString().ToUpper().Contains("CN=GROUP"))
            {
              userADInfo.bIsActive = true;
            }
          } //end of foreach
        }
        else
        {
          m_log.Error("Can't find any record from AD. strDE = " + strBase + ", ds.Filter = " + ds.Filter);
          bResult = false;
        }
      }
      catch (Exception e)
      {
        m_log.Error("An exception occurs while access AD", e);
        bResult = false;
      }
      finally
      {
        // Runs on success, on a miss and on an exception, so the searcher and entry are released
        // on every path.
        if (ds != null)
        {
          ds.Dispose();
        }
        if (de != null)
        {
          de.Close();
        }
      }

      // Even after a successful FindOne, the result is false when the entry returned no
      // distinguishedName or objectGUID.
      if (userADInfo.strObjectBaseDN == null || userADInfo.strObjectGUID == null)
      {
        bResult = false;
      }

      m_log.Info("<== GetUserInfo(), bResult = " + bResult);

      return bResult;
    }

    /// <summary>
    /// 套件管理當中的登入履歷搜尋使用者
    /// </summary>
    public void GetUserInfo(string strUserName, List<ADGroupObj> adGroups, ref UserADInfo userADInfo)
    {
      //查詢群組底下並搜尋對應的使用者訊息
      userADInfo = new UserADInfo();
      // The caller's struct is replaced; lstMemberOf collects group GUIDs here, not CN names as in
      // the other overload, and strObjectGUID and strObjectBaseDN stay null.
      userADInfo.lstMemberOf = new List<string>();
      foreach (ADGroupObj adGroup in adGroups)
      {
        // Groups whose lookup fails or finds nothing return null and are skipped.
        PrincipalSearchResult<Principal> gmr = QueryADUserPrincipalObjByDN(adGroup.DN, adGroup.Domain);
        if (gmr != null)
        {
          foreach (Principal principal in gmr)
          {
            UserPrincipal oUB = principal as UserPrincipal;
            if (oUB != null)
            {
              // Translating the SID gives a "DOMAIN\name" string, so strUserName must be in that
              // form to match; the comparison ignores case.
              if (oUB.Sid.Translate(typeof(System.Security.Principal.NTAccount)).ToString().ToUpper() == strUserName.ToUpper())
              {
                userADInfo.strMail = oUB.EmailAddress;
                userADInfo.strTelNo = oUB.VoiceTelephoneNumber;
                userADInfo.strMobilePhoneNo = oUB.VoiceTelephoneNumber;
                // One GUID is added per group that contains the user, directly or through nesting;
                // mail and phone fields keep the values from the last match.
                userADInfo.lstMemberOf.Add(adGroup.GUID);
              }
            }
          }
        }
      }


    }

    /// <summary>
    /// Finds a group by GUID within the domain context named by strOuPath and returns all of its
    /// members, or null when the group is absent or any exception occurs (logged at debug level
    /// only).
    /// </summary>
    public PrincipalSearchResult<Principal> QueryADUserPrincipalObj(string groupGuid, string strOuPath, string strUsername = null, string strPassword = null)
    {
      PrincipalSearchResult<Principal> gmr = null;
      try
      {

        // Credentials are used only when both username and password are non-empty; otherwise the
        // context uses the current process identity.
        GroupPrincipal groupPrincipal = GroupPrincipal.FindByIdentity((string.IsNullOrEmpty(strUsername) || string.IsNullOrEmpty(strPassword)) ?
            new PrincipalContext(ContextType.Domain, strOuPath) :
            new PrincipalContext(ContextType.Domain, strOuPath, strUsername, strPassword)
          , IdentityType.Guid, groupGuid);

        if (groupPrincipal != null)
        {
          // true makes the search recursive, so members of nested groups are returned as well as
          // direct members.
          gmr = groupPrincipal.GetMembers(true);
        }
      }
      catch (Exception ex)
      {
        m_log.DebugFormat("FindByIdentity fail :{0}", ex.Message);
      }

      return gmr;
    }

    /// <summary>
    /// Same as QueryADUserPrincipalObj, but it identifies the group by its distinguished name.
    /// </summary>
    public PrincipalSearchResult<Principal> QueryADUserPrincipalObjByDN(string dn, string strOuPath, string strUsername = null, string strPassword = null)
    {
      PrincipalSearchResult<Principal> gmr = null;
      try
      {
        m_log.DebugFormat("QueryADUserPrincipalObjByDN dn :{0}  strOuPath:{1} strUsername:{2}", dn, strOuPath, strUsername);

        GroupPrincipal groupPrincipal = GroupPrincipal.FindByIdentity((string.IsNullOrEmpty(strUsername) || string.IsNullOrEmpty(strPassword)) ?
            new PrincipalContext(ContextType.Domain, strOuPath) :
            new PrincipalContext(ContextType.Domain, strOuPath, strUsername, strPassword)
          , IdentityType.DistinguishedName, dn);

        if (groupPrincipal != null)
        {
          gmr = groupPrincipal.GetMembers(true);
        }
      }
      catch (Exception ex)
      {
        m_log.DebugFormat("FindByIdentity fail :{0}", ex.Message);
      }

      return gmr;
    }

    /// <summary>
    /// Results are appended to aDUserInfos without clearing it first; adResult carries the return
    /// codes parsed from the reply.
    /// </summary>
    public ADResultInfo QueryUsersInfo(ref ArrayList aDUserInfos, string strDescription, string strBaseDN)
    {
      ADResultInfo adResult = new ADResultInfo();

      IPCBufferReader ibReader = new IPCBufferReader(
                                   m_IPCQueryADUserInfo.QueryADUsersInfo(strDescription, strBaseDN, MAX_AD_USER_QUERY_NUMBER));

      // Every IPC reply handled here starts with a UInt16 flag, which must be read so that the XML
      // string that follows is read from the right position.
      ibReader.PopUInt16(); // Ignore IPC flag
      string strResult = ibReader.PopUnicodeStr();
      _ParseADUserInfo(ref strResult, ref aDUserInfos, ref adResult);

      return adResult;
    }

    /// <summary>
    /// Searches the computer's own domain for the entry with this GUID; CALLEDORReturnCode is 0 on
    /// success and -1 otherwise, and on failure aDUserInfo is left unchanged.
    /// </summary>
    public ADResultInfo GetAccountInfoByObjectGUID(string strObjectGUID, ref ADUserInfo aDUserInfo)
    {
      ADResultInfo adResult = new ADResultInfo();

      UserADInfo ua = new UserADInfo();
      // The GUID text must be in a format the Guid constructor accepts, or a FormatException
      // escapes this method.
      string strOctetstring = Guid2OctetString(strObjectGUID);
      if (GetUserInfo("", "objectGUID", strOctetstring, ref ua) == true)
      {
        adResult.CALLEDORReturnCode = 0;
        aDUserInfo.BaseDN = ua.strObjectBaseDN;
        // ObjectGuid is stored as the dash-free hex of the raw bytes, not in the input GUID text
        // format.
        aDUserInfo.ObjectGuid = ua.strObjectGUID;
        aDUserInfo.SetActivate(ua.bIsActive == false ? 0 : 1);
      }
      else
      {
        adResult.CALLEDORReturnCode = -1;
      }

      return adResult;
    }

    /// <summary>
    /// Finds a user by sAMAccountName without IPC; strDomainName is used as the search base after
    /// the LDAP prefix, and an empty value means the computer's own domain.
    /// </summary>
    public ADResultInfo SearchUserInfoWithoutIPC(string strUserName, string strDomainName, ref ADUserInfo aDUserInfo)
    {
      ADResultInfo adResult = new ADResultInfo();

      UserADInfo ua = new UserADInfo();
      if (GetUserInfo(strDomainName, "sAMAccountName", LdapHelper.EscapeLdapFilter(strUserName), ref ua) == true)
      {
        adResult.CALLEDORReturnCode = 0;
        aDUserInfo.BaseDN = ua.strObjectBaseDN;
        aDUserInfo.ObjectGuid = ua.strObjectGUID;
        aDUserInfo.SetActivate(ua.bIsActive == false ? 0 : 1);
      }
      else
      {
        adResult.CALLEDORReturnCode = -1;
      }

      return adResult;
    }

    /// <summary>
    /// Returns true and replaces aDUserInfo only when the IPC reply has a return code of 0 and at
    /// least one user; the first user in id order wins.
    /// </summary>
    public bool SearchUserInfo(string strUserName,
                                         string strDomainName,
                                         int iCategory,
                                         ref ADUserInfo aDUserInfo)
    {
      ADResultInfo adResult = new ADResultInfo();
      ArrayList aDUserInfos = new ArrayList();

      IPCBufferReader ibReader = new IPCBufferReader(
                                   m_IPCQueryADUserInfo.SearchADUserInfo(strUserName, strDomainName, iCategory));
      ibReader.PopUInt16(); // Ignore IPC flag
      string strResult = ibReader.PopUnicodeStr();
      _ParseADUserInfo(ref strResult, ref aDUserInfos, ref adResult);

      bool bResult = false;

      if (adResult.CALLEDORReturnCode == 0 && aDUserInfos.Count > 0)
      {
        aDUserInfo = (ADUserInfo)aDUserInfos[0];
        bResult = true;
      }

      return bResult;
    }

    /// <summary>
    /// The three lists are passed by reference to the IPC call; parsed statuses are appended to
    /// adUserInfos.
    /// </summary>
    public ADResultInfo QueryUserStatus(ref ArrayList adUserInfos,
                                                      int iCount,
                                                      ref ArrayList domainUsers,
                                                      ref ArrayList objectGuids,
                                                      ref ArrayList baseDNs)
    {
      ADResultInfo adResult = new ADResultInfo();
      IPCBufferReader ibReader = new IPCBufferReader(
                                   m_IPCQueryADUserInfo.QueryADUsersStatus(iCount, ref domainUsers, ref objectGuids, ref baseDNs));
      ibReader.PopUInt16(); // Ignore IPC flag
      string strResult = ibReader.PopUnicodeStr();
      _ParseADUserInfo(ref strResult, ref adUserInfos, ref adResult);

      return adResult;
    }
    #endregion

    #region Xml Parse
    /// <summary>
    /// Parse the AD user list from the response xml.
    /// </summary>
    /// <param name="strXMLStream"></param>
    /// <param name="userInfos"></param>
    /// <param name="resultInfo"></param>
    private void _ParseADUserInfo(ref string strXMLStream,
                        ref ArrayList userInfos,
                        ref ADResultInfo resultInfo)
    {
      // Malformed XML makes LoadXml throw, and the exception reaches the public caller.
      XmlDocument xDoc = new XmlDocument();

      // With no resolver, the loader does not fetch external DTDs or entities named in the reply.
      xDoc.XmlResolver = null;
      xDoc.LoadXml(strXMLStream);

#region Get return code.

      _ParseADReturnCode(ref xDoc, ref resultInfo);
#endregion

      // A return code of -1 means no user nodes are read; every other code, including one left at
      // its default of 0, leads to parsing.
      if (resultInfo.CALLEDORReturnCode != -1)
      {
        XmlNodeList nodeUsers = xDoc.SelectNodes("xml/response/user");
        DataTable dataTable = null;

        if (nodeUsers.Count != 0)
        {
          dataTable = new DataTable();
          DataColumn[] aKeys = new DataColumn[1];
          dataTable.Columns.Add(XML_NODE_NAME_ID, typeof(string));
          dataTable.Columns.Add(XML_NODE_NAME_DOMAIN, typeof(string));
          dataTable.Columns.Add(XML_NODE_NAME_BDN, typeof(string));
          // objectguid is the primary key, which lets Rows.Find detect repeated users.
          aKeys[0] = dataTable.Columns.Add(XML_NODE_NAME_OBJECT_GUID, typeof(string));
          dataTable.Columns.Add(XML_NODE_NAME_STATUS, typeof(string));
          dataTable.Columns.Add(XML_NODE_NAME_OBJECT_CATEGORY, typeof(string));

          dataTable.PrimaryKey = aKeys;
        }

        if (dataTable != null)
        {
          foreach (XmlNode xNodeUser in nodeUsers)
          {
            XmlNodeList nodeList = xNodeUser.ChildNodes;

            DataRow dataRow = dataTable.NewRow();
            foreach (XmlNode xNode in nodeList)
            {
              switch (xNode.Name)
              {
                case XML_NODE_NAME_ID:
                  dataRow[XML_NODE_NAME_ID] = xNode.InnerText;
                  break;

                case XML_NODE_NAME_DOMAIN:
                  dataRow[XML_NODE_NAME_DOMAIN] = xNode.InnerText;
                  break;

                case XML_NODE_NAME_BDN:
                  dataRow[XML_NODE_NAME_BDN] = xNode.InnerText;
                  break;

                case XML_NODE_NAME_OBJECT_GUID:
                  dataRow[XML_NODE_NAME_OBJECT_GUID] = xNode.InnerText;
                  break;

                case XML_NODE_NAME_STATUS:
                  dataRow[XML_NODE_NAME_STATUS] = xNode.InnerText;
                  break;

                case XML_NODE_NAME_OBJECT_CATEGORY:
                  dataRow[XML_NODE_NAME_OBJECT_CATEGORY] = xNode.InnerText;
                  break;
              }
            }

            // Only the first user node seen for each objectguid is kept; later duplicates are
            // dropped.
            if (dataTable.Rows.Find(dataRow[XML_NODE_NAME_OBJECT_GUID]) == null)
            {
              dataTable.Rows.Add(dataRow);
            }
          }
          int result;
          // Rows are emitted in ascending id, compared as strings, so "10" sorts before "9".
          foreach (DataRow dataRow in dataTable.Select("", "id ASC"))
          {
            ADUserInfo aUserInfo = new ADUserInfo();

            aUserInfo.AccountID = dataRow[XML_NODE_NAME_ID].ToString();
            aUserInfo.Domain = dataRow[XML_NODE_NAME_DOMAIN].ToString();
            aUserInfo.BaseDN = dataRow[XML_NODE_NAME_BDN].ToString();
            aUserInfo.ObjectGuid = dataRow[XML_NODE_NAME_OBJECT_GUID].ToString();
            // status must be an integer; a missing or non-numeric status throws a FormatException
            // and stops the parse with users added so far kept.
            aUserInfo.SetActivate(int.Parse(dataRow[XML_NODE_NAME_STATUS].ToString()));
            // A missing or non-numeric category leaves ObjectCategory at -1, the value set by the
            // ADUserInfo constructor.
            if (int.TryParse(dataRow[XML_NODE_NAME_OBJECT_CATEGORY].ToString(), out result))
            {
              aUserInfo.ObjectCategory = result;
            }

            userInfos.Add(aUserInfo);
          }
        }
      }
    }

    /// <summary>
    /// Parse the IPC return code from the response xml.
    /// </summary>
    /// <param name="xDoc"></param>
    /// <param name="resultInfo"></param>
    private void _ParseADReturnCode(ref XmlDocument xDoc,
                      ref ADResultInfo resultInfo)
    {
      // Reads the first resultcode node; if the reply has none, the next line throws a
      // NullReferenceException, and a child element with non-numeric text makes Int32.Parse throw.
      XmlNode xNodeCode = xDoc.SelectNodes("xml/response/resultcode").Item(0);
      XmlNodeList codeNodeList = xNodeCode.ChildNodes;

      foreach (XmlNode xNode in codeNodeList)
      {
        switch (xNode.Name)
        {
          case "return":
            resultInfo.CALLEDORReturnCode = Int32.Parse(xNode.InnerText);
            break;

          case "ldap":
            resultInfo.LDAPReturnCode = Int32.Parse(xNode.InnerText);
            break;

          case "adsi":
            resultInfo.ADSIReturnCode = Int32.Parse(xNode.InnerText);
            break;
        }
      }
    }

    #endregion

    /// <summary>
    /// Turns GUID text into the backslash-escaped byte form an LDAP filter needs for binary
    /// objectGUID; ToByteArray puts the first three groups in little-endian order, the same order
    /// the directory stores them in.
    /// </summary>
    private static string Guid2OctetString(string objectGuid)
    {
      Guid guid = new Guid(objectGuid);
      byte[] byteGuid = guid.ToByteArray();
      StringBuilder queryGuid = new StringBuilder("");

      foreach (byte b in byteGuid)
      {
        // e.g. "00112233-4455-6677-8899-aabbccddeeff" gives
        // "\33\22\11\00\55\44\77\66\88\99\aa\bb\cc\dd\ee\ff".
        queryGuid.Append(@"\" + b.ToString("x2"));
      }

      return queryGuid.ToString();
    }

    /// <summary>
    ///  這邊传入的memberOf 必须是根据CN作为key值 而不是username
    /// </summary>
    public bool GetGroupGUID(List<string> lstMemberOf, ref List<string> lstGroupGUIDs, string strDomainName)
    {
      // Resolves each CN name to the hex GUID of the first directory entry whose cn matches it,
      // searching the given domain or the computer's own domain when the name is empty.
      m_log.Info("==> GetGroupGUID()");

      bool bResult = true;
      DirectorySearcher ds = null;
      DirectoryEntry de = null;

      string strDN = string.Empty;
      if (strDomainName == "")
      {
        strDN = AdStringDefinition.STR_LDAP_PREFIX + System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain().Name;

        DirectorySearcher temp = new DirectorySearcher(new DirectoryEntry(strDN));

        strDN = temp.SearchRoot.Path;
      }
      else
      {
        strDN = AdStringDefinition.STR_LDAP_PREFIX + strDomainName;
      }

      de = new DirectoryEntry(strDN);
      ds = new DirectorySearcher(de);

      // The output list is cleared first, so it holds only this call's results; names that are not
      // found add nothing, so its positions need not line up with lstMemberOf.
      lstGroupGUIDs.Clear();


      try
      {
        foreach (string groupName in lstMemberOf)
        {
          // DN escapes left by the memberOf split are removed first, e.g. "R\,D" becomes "R,D",
          // and the name is then escaped for filter syntax.
          string groupName_bak = LdapHelper.RemoveFolderEscapeChar(groupName);
          groupName_bak = LdapHelper.EscapeLdapFilter(groupName_bak);
          // The filter matches on cn alone, so any entry with that cn, of whatever class, can be
          // returned.
          ds.Filter = string.Format("(cn={0})", groupName_bak);
          ds.PropertiesToLoad.Add("objectGUID");
          ds.PropertiesToLoad.Add("distinguishedName");
          SearchResult result = null;

          result = ds.FindOne();

          if (result != null)
          {
            foreach (string strPropertyName in result.Properties.PropertyNames)
            {
              if (strPropertyName.ToUpper() == "objectGUID".ToUpper())
              {
                byte[] objectGuid = (byte[])(result.Properties["objectGUID"][0]);
                StringBuilder strGuid = new StringBuilder();
                for (int i = 0; i < objectGuid.Length; i++)
                {
                  strGuid.Append(String.Format("{0:x2}", (int)(objectGuid[i])));
                }
                m_log.Info("==> GetGroupGUID(), find a group from AD server. GroupName=" +
                                       groupName + ", ObjectGUID=" + strGuid.ToString());
                // GUIDs use the same dash-free byte-order hex form as GetUserInfo, so values from
                // both methods can be compared directly.
                lstGroupGUIDs.Add(strGuid.ToString());
              }
            } //end of foreach
          }
          else
          {
            m_log.Info("==> GetGroupGUID(), Can't find AD group by Name. GroupName=" + groupName);
          }
        }

      }
      catch (Exception e)
      {
        // An exception stops the loop; the GUIDs found before it stay in lstGroupGUIDs even though
        // false is returned.
        m_log.Error("An exception occurs while access AD", e);
        bResult = false;
      }
      finally
      {
        if (ds != null)
        {
          ds.Dispose();
        }
        if (de != null)
        {
          de.Close();
        }
      }

      m_log.Info("<== GetGroupGUID(), bResult = " + bResult);

      return bResult;
    }

  }
}
