namespace AlmeZo.TMCM.Utilities.WebUtilities
{
    public enum ObjectCategory
    {
        /// <summary>
        /// Implicit ordinals: ADUser is 0 and ADGroup is 1.
        /// </summary>
        ADUser,
        ADGroup,
        // The name 064 (WidgetSettingReplicator) passes when it creates AD accounts.
        Group = ADGroup
    }

}
