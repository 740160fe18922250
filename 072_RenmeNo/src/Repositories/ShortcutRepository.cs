/*
 * Creates and removes shortcuts under the all-users Start Menu Programs folder. Every method
 * resolves its folder through funcStartMenu, so a null or empty name means Programs itself and any
 * other name a subfolder of it. CreateUrl writes an Internet shortcut file by hand, Create builds
 * a .lnk through the Windows Script Host, and DeleteAll removes a resolved folder recursively.
 * Each method returns Success when it finishes, and failures surface as exceptions.
 */
using RenmeNo.Commons;
using System;
using IWshRuntimeLibrary;
using RenmeNo.Modules;
using System.IO;
using System.Text;
using RenmeNo.Interfaces;
using RenmeNo.Enums;
using System.Security.AccessControl;
using System.Security.Principal;

namespace RenmeNo.Repositories
{
 
    public class ShortcutRepository : BaseLib, IShortcut
    {
        /// <summary>
        /// For example, "Tools" resolves to &lt;CommonStartMenu&gt;\Programs\Tools.
        /// </summary>
        Func<string, string> funcStartMenu = 
            new Func<string, string>(
                startMenu => 
                string.IsNullOrEmpty(startMenu)?
                System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonStartMenu), "Programs"):
                System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonStartMenu), "Programs", startMenu)
                );
        public ShortcutRepository(System.Action<LogLevelEx, string> Log) : base(Log)
        {
        }      

        AdapterBase IShortcut.CreateUrl(string startMenu,string linkName, string linkUrl,string IconFile)
        {
            startMenu = funcStartMenu(startMenu);

            if (!System.IO.Directory.Exists(startMenu))
            {
                System.IO.Directory.CreateDirectory(startMenu);
            }

            var filePath = startMenu +  "\\" + linkName +".url";
            if (System.IO.File.Exists(filePath))
            {
                System.IO.File.Delete(filePath);
            }

            // The file is created empty first so its access rules can be changed before any
            // content is written. The StreamWriter below then truncates this same file and keeps
            // the added rule.
            System.IO.File.Create(filePath).Dispose();

            FileInfo oFileInfo = new FileInfo(filePath);
           
            FileSecurity oFileSecurity = oFileInfo.GetAccessControl();

            // WorldSid is the Everyone group, which gets read and execute access.
            SecurityIdentifier oMySID = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

            oFileSecurity.AddAccessRule(
                new FileSystemAccessRule(
                    oMySID, 
                    FileSystemRights.ReadAndExecute, 
                    AccessControlType.Allow));

            oFileInfo.SetAccessControl(oFileSecurity);

            // 建立快捷方式
            using (var writer = new StreamWriter(filePath, false,Encoding.Unicode))
            {
                // Written as UTF-16 through Encoding.Unicode, overwriting the empty file.
                writer.WriteLine("[InternetShortcut]");
                writer.WriteLine("URL=" + linkUrl);
                if (!string.IsNullOrEmpty(IconFile))
                {
                    writer.WriteLine("IconFile=" + IconFile);
                    writer.WriteLine("IconIndex=0");
                    writer.WriteLine("HotKey=0");
                    writer.WriteLine("IDList=");
                }
                writer.Flush();
            }

            return new AdapterBase(ResultState.Success);
        }

        AdapterBase IShortcut.Create(string startMenu, string PathLink, ShortcutModel shortcutModel)
        {
            startMenu = funcStartMenu(startMenu);

            if (!System.IO.Directory.Exists(startMenu))
            {
                System.IO.Directory.CreateDirectory(startMenu);
            }

            if (!string.IsNullOrEmpty(shortcutModel.WorkingDirectory)) {
                if (!System.IO.Directory.Exists(shortcutModel.WorkingDirectory)) { System.IO.Directory.CreateDirectory(shortcutModel.WorkingDirectory); }
            }
            

            WshShell wsh = new WshShell();

            // CreateShortcut opens an existing .lnk at this path. The ?? fallbacks below therefore
            // keep its current Description, Hotkey and IconLocation when the model leaves them
            // null, while the other four properties are always overwritten.
            IWshShortcut shortcut = (IWshShortcut)wsh.CreateShortcut(System.IO.Path.Combine(startMenu, PathLink + ".lnk"));

            shortcut.Arguments = shortcutModel.Arguments;
            shortcut.Description = shortcutModel.Description ?? shortcut.Description;
            shortcut.Hotkey = shortcutModel.Hotkey ?? shortcut.Hotkey;
            shortcut.IconLocation = shortcutModel.IconLocation ?? shortcut.IconLocation;
            shortcut.TargetPath = shortcutModel.TargetPath;
            shortcut.WindowStyle = shortcutModel.WindowStyle;
            shortcut.WorkingDirectory = shortcutModel.WorkingDirectory;


            // Nothing reaches disk until Save.
            shortcut.Save();
            return new AdapterBase(ResultState.Success);
        }

        AdapterBase IShortcut.DeleteAll(string FolderName)
        {
            string path = funcStartMenu(FolderName);

            if (System.IO.Directory.Exists(path))
            {
                // Removes the folder and everything in it. A missing folder still returns Success.
                System.IO.Directory.Delete(path, true);    
            }

            return new AdapterBase(ResultState.Success);
        }
    }
}
