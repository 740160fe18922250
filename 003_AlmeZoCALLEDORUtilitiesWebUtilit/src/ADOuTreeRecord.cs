/*
 * Pairs a GUID with left and right integer indexes.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices
{
    public class ADOuTreeRecord
    {
        public string guid { get; set; }
        public int leftIndex { get; set; }
        public int rightIndex { get; set; }
    }
}
