/*
 * Contract for IIS site cleanup under SiteId that clears an ISAPI/CGI restriction and removes
 * virtual directories.
 */
using RenmeNo.Modules;

namespace RenmeNo.Interfaces
{
    public interface IWeb
    {
        long SiteId { get; }
        Adapter ClearIsapiCgiRestriction(string strDescription);
        /// <summary>
        /// params accepts any number of virtual directory names.
        /// </summary>
        Adapter RemoveVirtualDir(string strApplicationNmae, string strApplicationPool, params string[] strVirtualDirs);
    }
}
