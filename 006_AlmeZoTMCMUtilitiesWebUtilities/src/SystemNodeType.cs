namespace AlmeZo.TMCM.Utilities.WebUtilities
{
    public enum SystemNodeType
    {
        /// <summary>
        /// Explicit values starting at 1.
        /// </summary>
        Root = 1,
        LocalFolder = 2,
        CascadingFolder = 3,
        NewEntity = 4,
        // named by 002's JumpQueryGenerator (the directory root it limits a jump query to)
        Directory = 5
    }
}
