using System;
using System.Collections.Generic;
using System.Data;

namespace AlmeZo.CALLEDOR.Utilities.DB
{
    /// <summary>
    /// Writes menu dictionaries into tb_MenuList, replacing its whole contents.
    /// </summary>
    public class MenuListWrapper
    {
        private static readonly log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(MenuListWrapper));

        public static void UpdateDatabase(IAutoConn conn, List<Dictionary<string, string>> menuData)
        {
            m_log.Debug("__MENU__: Enter UpdateDatabase");
            MenuListDatabaseWrapper table = new MenuListDatabaseWrapper(conn, "tb_MenuList");
            table.RetrieveSchemaFromDatabase();
            // The database table is truncated only by the UpdateToDatabase below, in the same
            // transaction as the inserts, so a failure while building or saving the new rows
            // leaves the old rows in place.
            table.ClearTable();

            m_log.DebugFormat("__MENU__: Start to update MenuList to database. Menu count = {0}", menuData.Count);
            for (int i = 0; i < menuData.Count; i++)
            {
                Dictionary<string, string> dict = menuData[i];
                // Each dictionary key must name a tb_MenuList column, or the row assignment below
                // throws.
                if (dict.ContainsKey("MenuId") == true)
                {
                    DataRow row = table.NewRow();

                    foreach (KeyValuePair<string, string> kvp in dict)
                    {
                        row[kvp.Key] = kvp.Value;
                    }
                     // Title, Link or another logged key may be missing, since only MenuId was
                     // checked; missing keys are logged as empty.
                     m_log.DebugFormat("__MENU__: menuid = {0}, parentMenuId = {1}, title = {2}, alias = {3}, link = {4} , IsPlugIn = {5}", dict["MenuId"], GetValueOrNull(dict, "ParentMenuId"), GetValueOrNull(dict, "Title"), GetValueOrNull(dict, "Alias"), GetValueOrNull(dict, "Link"), GetValueOrNull(dict, "IsPlugIn"));
                }
            }
            table.UpdateToDatabase();

            m_log.Debug("__MENU__: End to update MenuList to database.");
        }

        private static string GetValueOrNull(Dictionary<string, string> dict, string key)
        {
            string value;
            return dict.TryGetValue(key, out value) ? value : null;
        }
    }
}
