using System;
using System.Collections.Generic;

namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared
{
    /// <summary>
    /// Notification entity.
    /// </summary>
    public class NotificationEntity
    {
        #region Member
        /// <summary>
        /// Starts null, and stays null until a value is assigned.
        /// </summary>
        string m_AttachedFileName = null;
        Dictionary<string, string> m_NotificationTaskData = null;
        #endregion

        /// <summary>
        /// [Optional]The attached file content.
        /// </summary>
        public byte[] AttachedFile
        {
            get;
            set;
        }

        /// <summary>
        /// [Optional]The attached file name.
        /// </summary>
        public string AttachedFileName
        {
            get { return this.m_AttachedFileName; }
            // Leading and trailing whitespace is trimmed, so a null value cannot be assigned.
            set { this.m_AttachedFileName = value.Trim(); }
        }

        /// <summary>
        /// [Required]The event ID names.
        /// Seperate by comma as split character.
        /// </summary>
        public string EventID
        {
            // Several event names go in one string, separated by commas.
            get;
            set;
        }

        /// <summary>
        /// [Optional]Data dictionary of the notification task.
        /// </summary>
        public Dictionary<string, string> NotificationTaskData
        {
            // Created on first read, so this never returns null, even after null has been
            // assigned.
            get 
            {
                if (this.m_NotificationTaskData == null) this.m_NotificationTaskData = new Dictionary<string, string>();

                return this.m_NotificationTaskData;
            }
            set { this.m_NotificationTaskData = value; }
        }
    }
}
