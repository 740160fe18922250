/*
 * Permission levels as HTTP verbs: read-only is PUT, writable is POST.
 */
namespace AlmeZo.TMCM.SDK.OSCE_iAC.Constants
{
    public class PermissionCollections
    {
        public const string READ_ONLY = "PUT";
        public const string WRITABLE = "POST";
    }
}
