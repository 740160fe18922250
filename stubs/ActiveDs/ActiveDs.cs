// Stands in for the COM library ActiveDs (Active DS Type Library, Windows only: there is no COM here): the
// NameTranslate object that turns an NT4 name (DOMAIN\user) into its LDAP distinguished name and back,
// done over System.DirectoryServices against the LDAP server at LDAP://<domain> (Init's domain).
using System.DirectoryServices;
using System.Runtime.InteropServices;

namespace ActiveDs
{
    public enum ADS_NAME_INITTYPE_ENUM { ADS_NAME_INITTYPE_DOMAIN = 1, ADS_NAME_INITTYPE_SERVER = 2, ADS_NAME_INITTYPE_GC = 3 }

    public enum ADS_NAME_TYPE_ENUM { ADS_NAME_TYPE_1779 = 1, ADS_NAME_TYPE_NT4 = 3 }

    /// <summary>ADSystemInfo: the code only creates it.</summary>
    public class ADSystemInfoClass { }

    public class NameTranslateClass
    {
        const int E_NOT_FOUND = unchecked((int)0x80072116), E_NO_SUCH_DOMAIN = unchecked((int)0x8007054B);
        string m_domain, m_dn;

        public void Init(int lnSetType, string bstrADsPath) { m_domain = bstrADsPath; }

        public void Set(int lnSetType, string bstrADsPath)
        {
            if (lnSetType == (int)ADS_NAME_TYPE_ENUM.ADS_NAME_TYPE_1779) { m_dn = bstrADsPath; return; }
            string user = bstrADsPath.Substring(bstrADsPath.IndexOf('\\') + 1);
            SearchResult found;
            try
            {
                var search = new DirectorySearcher(new DirectoryEntry("LDAP://" + m_domain), "(sAMAccountName=" + user + ")");
                search.PropertiesToLoad.Add("distinguishedName");
                found = search.FindOne();
            }
            catch (System.Exception e) { throw new COMException(e.Message, E_NO_SUCH_DOMAIN); }
            if (found == null) throw new COMException("Name translation: could not find the name", E_NOT_FOUND);
            m_dn = found.Path.Substring(found.Path.LastIndexOf('/') + 1);
        }

        public string Get(int lnFormatType)
        {
            if (lnFormatType == (int)ADS_NAME_TYPE_ENUM.ADS_NAME_TYPE_1779) return m_dn;
            object sam = new DirectoryEntry("LDAP://" + m_domain + "/" + m_dn).Properties["sAMAccountName"].Value;
            if (sam == null) throw new COMException("Name translation: could not find the name", E_NOT_FOUND);
            return m_domain + "\\" + sam;
        }
    }
}
