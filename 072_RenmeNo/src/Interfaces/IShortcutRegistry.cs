/*
 * Contract that looks up the uninstall string for a bundle provider key.
 */
using RenmeNo.Modules;

namespace RenmeNo.Interfaces
{
    public interface IShortcutRegistry
    {
        Adapter GetUninstallString(string BundleProviderKey);
    }
}
