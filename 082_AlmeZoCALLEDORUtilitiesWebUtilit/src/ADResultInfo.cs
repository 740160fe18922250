using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership
{
    /// <summary>
    ///  The class to descript the result of current operation.
    /// </summary>
    public class ADResultInfo
    {
        /// <summary>
        /// Codes default to 0 when a reply omits them, so a missing code reads the same as success.
        /// </summary>
        private int  m_iCALLEDORReturnCode;
        private int m_iLDAPReturnCode;
        private int m_iADSIReturnCode;

        /// <summary>
        ///  return code of CALLEDOR't result.
        /// </summary>
        public int CALLEDORReturnCode
        {
            get 
            {
                return m_iCALLEDORReturnCode; 
            }
            set
            {
                // 0 means success and -1 means failure, both for the service replies and for the
                // direct lookups in ADUserQueryModule.
                m_iCALLEDORReturnCode = value;
            }
        }

        /// <summary>
        ///  return code of LDAP's result.
        /// </summary>
        public int LDAPReturnCode
        {
            get 
            {
                return m_iLDAPReturnCode; 
            }
            set
            {
                m_iLDAPReturnCode = value;
            }
        }

        /// <summary>
        ///  return code of ADSI's result.
        /// </summary>
        public int ADSIReturnCode
        {
            get 
            {
                return m_iADSIReturnCode; 
            }
            set
            {
                m_iADSIReturnCode = value;
            }
        }
    }
}
