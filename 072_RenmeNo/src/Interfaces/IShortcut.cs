/*
 * Contract for creating Start Menu shortcuts and URL links, and for deleting every shortcut in a
 * folder.
 */
using RenmeNo.Modules;

namespace RenmeNo.Interfaces
{
    public interface IShortcut
    {
        AdapterBase CreateUrl(string startMenu, string linkName, string linkUrl, string IconFile = null);
        AdapterBase Create(string startMenu, string PathLink, ShortcutModel shortcutModel);
        AdapterBase DeleteAll(string FolderName);
    }
}
