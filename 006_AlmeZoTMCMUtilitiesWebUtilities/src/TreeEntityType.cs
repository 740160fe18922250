/*
 * Tree entity kinds 1 to 8; Folder aliases Folders at 1, and no member has 0.
 */
namespace AlmeZo.TMCM.Utilities.WebUtilities
{
    public enum TreeEntityType
    {
        Folders = 1,
        Server = 2,
        Domain = 3,
        Client = 4,
        Cluster = 5,
        // The UI types 045 (ACLProvider.MappingTypeFromUIToDM) maps.
        Folder = Folders, Global = 6, OfficeScan = 7, CoreDomain = 8
    }
}
