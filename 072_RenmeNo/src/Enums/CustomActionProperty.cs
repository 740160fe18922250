// Names of the MSI properties the dialogs copy to the custom actions (DialogCopyPropertiesAttribute).
namespace RenmeNo.Enums
{
    public static class CustomActionProperty
    {
        public enum PropertyEnum
        {
            TMWRS_HOSTPLUGINSERVICEPORT_DEFAULT_VALUE
        }
    }
}
