namespace AlmeZo.TMCM.Utilities.WebUtilities
{
    public enum TreeEntityType
    {
        /// <summary>
        /// Explicit values starting at 1.
        /// </summary>
        Folders = 1,
        Server = 2,
        Domain = 3,
        Client = 4,
        Cluster = 5
    }
}
