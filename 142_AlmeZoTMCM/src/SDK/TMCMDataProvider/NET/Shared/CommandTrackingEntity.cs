using System;
using System.Collections.Generic;

namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared
{
    /// <summary>
    /// Holds one command request: the user who runs it, the message ID, optional XML parameters and
    /// the per-item tracking records.
    /// </summary>
    public class CommandTrackingEntity
    {
        #region Members
        private string m_CommandTrackingID = string.Empty;
        private TMCM_UserInfo m_AccessUser = new TMCM_UserInfo();
        private int m_MessageID = 0;
        private string m_Parameters = string.Empty;
        private List<CommandItemTrackingEntity> m_Items = new List<CommandItemTrackingEntity>();
        #endregion

        #region Clone
        /// <summary>
        /// Shallow copy: the new object shares AccessUser and the Items list with the source until
        /// CloneEntity replaces them.
        /// </summary>
        object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// AccessUser and Items must not be null here, or this method throws
        /// NullReferenceException.
        /// </summary>
        public CommandTrackingEntity CloneEntity()
        {
            CommandTrackingEntity oTemp = (CommandTrackingEntity)this.Clone();

            // When userGuid is null or empty the user is not copied, so the clone and the original
            // share the same TMCM_UserInfo instance.
            if (!String.IsNullOrEmpty(oTemp.AccessUser.userGuid))
            {
                oTemp.AccessUser = oTemp.AccessUser.CloneEntity();
            }

            // A new list is built so that adding or removing items on the clone leaves the
            // source's list untouched.
            List<CommandItemTrackingEntity> oItemTemp = new List<CommandItemTrackingEntity> { };
            foreach (CommandItemTrackingEntity item in oTemp.Items)
            {
                oItemTemp.Add(item.CloneEntity());
            }
            oTemp.Items = oItemTemp;

            return oTemp;
        } 
        #endregion

        /// <summary>
        /// (Optional)The tracking ID and there should not repeat in each command.
        /// If tracking ID is empty, system will assign new GUID instead.
        /// </summary>
        public string CommandTrackingID
        {
            get { return this.m_CommandTrackingID; }
            set { this.m_CommandTrackingID = value; }
        }

        /// <summary>
        /// [Required]The TMCM user to execute this command.
        /// </summary>
        public TMCM_UserInfo AccessUser
        {
            get { return this.m_AccessUser; }
            set { this.m_AccessUser = value; }
        }

        /// <summary>
        /// [Required]The message ID of TMCM command.
        /// </summary>
        public int MessageID
        {
            get { return this.m_MessageID; }
            set { this.m_MessageID = value; }
        }

        /// <summary>
        /// (Optional)The XML parameters for feature.
        /// </summary>
        public string Parameters
        {
            get { return this.m_Parameters; }
            set { this.m_Parameters = value; }
        }

        /// <summary>
        /// [Required]The entity should operated.
        /// Max count is 100.
        /// </summary>
        public List<CommandItemTrackingEntity> Items
        {
            get { return this.m_Items; }
            set { this.m_Items = value; }
        }
    }
}
