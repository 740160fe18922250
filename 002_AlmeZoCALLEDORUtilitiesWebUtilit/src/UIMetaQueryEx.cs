/*
 * Builds a display-ready XML tree of system views from UI metadata by loading the matched source
 * subtree into a fresh XmlDocument and then decorating it. Every Category element gets a
 * translated DisplayName, every View gets a translated DisplayName and a Visible flag, and each
 * view gains Field children for its selectable logic fields. The UIMetaQuery supplies the source
 * tree, the field lists and the select types, and the IResultTranslator supplies all display text;
 * both are set once in the constructor and shared by every call. The one-argument overload marks
 * every view visible, while the overload with a category list decides visibility per view through
 * checkCategory.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Xml;
using System.Xml.XPath; 
using AlmeZo.CALLEDOR.Utilities.Configuration;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    public class UIMetaQueryEx
    {
        private UIMetaQuery m_uiMeta = null;
        private static readonly log4net.ILog m_logger = log4net.LogManager.GetLogger(typeof(UIMetaQueryEx));
        private IResultTranslator m_translator = null;

        /// <summary>
        /// Neither argument is checked here, so a null metadata object or translator surfaces as a
        /// NullReferenceException only when it is first used.
        /// </summary>
        public UIMetaQueryEx(UIMetaQuery uiMeta, IResultTranslator translator)
        {
            m_uiMeta = uiMeta;
            m_translator = translator;
        }


        public XmlDocument GetTranslatedSystemViewTreeByName(string name)
        {
            XPathNodeIterator it = null;
            it = m_uiMeta.GetSystemViewTreeSourceByName(name);
            // The result is null when the name yields no iterator or the iterator yields no node.
            return ComposeXmlDomcument(it, false, null);
        }

        /// <summary>
        /// With a category list, a view is visible when its comma-separated ProductCategory shares
        /// a number with the list or is empty; passing null hides every view.
        /// </summary>
        public XmlDocument GetTranslatedSystemViewTreeByName(string name, int[] categoryList)
        {
            XPathNodeIterator it = null;
            it = m_uiMeta.GetSystemViewTreeSourceByName(name);
            return ComposeXmlDomcumentWithProductFilter(it, categoryList, null);
        }


        private XmlDocument ComposeXmlDomcumentWithProductFilter(XPathNodeIterator nodeIt, int[] categoryList, IConnectionString connStrReadr)
        {
            XmlDocument retDoc = null;
            if (nodeIt != null)
            {
                while (nodeIt.MoveNext())
                {
                    XPathNavigator nav = nodeIt.Current;
                    // A new document is built for each matched node, so if the iterator yields
                    // several nodes only the last one's tree is returned; with no match retDoc
                    // stays null.
                    retDoc = new XmlDocument();
                    // Clearing the resolver keeps LoadXml from fetching external DTDs or entities
                    // that the source markup refers to.
                    retDoc.XmlResolver = null;
                    retDoc.LoadXml(nav.OuterXml);

                    XPathNavigator navRoot = retDoc.CreateNavigator();

                    // The // selection searches the whole loaded subtree at any depth, including
                    // the root element if it is a Category.
                    XPathNodeIterator cateIt = navRoot.Select(navRoot.Compile("//Category"));
                    if (cateIt != null)
                    {
                        while (cateIt.MoveNext())
                        {
                            XPathNavigator cateNav = cateIt.Current;
                            string cateid = cateNav.GetAttribute("CategoryID", "");
                            // CreateAttribute adds DisplayName to the element the navigator is on
                            // and leaves the iterator's position unchanged, so the loop moves on
                            // to the next category.
                            cateNav.CreateAttribute("", "DisplayName", "", m_translator.GetCategoryDisplayNameById(cateid));
                        }
                    }

                    XPathNodeIterator viewIt = navRoot.Select(navRoot.Compile("//View"));
                    if (viewIt != null)
                    {
                        while (viewIt.MoveNext())
                        {
                            XPathNavigator viewNav = viewIt.Current;
                            string productCategory = viewNav.GetAttribute("ProductCategory", "");
                            // Visibility comes from the source ProductCategory attribute; for
                            // example "2,5" checked against {5} gives True.
                            bool bVisible = checkCategory(productCategory, categoryList);

                            string viewid = viewNav.GetAttribute("ViewID", "");
                            viewNav.CreateAttribute("", "DisplayName", "", m_translator.GetViewDisplayNameById(viewid));
                            viewNav.CreateAttribute("", "Visible", "", bVisible.ToString());
                            List<string> fieldlist = new List<string>();
                            // The call fills fieldlist through out, replacing the list created
                            // above, and the loop reads the list it returns.
                            m_uiMeta.GetLogicFieldIDsByViewID(viewid, out fieldlist);
                            bool bCanEdit = viewNav.CanEdit;
                            for (int i = 0; i < fieldlist.Count; i++)
                            {
                                FieldSelectType fselecttype = m_uiMeta.GetSelectType(viewid, fieldlist[i]);
                                // Only Optional and DefaultSelected fields are offered; fields
                                // with any other select type get no Field child.
                                if (fselecttype == FieldSelectType.Optional || fselecttype == FieldSelectType.DefaultSelected)
                                {
                                    // SecurityElement.Escape turns &, <, >, quotes and apostrophes
                                    // into entities, so an id or display name containing them
                                    // cannot end the attribute value or add markup to the fragment
                                    // passed to AppendChild.
                                    viewNav.AppendChild("<Field FieldID=\"" + SecurityElement.Escape(fieldlist[i]) + "\" DisplayName=\"" + SecurityElement.Escape(m_translator.GetFieldDisplayNameById(fieldlist[i])) + "\" />");
                                }
                            }
                        }
                    }
                }
            }
            return retDoc;
        }

        private bool checkCategory(string productCategory, int[] categoryList)
        {
            // A null list returns false before the view's category is examined, so with no list
            // even uncategorised views are hidden.
            if (categoryList == null)
            {
                return false;
            }
            // A view with no ProductCategory is shown to every caller that passes a list, even an
            // empty one.
            if (productCategory == null || productCategory == "")
            {
                return true;
            }

            // Tokens are compared as strings with each list value's ToString, so "3,7" against {7}
            // matches on the second token, but "3, 7" would not match, because " 7" keeps its
            // leading space.
            string[] productCategoryList = productCategory.Split(new char[] { ',' });

            for (int i = 0; i < productCategoryList.Length; i++)
            {
                for (int j = 0; j < categoryList.Length; j++)
                {
                    if (productCategoryList[i] == categoryList[j].ToString())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private XmlDocument ComposeXmlDomcument(XPathNodeIterator nodeIt, bool withCustomView,IConnectionString connStrReadr)
        {
            XmlDocument retDoc = null;
            if (nodeIt != null)
            {
                while (nodeIt.MoveNext())
                {
                    XPathNavigator nav = nodeIt.Current;
                    retDoc = new XmlDocument();
                    retDoc.XmlResolver = null;
                    retDoc.LoadXml(nav.OuterXml);

                    XPathNavigator navRoot = retDoc.CreateNavigator();

                    XPathNodeIterator cateIt = navRoot.Select(navRoot.Compile("//Category"));
                    if (cateIt != null)
                    {
                        while (cateIt.MoveNext())
                        {
                            XPathNavigator cateNav = cateIt.Current;
                            string cateid = cateNav.GetAttribute("CategoryID", "");
                            cateNav.CreateAttribute("", "DisplayName", "", m_translator.GetCategoryDisplayNameById(cateid));
                        }
                    }

                    XPathNodeIterator viewIt = navRoot.Select(navRoot.Compile("//View"));
                    if (viewIt != null)
                    {
                        while (viewIt.MoveNext())
                        {
                            XPathNavigator viewNav = viewIt.Current;

                            string viewid = viewNav.GetAttribute("ViewID", "");
                            viewNav.CreateAttribute("", "DisplayName", "", m_translator.GetViewDisplayNameById(viewid));
                            // No product filter applies on this path, so every view is marked
                            // visible.
                            viewNav.CreateAttribute("", "Visible", "", "True");
                            List<string> fieldlist = new List<string>();
                            m_uiMeta.GetLogicFieldIDsByViewID(viewid, out fieldlist);
                            bool bCanEdit = viewNav.CanEdit;
                            for (int i = 0; i < fieldlist.Count; i++)
                            {
                                FieldSelectType fselecttype = m_uiMeta.GetSelectType(viewid, fieldlist[i]);
                                if (fselecttype == FieldSelectType.Optional || fselecttype == FieldSelectType.DefaultSelected)
                                {
                                    // The same fragment as in the filtered path, quoted with
                                    // apostrophes instead; Escape also encodes apostrophes, so the
                                    // values cannot end their quotes early.
                                    viewNav.AppendChild("<Field FieldID='" + SecurityElement.Escape(fieldlist[i]) + "' DisplayName='" + SecurityElement.Escape(m_translator.GetFieldDisplayNameById(fieldlist[i])) + "' />");
                                }
                            }
                        }
                    }
                }
            }
            return retDoc;
        }
    }
}
