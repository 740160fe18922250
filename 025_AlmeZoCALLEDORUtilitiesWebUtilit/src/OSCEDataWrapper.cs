/*
 * Builds the ordered form-field lists (key/value pairs) that the role, user, feedback, timeout and
 * proxy operations of the OSCE server take, and returns them to the caller without sending
 * anything. Each builder starts with an "id" pair whose fixed number differs per method, and some
 * keys repeat (chkItems, viewableDomain), which a list allows and a dictionary would not. The
 * save-user builder resolves an entity guid and then calls GetOSCEScopePostData. That method reads
 * the entity tree from the CM database and hands the table to the recursive CalcFullAccessNodes,
 * which fills in access flags and traverse paths before each row is flattened to one string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices;
using AlmeZo.CALLEDOR.Utilities.Web;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.SingleConsoleUtility
{
  /// <summary>
  /// Stateless: every member is static, and the only shared field is the logger.
  /// </summary>
  public class OSCEDataWrapper
  {
    /// <summary>
    /// Menu ids from the console are translated through the id mapping table; ids with no mapping
    /// are dropped rather than sent empty.
    /// </summary>
    public static List<KeyValuePair<string, string>> GetOSCEPostDataForSaveRole(string strRoleName, string strDescription, string[] selectedMenuList, bool bIsEdit, IDMappingWrapper idw)
    {
      List<KeyValuePair<string, string>> pairList = new List<KeyValuePair<string, string>>();
      pairList.Add(new KeyValuePair<string, string>("id", "13903"));
      pairList.Add(new KeyValuePair<string, string>("txtRoleName", strRoleName));
      pairList.Add(new KeyValuePair<string, string>("txtRoleDesc", strDescription));
      List<string> opList = new List<string>();
      // selectedMenuList must not be null, since a foreach over null throws
      // NullReferenceException.
      foreach (string selectedMenuID in selectedMenuList)
      {
        string osceMenuStringId = idw.GetNamebyStringIDFromIDMappingTable(selectedMenuID, "SLF_PRODUCT_TVCS", "SingleConsoleMenuID");
        if (!String.IsNullOrEmpty(osceMenuStringId))
        {
          opList.Add(osceMenuStringId);
        }
      }
      // For example, mapped names "X" and "Y" give selOps "X;Y"; if nothing mapped, selOps is the
      // empty string.
      pairList.Add(new KeyValuePair<string, string>("selOps", String.Join(";", opList.ToArray())));
      pairList.Add(new KeyValuePair<string, string>("isEdit", bIsEdit ? "true" : "false"));
      pairList.Add(new KeyValuePair<string, string>("copyFrom", ""));

      return pairList;
    }

    /// <summary>
    /// Adds one chkItems pair per name, keeping duplicates and order; an empty array yields only
    /// the id pair.
    /// </summary>
    public static List<KeyValuePair<string, string>> GetOSCEPostDataForDeleteRole(string[] roleNameList)
    {
      List<KeyValuePair<string, string>> pairList = new List<KeyValuePair<string, string>>();
      pairList.Add(new KeyValuePair<string, string>("id", "13904"));
      foreach (string roleName in roleNameList)
      {
        pairList.Add(new KeyValuePair<string, string>("chkItems", roleName));
      }

      return pairList;
    }

    /// <summary>
    /// Returns an empty list, not null, when no entity guid can be found; the fields built up to
    /// that point are then discarded.
    /// </summary>
    public static List<KeyValuePair<string, string>> GetOSCEPostDataForSaveUser(CALLEDOR_MembershipUser editUser, bool bIsADUser, bool bIsEdit, string OSCEGuid, string[] selectedNodeList)
    {
      EncryptDecrypt encrypter = new EncryptDecrypt();

      string userName = editUser.UserName;
      string password = String.Empty;
      string oldPassword = String.Empty;
      string entityGuid = String.Empty;

      // AD users send no passwords, so both password fields stay empty; native users send the
      // encrypted values.
      if (bIsADUser)
      {
        // Strips the domain and its separator from the stored name: UserName "CORP\jdoe" with
        // DomainName "CORP" gives Substring(5) = "jdoe". UserName must be at least
        // DomainName.Length + 1 characters long, or Substring throws.
        userName = editUser.UserName.Substring(editUser.DomainName.Length + 1);
      }
      else
      {
        password = encrypter.NewEncryptStr(editUser.GetModifiedPwd());
        // With no old password on record, the encrypted new password is sent in both fields.
        if (String.IsNullOrEmpty(editUser.GetOldPassword()))
        {
          oldPassword = password;
        }
        else
        {
          oldPassword = encrypter.NewEncryptStr(editUser.GetOldPassword());
        }
      }

      string roleName = "";
      // When no new role is set, the first role that does not compare equal to "_DefaultUsers" is
      // used, and the role stays "" if that is the only role. NewRoleName must not be null,
      // because the Length check would then throw.
      if (editUser.NewRoleName == "" || editUser.NewRoleName.Length == 0)
      {
        for (int indexOfRole = 0; indexOfRole < editUser.RoleNames.Count; indexOfRole++)
        {
          if (editUser.RoleNames[indexOfRole].CompareTo("_DefaultUsers") != 0)
          {
            roleName = editUser.RoleNames[indexOfRole];
            break;
          }
        }
      }
      else
      {
        roleName = editUser.NewRoleName;
      }

      List<KeyValuePair<string, string>> pairList = new List<KeyValuePair<string, string>>();
      pairList.Add(new KeyValuePair<string, string>("id", "13963"));
      pairList.Add(new KeyValuePair<string, string>("isNative", bIsADUser ? "false" : "true"));
      pairList.Add(new KeyValuePair<string, string>("isEnabled", "true"));
      pairList.Add(new KeyValuePair<string, string>("txtusername", userName));
      pairList.Add(new KeyValuePair<string, string>("txtdomain", editUser.DomainName));
      pairList.Add(new KeyValuePair<string, string>("txtemail", editUser.MailAddress));
      pairList.Add(new KeyValuePair<string, string>("txtfullname", editUser.FullName));
      pairList.Add(new KeyValuePair<string, string>("role", roleName));
      pairList.Add(new KeyValuePair<string, string>("isEdit", bIsEdit ? "true" : "false"));
      pairList.Add(new KeyValuePair<string, string>("txtpassword", password));
      pairList.Add(new KeyValuePair<string, string>("txtoldpassword", oldPassword));

      // Without a guid from the caller, the first row of the local server info supplies it.
      if (String.IsNullOrEmpty(OSCEGuid))
      {
        DataTable oscetable = SingleSignOnUtility.GetLocalOSCEInfo();
        if (oscetable.Rows.Count > 0)
        {
          entityGuid = oscetable.Rows[0]["EI_EntityID"].ToString();
        }
        else
        {
          m_logger.Debug("There is not any local OfficeScan server information!");
          return new List<KeyValuePair<string, string>>();
        }
      }
      else
      {
        entityGuid = OSCEGuid;
      }

      // generate the permission information
      if (selectedNodeList != null && selectedNodeList.Length > 0)
      {
        string[] scopePostDataList = GetOSCEScopePostData(entityGuid, selectedNodeList);
        foreach (string scopePostData in scopePostDataList)
        {
          pairList.Add(new KeyValuePair<string, string>("viewableDomain", scopePostData));
        }
      }

      return pairList;
    }

    /// <summary>
    /// Same shape as role deletion, plus a fixed isFromRemote flag after the names.
    /// </summary>
    public static List<KeyValuePair<string, string>> GetOSCEPostDataForDeleteUser(string[] userNameList)
    {
      List<KeyValuePair<string, string>> pairList = new List<KeyValuePair<string, string>>();
      pairList.Add(new KeyValuePair<string, string>("id", "13955"));
      foreach (string userName in userNameList)
      {
        pairList.Add(new KeyValuePair<string, string>("chkItems", userName));
      }
      pairList.Add(new KeyValuePair<string, string>("isFromRemote", "true"));

      return pairList;
    }

    /// <summary>
    /// Get the scope of the user role
    /// string[] userRoleScope = {"guid1,2,restrictedguid1;restrictedguid2", 
    ///                       "guid2,1,restrictedguid"
    ///                       "guid3,0; , ; ,"};
    /// entity Guid,
    /// the access value, {0 = Hide, 1 = Partial, 2 = View},
    /// the ID of restricted child domain
    /// </summary>
    /// <param name="strEntityGuid">entity guid of the OfficeScan server</param>
    /// <param name="selectedNodeList">current selected node in CM</param>
    /// <returns>the permission value of the user</returns>
    private static string[] GetOSCEScopePostData(string strEntityGuid, string[] selectedNodeList)
    {
      // Collects one "Guid,AccessFlag,TraversePath" string per tree row, in LeftIndex order.
      List<string> postDataList = new List<string>();

      List<string> nodeParameterNames = new List<string>();
      for (int indexOfNode = 0; indexOfNode < selectedNodeList.Length; indexOfNode++)
      {
        // Each selected node id becomes its own SQL parameter, so three nodes produce
        // "@node0,@node1,@node2" inside the IN list rather than raw values in the text.
        nodeParameterNames.Add("@node" + indexOfNode);
      }
      // With no nodes the list becomes IN (NULL), which matches no row, so every AccessFlag starts
      // at 0.
      string strNodeParameters = nodeParameterNames.Count > 0 ? String.Join(",", nodeParameterNames.ToArray()) : "NULL";

      // Reads the tree under the agent, leaving out tree nodes of type 4. The row whose entity id
      // equals the agent id is the root: it is labeled with the same constant strRootPath holds
      // and gets path 'Null'. Its children get that constant as ParentGuid, and every other path
      // starts from it. Selected nodes start with AccessFlag 2, the rest with 0, and
      // LeftIndex/RightIndex are nested-set bounds used to find descendants.
      string strRowsFromTreeTable = String.Format(
        "SELECT" +
        "  CASE tb_EntityInfo.EI_EntityID" +
        "  WHEN tb_EntityInfo.EI_AgentID" +
        "  THEN '00000000-0000-0000-0000-000000000000'" +
        "  ELSE CONVERT(CHAR(36),dbo.fn_TUID2UUID(tb_EntityInfo.EI_EntityID))" +
        "  END AS Guid," +
        "  CASE tb_EntityInfo.EI_ParentID" +
        "  WHEN tb_EntityInfo.EI_AgentID" +
        "  THEN '00000000-0000-0000-0000-000000000000'" +
        "  ELSE CONVERT(CHAR(36),dbo.fn_TUID2UUID(tb_EntityInfo.EI_ParentID))" +
        "  END AS ParentGuid," +
        "  tb_Tree.LeftIndex," +
        "  tb_Tree.RightIndex," +
        "  CASE WHEN tb_EntityInfo.EI_EntityID IN ({0}) THEN 2 ELSE 0 END AS AccessFlag," +
        "  CASE tb_EntityInfo.EI_EntityID" +
        "  WHEN tb_EntityInfo.EI_AgentID" +
        "  THEN 'Null'" +
        "  ELSE '00000000-0000-0000-0000-000000000000'" +
        "  END AS TraversePath" +
        " FROM" +
        "  tb_EntityInfo, tb_Tree, tb_TreeNode" +
        " WHERE" +
        "  tb_EntityInfo.EI_AgentID = @agentId AND" +
        "  tb_Tree.Guid = tb_EntityInfo.EI_EntityID AND" +
        "  tb_TreeNode.Guid = tb_EntityInfo.EI_EntityID AND" +
        "  tb_TreeNode.Type != 4" +
        " ORDER BY tb_Tree.LeftIndex",
        strNodeParameters);
      m_logger.DebugFormat("sql statement = {0}", strRowsFromTreeTable);

      string connectionString = new WebConnectionStrings("db_CMConnectionString").GetConnectionString();
      using (SqlConnection conn = new SqlConnection(connectionString))
      {
        using (SqlCommand command = new SqlCommand(strRowsFromTreeTable, conn))
        {
          for (int indexOfNode = 0; indexOfNode < nodeParameterNames.Count; indexOfNode++)
          {
            command.Parameters.AddWithValue(nodeParameterNames[indexOfNode], (object)selectedNodeList[indexOfNode] ?? DBNull.Value);
          }
          command.Parameters.AddWithValue("@agentId", (object)strEntityGuid ?? DBNull.Value);

          using (SqlDataAdapter adapter = new SqlDataAdapter(command))
          {
            DataTable dt = new DataTable();
            adapter.Fill(dt);

            string strRootPath = "00000000-0000-0000-0000-000000000000";
            // The root row must be present in dt, or the [0] lookup in CalcFullAccessNodes throws.
            CalcFullAccessNodes(strRootPath, ref dt);

            foreach (DataRow dr in dt.Rows)
            {
              // A row three levels down, whose children are partly selected, becomes, for example,
              // "g3,1,<root>;g1;g2".
              postDataList.Add(String.Format("{0},{1},{2}", dr["Guid"], dr["AccessFlag"], dr["TraversePath"]));
            }
          }
        }
      }

      return postDataList.ToArray();
    }

    // return cumulative value of child nodes. used to calculate the access level of their parent node.
    private static int CalcFullAccessNodes(string strEntityGuid, ref DataTable dt)
    {
      // Sum of the children's returned flags; each child contributes 0, 1 or 2.
      int iTotalChildNode = 0;
      // Guid values are unique per row, so this finds the node itself.
      DataRow dr = dt.Select(String.Format("Guid = '{0}'", strEntityGuid))[0];
      // Non-root nodes append their guid to every descendant's path. Because recursion runs
      // top-down, a node under root→A→B ends with the path "<root>;A;B", and the root's own path
      // stays 'Null'.
      if (strEntityGuid != "00000000-0000-0000-0000-000000000000")
      {
        // Descendants are the rows whose nested-set bounds lie strictly inside this node's bounds.
        DataRow[] sr = dt.Select(String.Format("LeftIndex > {0} AND RightIndex < {1}", dr["LeftIndex"], dr["RightIndex"]));
        foreach (DataRow s in sr)
        {
          s["TraversePath"] = String.Format("{0};{1}", s["TraversePath"], strEntityGuid);
        }
      }

      // The root row also carries the root constant as ParentGuid, so without the Guid <> filter
      // the root would count as its own child and recurse forever.
      DataRow[] cdr = dt.Select(String.Format("ParentGuid = '{0}' AND Guid <> '00000000-0000-0000-0000-000000000000'", strEntityGuid));
      foreach (DataRow d in cdr)
      {
        iTotalChildNode = iTotalChildNode + CalcFullAccessNodes(d["Guid"].ToString(), ref dt);
      }

      // A leaf keeps the flag the query gave it: 2 if it was selected, else 0.
      if (cdr.Length == 0)
      {
        return (int)dr["AccessFlag"];
      }

      // Parents are recomputed from their children, overriding their own selection. Three children
      // returning 2, 2, 2 sum to 6 = 3*2, giving 2; returns of 2, 0, 0 sum to 2, giving 1
      // (partial); all zeros give 0 even if the parent itself was selected.
      if (iTotalChildNode == cdr.Length * 2)
      {
        dr["AccessFlag"] = 2;
        return 2;
      }
      else if (iTotalChildNode == 0)
      {
        dr["AccessFlag"] = 0;
        return 0;
      }
      else
      {
        dr["AccessFlag"] = 1;
        return 1;
      }
    }

    public static List<KeyValuePair<string, string>> GetOSCEPostDataForRetrieveFeedback()
    {
      List<KeyValuePair<string, string>> pairList = new List<KeyValuePair<string, string>>();
      pairList.Add(new KeyValuePair<string, string>("id", "2602"));

      return pairList;
    }

    public static List<KeyValuePair<string, string>> GetOSCEPostDataForSaveFeedback(FeedbackSettingObject feedbackSettingObject)
    {
      List<KeyValuePair<string, string>> pairList = new List<KeyValuePair<string, string>>();
      pairList.Add(new KeyValuePair<string, string>("id", "2603"));
      // Serialized with Json.NET and URL-encoded into the single jsondata field.
      string strFeedbackSettingJsonData = JsonConvert.SerializeObject(feedbackSettingObject);
      m_logger.DebugFormat("JSON data of feedback is {0}", strFeedbackSettingJsonData);
      pairList.Add(new KeyValuePair<string, string>("jsondata", HttpUtility.UrlEncode(strFeedbackSettingJsonData)));
      return pairList;
    }

    /// <summary>
    /// Both values are passed through as given, with no validation or conversion.
    /// </summary>
    public static List<KeyValuePair<string, string>> GetOSCEPostDataForSaveTimeout(string strEnableConsoleTimeout, string strConsoleTimeout)
    {
      List<KeyValuePair<string, string>> pairList = new List<KeyValuePair<string, string>>();
      pairList.Add(new KeyValuePair<string, string>("id", "2451"));
      pairList.Add(new KeyValuePair<string, string>("btnSubmit", "Save"));
      pairList.Add(new KeyValuePair<string, string>("chk_logout", strEnableConsoleTimeout));
      pairList.Add(new KeyValuePair<string, string>("sel_logout", strConsoleTimeout));

      return pairList;
    }

    public static List<KeyValuePair<string, string>> GetOSCEPostDataForRetrieveProxy()
    {
      List<KeyValuePair<string, string>> pairList = new List<KeyValuePair<string, string>>();
      pairList.Add(new KeyValuePair<string, string>("id", "2502"));

      return pairList;
    }

    public static List<KeyValuePair<string, string>> GetOSCEPostDataForSaveProxy(ProxySettingObject proxySettingObject)
    {
      EncryptDecrypt encrypter = new EncryptDecrypt();

      List<KeyValuePair<string, string>> pairList = new List<KeyValuePair<string, string>>();
      pairList.Add(new KeyValuePair<string, string>("id", "2503"));
      // Each non-empty secret field is passed through OSCEServerWrapper.GetMD5HashStr and then
      // NewEncryptStr before serialization; null or empty fields are sent as they are.
      ProxySetting proxySetting = proxySettingObject.Setting;
      if (!String.IsNullOrEmpty(proxySetting.ExternalProxyPassword))
        proxySetting.ExternalProxyPassword = encrypter.NewEncryptStr(OSCEServerWrapper.GetMD5HashStr(proxySetting.ExternalProxyPassword));
      if (!String.IsNullOrEmpty(proxySetting.ClientProxyPassword))
        proxySetting.ClientProxyPassword = encrypter.NewEncryptStr(OSCEServerWrapper.GetMD5HashStr(proxySetting.ClientProxyPassword));
      if (!String.IsNullOrEmpty(proxySetting.InternalProxyPassword))
        proxySetting.InternalProxyPassword = encrypter.NewEncryptStr(OSCEServerWrapper.GetMD5HashStr(proxySetting.InternalProxyPassword));
      if (!String.IsNullOrEmpty(proxySetting.SPSProxyEncryptedUser))
        proxySetting.SPSProxyEncryptedUser = encrypter.NewEncryptStr(OSCEServerWrapper.GetMD5HashStr(proxySetting.SPSProxyEncryptedUser));
      if (!String.IsNullOrEmpty(proxySetting.SPSProxyPassword))
        proxySetting.SPSProxyPassword = encrypter.NewEncryptStr(OSCEServerWrapper.GetMD5HashStr(proxySetting.SPSProxyPassword));
      string strProxySettingJsonData = JsonConvert.SerializeObject(proxySettingObject);
      // Only the length is logged, so the transformed secrets do not reach the debug log.
      m_logger.DebugFormat("JSON data of proxy is prepared, length = {0}", strProxySettingJsonData.Length);
      pairList.Add(new KeyValuePair<string, string>("jsondata", HttpUtility.UrlEncode(strProxySettingJsonData)));
      
      return pairList;
    }

    /// <summary>
    /// Shared by every static method of the class.
    /// </summary>
    private static readonly ILog m_logger = LogManager.GetLogger(typeof(OSCEDataWrapper));
  }
}
