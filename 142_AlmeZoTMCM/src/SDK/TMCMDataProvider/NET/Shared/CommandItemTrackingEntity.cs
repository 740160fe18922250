namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared
{
    /// <summary>
    /// One tracked entity within a command, with its result status and error text.
    /// </summary>
    public class CommandItemTrackingEntity
    {
        #region Members
        private string m_ItemID = string.Empty;
        private string m_EntityID = string.Empty;
        /// <summary>
        /// A new item starts out with the Success_Success status until a result is set.
        /// </summary>
        private CommandItemTrackingStatus m_Status = CommandItemTrackingStatus.Success_Success;
        private string m_ErrorDescription = string.Empty;
        #endregion

        #region Clone
        object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Every field is a string or an enum, so a memberwise copy shares no object whose contents
        /// can change.
        /// </summary>
        public CommandItemTrackingEntity CloneEntity()
        {
            return (CommandItemTrackingEntity)this.Clone();
        } 
        #endregion

        /// <summary>
        /// (Optional)The tracking ID and there should not repeat in each command.
        /// If tracking ID is empty, system will assign new GUID instead.
        /// </summary>
        public string ItemID
        {
            get { return this.m_ItemID; }
            set { this.m_ItemID = value; }
        }

        /// <summary>
        /// [Read-Only]The entity ID.
        /// </summary>
        public string EntityID
        {
            get { return this.m_EntityID; }
            set { this.m_EntityID = value; }
        }

        /// <summary>
        /// [Read-Only]The status of Commmand item.
        /// </summary>
        public CommandItemTrackingStatus Status
        {
            get { return this.m_Status; }
            set { this.m_Status = value; }
        }

        /// <summary>
        /// [Read-Only]The details about the error.
        /// </summary>
        public string ErrorDescription
        {
            get { return this.m_ErrorDescription; }
            set { this.m_ErrorDescription = value; }
        }
    }
}
