using System;
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership {
	/// <summary>
	/// Plain holder for one directory object as returned by the command service or a direct
	/// directory lookup. No field is validated.
	/// </summary>
	public class ADUserInfo{
    private string  m_DomainName;
    private string m_ObjectGuid;
    private string m_BaseDN;
    private string m_AccountID;
    private int    m_IsActivate;
    private int    m_IObjectCategory;
    /// <summary>
    /// Not set by the constructor, so Guid stays null until assigned, unlike the other strings
    /// which start empty.
    /// </summary>
    private string  m_Guid;
    private string m_FullName;

    /// <summary>
    /// Init the member data in ADUserInfo.
    /// </summary>
    public ADUserInfo(){
      m_DomainName      = "";
      m_ObjectGuid      = "";
      m_BaseDN          = "";
      m_AccountID       = "";
      // -1 means no category was given; the XML parser only overwrites it when the value parses as
      // an integer.
      m_IObjectCategory = -1;
      m_FullName = string.Empty;
    }

    public string FullName
    {
      get
      {
        return m_FullName;
      }
      set
      {
        m_FullName = value;
      }
    }
    /// <summary>
    /// The domain name for the current activedirectory object.
    /// </summary>
    public string Domain
    {
      get
      {
        return m_DomainName;
      }
      set
      {
        m_DomainName = value;
      }
    }
    
    /// <summary>
    /// The object GUID for the current activedirectory object.
    /// </summary>
    public string ObjectGuid
    {
      get
      {
        return m_ObjectGuid;
      }
      set
      {
        m_ObjectGuid = value;
      }
    }

    /// <summary>
    /// The base DN for the current activedirectory object.
    /// </summary>
    public string BaseDN
    {
      get
      {
        return m_BaseDN;
      }
      set
      {
        m_BaseDN = value;
      }
    }

    /// <summary>
    /// The object category for the current actodirectory object.
    /// </summary>
    public int ObjectCategory
    {
      get
      {
        return m_IObjectCategory;
      }
      set
      {
        m_IObjectCategory = value;
      }
    }

    /// <summary>
    /// The account ID for the current acitodirectory object.
    /// </summary>
    public string AccountID
    {
      get
      {
        return m_AccountID;
      }
      set
      {
        m_AccountID = value;
      }
    }

    /// <summary>
    /// The extra GUID for the current acitodirectory object.
    /// For example: In AD group, it is groupGUID, in AD OU, it is OUGUID.
    /// </summary>
    public string Guid
    {
      get
      {
        return m_Guid;
      }
      set
      {
        m_Guid = value;
      }
    }

    /// <summary>
    /// The activate status for the current acitodirectory object.
    /// </summary>
    public int IsActivate
    {
      // Read-only here; SetActivate is the only writer. Callers in this module store 0 for
      // disabled and 1 for active, or the raw status parsed from the service reply.
      get
      {
        return m_IsActivate;
      }
    }

    /// <summary>
    /// Set activate status for active directory user.
    /// </summary>
    public void SetActivate( int bActivate )
    {
      m_IsActivate = bActivate;
    }
	}
}
