/*
 * Builds the full menu list and writes it to the database. The base MenuList.xml is converted
 * first, then each plug-in file in strPlugInMenuList is converted and appended, with sequence
 * numbers continuing from the previous file. Rows whose MenuId is in strMenuIdHideList are then
 * dropped, and the result goes to MenuListWrapper.UpdateDatabase. The base must come first,
 * because its last sequence number seeds the plug-ins.
 */
using System;
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.Utilities.DB
{
    public class MenuListBuilder
    {
        private static readonly log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(MenuListBuilder));
        public static void SyncMenuList(IAutoConn conn, string strPlugInMenuList, string strMenuIdHideList)
        {
            m_log.DebugFormat("__MENU__: Enter SyncMenuList, strMenuIdHideList={0}",strMenuIdHideList);

            MenuListXmlConverter cvt = new MenuListXmlConverter("MenuList.xml");
            List<Dictionary<string, string>> menuDataList = cvt.XmlToDictionary();
            // handle multiple plug-in
            if (strPlugInMenuList.Length > 0)
            {
                m_log.Debug("__MENU__: Begin PlugIn");
                // Empty segments are skipped, so "a.xml;;b.xml;" yields two plug-in files.
                string[] FileToPlugIn = strPlugInMenuList.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                int iSeg = cvt.menuSeqIndex;
                foreach (string strPlugInMenu in FileToPlugIn)
                {
                    m_log.DebugFormat("__MENU__: PlugIn file name {0}", strPlugInMenu);
                    MenuListXmlConverter cvtplugin = new MenuListXmlConverter(strPlugInMenu);
                    // PlugIn must be called before XmlToDictionary so that numbering starts at
                    // iSeg and the rows are flagged as plug-in.
                    cvtplugin.PlugIn(iSeg);
                    foreach (Dictionary<string, string> dictPlugin in cvtplugin.XmlToDictionary())
                    {
                        menuDataList.Add(dictPlugin);
                    }
                    // If the base leaves 41 as the next number and this plug-in uses 41 to 60, the
                    // next file starts at 61.
                    iSeg = cvtplugin.menuSeqIndex;
                    m_log.DebugFormat("__MENU__: PlugIn SeqIndex {0}", iSeg);
                }
                m_log.Debug("__MENU__: End PlugIn");
            }
            if (strMenuIdHideList.Length > 0)
            {
                m_log.Debug("__MENU__: Begin MenuIdHideList");
                // Matching is exact and case-sensitive; a row is dropped only when its MenuId
                // equals an entry.
                string[] HideList = strMenuIdHideList.Split(new Char[] { ';' });
                var afterRemove = new List<Dictionary<string, string>>();
                foreach (Dictionary<string, string> dicData in menuDataList)
                {
                    string strMenu = "";
                    if (dicData.TryGetValue("MenuId", out strMenu))
                    {
                        if (Array.IndexOf(HideList, strMenu) < 0)
                        {
                            afterRemove.Add(dicData);
                        }
                    }
                }
                menuDataList = afterRemove;
                m_log.Debug("__MENU__: End MenuIdHideList");
            }

            MenuListWrapper.UpdateDatabase(conn, menuDataList);

            m_log.Debug("__MENU__: Leave SyncMenuList");
        }
    }
}
