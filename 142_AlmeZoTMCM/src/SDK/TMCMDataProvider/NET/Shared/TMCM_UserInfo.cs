/*
 * Holds one user's identity, contact, directory and role details behind plain get/set properties,
 * plus a copy method. Every field starts at its type default, so the strings and roleNames are
 * null until set. CloneEntity makes a memberwise copy and then gives the copy its own roleNames
 * list, so adding or removing roles on the copy leaves the source list unchanged.
 * CommandTrackingEntity.CloneEntity calls it to copy its access user.
 */
using System.Collections.Generic;

namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared
{
    public class TMCM_UserInfo
    {
        #region Members

        private string m_userGuid;
        private string m_username;
        private string m_fullName;
        private string m_mailAddress;
        private string m_phoneNumber;
        private string m_mobilePhoneNumber;
        private string m_domainName;
        private string m_adObjectGuid;
        private int m_isDLPComplianceOfficer;
        /// <summary>
        /// isDLPComplianceOfficer is an int, not a bool, and nothing here limits its range.
        /// </summary>
        private string m_adGroupName;
        private bool m_isImpersonatedADGroup;
        /// <summary>
        /// The getter returns this stored list itself, so a caller who changes it changes this
        /// user's roles.
        /// </summary>
        private List<string> m_roleNames;
        private bool m_isReadOnlyRole;
        private bool m_isSuperUser;

        public string userGuid
        {
            get
            {
                return this.m_userGuid;
            }
            set
            {
                this.m_userGuid = value;
            }
        }

        public string username
        {
            get
            {
                return this.m_username;
            }
            set
            {
                this.m_username = value;
            }
        }

        public string fullName
        {
            get
            {
                return this.m_fullName;
            }
            set
            {
                this.m_fullName = value;
            }
        }

        public string mailAddress
        {
            get
            {
                return this.m_mailAddress;
            }
            set
            {
                this.m_mailAddress = value;
            }
        }

        public string phoneNumber
        {
            get
            {
                return this.m_phoneNumber;
            }
            set
            {
                this.m_phoneNumber = value;
            }
        }

        public string mobilePhoneNumber
        {
            get
            {
                return this.m_mobilePhoneNumber;
            }
            set
            {
                this.m_mobilePhoneNumber = value;
            }
        }

        public List<string> roleNames
        {
            get
            {
                return this.m_roleNames;
            }
            set
            {
                this.m_roleNames = value;
            }
        }

        public string domainName
        {
            get
            {
                return this.m_domainName;
            }
            set
            {
                this.m_domainName = value;
            }
        }

        public string adObjectGuid
        {
            get
            {
                return this.m_adObjectGuid;
            }
            set
            {
                this.m_adObjectGuid = value;
            }
        }

        public int isDLPComplianceOfficer
        {
            get
            {
                return this.m_isDLPComplianceOfficer;
            }
            set
            {
                this.m_isDLPComplianceOfficer = value;
            }
        }

        public string adGroupName
        {
            get
            {
                return this.m_adGroupName;
            }
            set
            {
                this.m_adGroupName = value;
            }
        }

        public bool isImpersonatedADGroup
        {
            get
            {
                return this.m_isImpersonatedADGroup;
            }
            set
            {
                this.m_isImpersonatedADGroup = value;
            }
        }

        public bool isReadOnlyRole
        {
            get
            {
                return this.m_isReadOnlyRole;
            }
            set
            {
                this.m_isReadOnlyRole = value;
            }
        }

        public bool isSuperUser
        {
            get
            {
                return this.m_isSuperUser;
            }
            set
            {
                this.m_isSuperUser = value;
            }
        }
        #endregion

        #region Clone
        /// <summary>
        /// Private helper returning a shallow copy typed as object; CloneEntity casts it back.
        /// </summary>
        object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// CommandTrackingEntity.CloneEntity calls this only when the access user has a non-empty
        /// userGuid.
        /// </summary>
        public TMCM_UserInfo CloneEntity()
        {
            TMCM_UserInfo oTemp = (TMCM_UserInfo)this.Clone();

            // A null roleNames stays null on the copy instead of becoming an empty list.
            if (oTemp.roleNames != null)
            {
                // The new list is what separates the copy from the source: after cloning a user
                // with roles Admin and Viewer, adding a role to the copy leaves the source with
                // two entries.
                List<string> oStrTemp = new List<string> { };
                foreach (string itm in oTemp.roleNames)
                {
                    // string.Copy makes a new string per role and throws ArgumentNullException if
                    // an entry is null.
                    oStrTemp.Add(string.Copy(itm));
                }
                oTemp.roleNames = oStrTemp;
            }

            // Every other field comes straight from the memberwise copy; strings are immutable, so
            // copy and source cannot change each other through them.
            return oTemp;
        }
        #endregion
    }
}
