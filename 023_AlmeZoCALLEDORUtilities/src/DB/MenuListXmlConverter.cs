/*
 * Turns a menu XML file into a flat list of row dictionaries whose LeftIndex and RightIndex
 * numbers encode the tree as nested sets. XmlToDictionary walks each CALLEDOR/Root element.
 * AddXmlNode turns a node with an id attribute into a row and gives it the next sequence number as
 * LeftIndex; RecursiveXmlNode then walks the node's children and stamps RightIndex. Starting at 1,
 * a node A with one leaf child B gives A 1..4 and B 2..3, leaving 5 as the next number. The
 * counter and the list are kept on the instance, so a plug-in converter can continue another
 * file's numbering.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Web;

namespace AlmeZo.CALLEDOR.Utilities.DB
{
    public class MenuListXmlConverter
    {
        private static readonly log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(MenuListXmlConverter));
        private string m_menuPath;
        private List<Dictionary<string, string>> m_arrayMenu;
        /// <summary>
        /// Next free sequence number; XmlToDictionary starts from it and writes back the number
        /// after the last one used.
        /// </summary>
        private int m_menuSeqIndex = 1;
        public int menuSeqIndex
        {
            get { return m_menuSeqIndex; }
            set { m_menuSeqIndex = value; }
        }
        private List<string> m_ignoreMenuItem;
        private bool IsPlugIn;

        public MenuListXmlConverter(string strMenuList)
        {
            m_log.Debug("__MENU__: Enter MenuListXmlConverter");

            m_menuPath = strMenuList;
            m_arrayMenu = new List<Dictionary<string, string>>();
            m_ignoreMenuItem = new List<string>();
            // A node whose id is "8000" gets no row, and its children are added with an empty
            // ParentMenuId.
            m_ignoreMenuItem.Add("8000");

            m_log.Debug("__MENU__: Leave MenuListXmlConverter");
        }

        public void PlugIn(int iSegIndex)
        {
            m_menuSeqIndex = iSegIndex;

            // Every row added from now on gets IsPlugIn "1"; a converter that never calls this
            // stamps "0".
            IsPlugIn = true;
        }

        public List<Dictionary<string, string>> XmlToDictionary()
        {
            m_log.Debug("__MENU__: Enter XmlToDictionary");

            XmlDocument doc = new XmlDocument();
            // With no resolver, DTDs and external entities are not fetched while loading.
            doc.XmlResolver = null;
            doc.Load(m_menuPath);

            XmlDocument dest = new XmlDocument();
            dest.XmlResolver = null;
            XmlDeclaration declaration = dest.CreateXmlDeclaration("1.0", "utf-8", "");
            dest.InsertAfter(declaration, dest.DocumentElement);
            dest.CreateNode(XmlNodeType.Element, "CALLEDOR", "");

            XmlNodeList xmlRoot = doc.SelectNodes("CALLEDOR/Root");
            string parentMenuId = string.Empty;

            string sourceParentMenuId = string.Empty;

            int seq = m_menuSeqIndex;
            foreach (XmlNode root in xmlRoot)
            {

                // A Root with attributes becomes a row itself and parents its children. A Root
                // without attributes parents its children to the previous Root's id, or to no
                // parent for the first Root.
                if (root.Attributes.Count > 0)
                {
                    sourceParentMenuId = AddXmlNode(root, parentMenuId, ref seq);
                }
                RecursiveXmlNode(root, sourceParentMenuId, ref seq);
            }
            m_menuSeqIndex = seq;
            m_log.Debug("__MENU__: Leave XmlToDictionary");
            // Rows collect on the instance, so a second call appends another copy of the file's
            // rows.
            return m_arrayMenu;
        }

        // Recursive foreach tree all nodes.
        private string RecursiveXmlNode(XmlNode node, string parentMenuId, ref int menuSeqIndex)
        {
            // This takes the row just added for this node, if one was added, before any children
            // are added; the row is still open, so it has no RightIndex yet.
            Dictionary<string, string> lastDictionary = null;
            if (!string.IsNullOrEmpty(parentMenuId) && m_arrayMenu.Count > 0 && !m_arrayMenu[m_arrayMenu.Count - 1].ContainsKey("RightIndex"))
                lastDictionary = m_arrayMenu[m_arrayMenu.Count - 1];
            if (!node.HasChildNodes)
            {
                parentMenuId = string.Empty;
            }
            else
            {
                XmlNodeList xmlRoot = node.ChildNodes;
                for (int i = 0; i < xmlRoot.Count; ++i)
                {
                    string sourceParentMenuId = string.Empty;
                    sourceParentMenuId = AddXmlNode(xmlRoot[i], parentMenuId, ref menuSeqIndex);
                    RecursiveXmlNode(xmlRoot[i], sourceParentMenuId, ref menuSeqIndex);
                }
            }
            if (lastDictionary != null)
                lastDictionary["RightIndex"] = menuSeqIndex.ToString();
            // Every visited node, with or without a row, uses one number at its end; for example,
            // B's RightIndex 3 is taken here before the counter moves to 4.
            menuSeqIndex++;
            return parentMenuId;

        }

        // Add dictionary to array point, and return current parentmenuId.
        private string AddXmlNode(XmlNode node, string parentMenuId, ref int menuSeqIndex)
        {
            string menuId = string.Empty;
            Dictionary<string, string> strTable = new Dictionary<string, string>();
            bool ignore = false;

            // Attribute names match case-insensitively. An ignored id ends the loop, so later
            // attributes are not read.
            for (int i = 0; node.Attributes != null && i < node.Attributes.Count; ++i)
            {
                if (node.Attributes.Item(i).Name.ToLower().CompareTo("id") == 0)
                {
                    strTable["MenuId"] = node.Attributes.Item(i).Value;
                    strTable["Target"] = "mainCALLEDOR";

                    for (int k = 0; k < m_ignoreMenuItem.Count; ++k)
                    {
                        if (strTable["MenuId"].CompareTo(m_ignoreMenuItem[k]) == 0)
                        {
                            ignore = true;
                            break;
                        }
                    }

                    if (ignore)
                        break;

                }
                else if (node.Attributes.Item(i).Name.ToLower().CompareTo("url") == 0)
                {
                    // Links are stored HTML-encoded, so "a&b" is stored as "a&amp;b".
                    strTable["Link"] = System.Web.HttpUtility.HtmlEncode(node.Attributes.Item(i).Value);
                }
                else if (node.Attributes.Item(i).Name.ToLower().CompareTo("name") == 0)
                {
                    strTable["Title"] = node.Attributes.Item(i).Value;
                }
                else if (node.Attributes.Item(i).Name.ToLower().CompareTo("alias") == 0 && node.Attributes.Item(i).Value.Length != 0)
                {
                    strTable["Alias"] = node.Attributes.Item(i).Value;
                }
                else if (node.Attributes.Item(i).Name.ToLower().CompareTo("underbar") == 0)
                {
                    strTable["UnderBar"] = node.Attributes.Item(i).Value;
                }
                else if (node.Attributes.Item(i).Name.ToLower().CompareTo("active") == 0)
                {
                    strTable["IsActive"] = node.Attributes.Item(i).Value;
                }
                else if (node.Attributes.Item(i).Name.ToLower().CompareTo("target") == 0)
                {
                    strTable["Target"] = node.Attributes.Item(i).Value;
                }
            }

            strTable["IsPlugIn"] = IsPlugIn ? "1" : "0";

            if (strTable.ContainsKey("MenuId") == true && ignore == false)
            {
                strTable["ParentMenuId"] = parentMenuId;
                // LeftIndex takes the current number, and then the counter moves on.
                strTable["LeftIndex"] = menuSeqIndex.ToString();

                if (strTable.ContainsKey("IsActive") == false)
                    strTable["IsActive"] = "true";

                // A row with neither a non-empty alias nor a name attribute throws here, because
                // Title is looked up directly.
                if (strTable.ContainsKey("Alias") == false)
                    strTable["Alias"] = strTable["Title"];

                if (strTable.ContainsKey("UnderBar") == false)
                    strTable["UnderBar"] = "false";

                menuSeqIndex++;
                menuId = strTable["MenuId"];
                m_arrayMenu.Add(strTable);
            }

            // Empty when no row was added, which also keeps RecursiveXmlNode from taking a row to
            // close.
            return menuId;
        }
    }
}
