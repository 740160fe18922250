/*
 * Contract that grants FileSystemRights on a path and returns an Adapter.
 */
using System.Security.AccessControl;
using RenmeNo.Modules;

namespace RenmeNo.Interfaces
{
    public interface IFileModeType
    {
        Adapter AddPermission(string strPath, FileSystemRights rights);
    }
}
