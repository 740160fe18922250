/*
 * Contract that ensures a folder exists or deletes it, recursively by default.
 */
using RenmeNo.Modules;

namespace RenmeNo.Interfaces
{
    public interface IFolder
    {
        AdapterBase GuaranteeFolderExist(string szDir);
        AdapterBase Delete(string path, bool recursive = true);
    }
}
