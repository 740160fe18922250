/*
 * Makes sure folders exist, grants the Everyone group rights on a folder, and deletes folder
 * trees, reporting each outcome in an Adapter or AdapterBase. AddPermission follows the same read,
 * modify and write-back pattern as the file version, but it builds a rule that flows down to the
 * folder's contents.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using RenmeNo.Attributes;
using RenmeNo.Commons;
using RenmeNo.Enums;
using RenmeNo.Interfaces;
using RenmeNo.Modules;

namespace RenmeNo.Repositories
{
    public class FolderRepository : BaseLib, IFolder, IFileModeType
    {
        public FolderRepository(Action<LogLevelEx, string> Log) : base(Log) { }


        /// <summary>
        /// CreateDirectory also creates any missing parent folders; an existing folder is left
        /// alone and still gives Success.
        /// </summary>
        [AdapterBaseErrorHandle]
        AdapterBase IFolder.GuaranteeFolderExist(string szDir)
        {
            if (!Directory.Exists(szDir))
            {
                Directory.CreateDirectory(szDir);
            }

            return new AdapterBase(ResultState.Success);
        }

        /// <summary>
        /// ContainerInherit together with ObjectInherit carries the rule to subfolders and files,
        /// and InheritOnly keeps it off the folder itself, so only the contents gain the rights. A
        /// missing folder returns Success unchanged. If ModifyAccessRule fails, nothing is written
        /// and the result is Fail with a message.
        /// </summary>
        Adapter IFileModeType.AddPermission(string strPath, FileSystemRights rights)
        {
            Adapter adapter = new Adapter(ResultState.Success);
            if (Directory.Exists(strPath))
            {
                FileSystemAccessRule fileSysmAccessRule =
                    new FileSystemAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null),
                                            rights,
                                            InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                                            PropagationFlags.InheritOnly,
                                            AccessControlType.Allow);

                bool bAddSuccess = false;
                DirectoryInfo _directoryInfo = new DirectoryInfo(strPath);
                // The modified security object is applied back to the folder here.
                DirectorySecurity directorySecurity = _directoryInfo.GetAccessControl(AccessControlSections.Access);
                directorySecurity.ModifyAccessRule(AccessControlModification.Set, fileSysmAccessRule, out bAddSuccess);
                if (bAddSuccess)
                {
                    _directoryInfo.SetAccessControl(directorySecurity);
                }

                if (!bAddSuccess)
                {
                    adapter.State = ResultState.Fail;
                    adapter.Outstring = $"Fail to add permission '{rights.ToString()}' to folder '{strPath}'";
                }
            }
            return adapter;
        }
        AdapterBase IFolder.Delete(string path, bool recursive)
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(path);
                di.Delete(true);
                return new AdapterBase(ResultState.Success);
            }
            catch (Exception)
            {
                return new AdapterBase(ResultState.Success);

            }

        }
    }
}
