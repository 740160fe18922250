using Microsoft.Web.Administration;
using System;
using System.Linq;
using RenmeNo.Commons;
using RenmeNo.Enums;
using RenmeNo.Interfaces;
using RenmeNo.Modules;

namespace RenmeNo.Repositories
{
    /// <summary>
    /// 處理 IIS Web 相關工作    
    /// </summary>
    public class WebRepository : BaseLib, IWeb
    {
        /// <summary>
        /// IIS 的伺服器實體
        /// </summary>
        private ServerManager Server { get; set; }


        /// <summary>
        /// IIS 網站
        /// </summary>
        private Site Site { get; set; }

        /// <summary>
        /// IIS 站點 ID
        /// </summary>
        public long SiteId { get; private set; }
                
        /// <summary>
        /// 指定要操作的網站
        /// </summary>
        /// <param name="szWebSiteName">網站名稱</param>
        public WebRepository(Action<LogLevelEx, string> Log, string szWebSiteName) : base(Log)
        {
            // Changes made through this manager only take effect when CommitChanges is called.
            Server = new ServerManager();

            // FirstOrDefault leaves Site null when no site has this name, and the methods below
            // skip site work in that case.
            Site = (from s in Server.Sites where s.Name == szWebSiteName                
                    select s).FirstOrDefault();

            
            // 取出 Site 網站 ID 流水號
            SiteId = (Site != null) ? Site.Id : 0;            
        }

        /// <summary>
        /// 清除安全性 ISAPI 限制
        /// </summary>
        /// <param name="strDescription">限制名稱</param>
        /// <returns>回傳 Id</returns>
        Adapter IWeb.ClearIsapiCgiRestriction(string strDescription)
        {
            // Reads the server-wide ISAPI/CGI restriction list from the application host
            // configuration, not the site's config.
            ConfigurationSection restrictions = Server.GetApplicationHostConfiguration().GetSection("system.webServer/security/isapiCgiRestriction");

            // Matching entries are removed from the highest index down so earlier removals do not
            // shift the indexes still to be removed; a missing description compares as an empty
            // string.
            foreach (var item in (from i in restrictions.GetCollection().Select((e, idx) => new { e, idx }).ToList() where ((i.e["description"] ?? string.Empty).ToString() == strDescription) select i).OrderByDescending(x => x.idx))
            {
                restrictions.GetCollection().RemoveAt(item.idx);
            }

            // Commits even when nothing matched, and always reports Success.
            Server.CommitChanges();

            return new Adapter(ResultState.Success);
        }

        /// <summary>
        /// 刪除網站集區與虛擬目錄。
        /// </summary>
        /// <param name="strApplicationNmae">網站應用程式名稱</param>
        /// <param name="strApplicationPool">要刪除app pool 名稱</param>
        /// <param name="strVirtualDirs">要刪除子虛擬目錄</param>
        /// <returns></returns>
        Adapter IWeb.RemoveVirtualDir(string strApplicationNmae, string strApplicationPool, params string[] strVirtualDirs)
        {            

            // Removes the application at "/" plus the given name; a missing application is
            // skipped.
            if (Site != null && Site.Applications["/" + strApplicationNmae] != null)
                Site.Applications.Remove(Site.Applications["/" + strApplicationNmae]);

            // Only direct children of the root application are matched, by comparing "/" plus each
            // name against the directory path; removal runs in descending index order so indexes
            // stay valid.
            if (Site != null)
            foreach (var item in (from i in Site.Applications["/"].VirtualDirectories.ToList().Select((e, idx) => new { e, idx })
                                  where strVirtualDirs.Any(j => ("/" + j) == i.e.Path) select i).OrderByDescending(x => x.idx))
            {
                Site.Applications["/"].VirtualDirectories.RemoveAt(item.idx);
            }

            // The pool is removed only when a pool with exactly this name exists; a missing pool
            // is not an error.
            var ApplicationPool = Server.ApplicationPools.FirstOrDefault(i => i.Name == strApplicationPool);

            if (ApplicationPool != null)
                Server.ApplicationPools.Remove(ApplicationPool);
            
            // One commit applies the application, directory and pool removals together.
            Server.CommitChanges();
            return new Adapter(ResultState.Success);
        }
    }
}
