/*
 * Answers permission questions from an XML file: visible page elements by menu ID, and per REST
 * path, method and action a permission-check flag, an invoke-permission number and a menu ID.
 * Every query method returns its default (empty list, false, 0, empty string) while no file is
 * loaded. Caller values are turned into XPath literals before being placed in the expressions.
 * FileChange reloads the file after it changes on disk.
 */
using System.Collections.Generic;
using System.Xml.XPath;
using log4net;
using AlmeZo.CALLEDOR.Utilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility
{
    public class Element
    {
        public string elementID { get; set; }
        public string elementType { get; set; }
    }

    public class PermissionControlXmlWrapper : XmlWrapper
    {
        public override bool LoadFromFile(string Filename)
        {
            XmlQuery query = new XmlQuery(Filename);
            ClearEventResource();
            m_xmlQuery = query;
            // FileChange is bound again on every load, including reloads that FileChange itself
            // starts.
            BindFileChangeEvent(Filename, FileChange);
            return true;
        }

        public override void ClearResource()
        {
            ClearEventResource();
            m_xmlQuery = null;
        }

        /// <summary>
        /// get list of enabled element by menu id
        /// </summary>
        /// <param name="strMenuID"></param>
        /// <returns></returns>
        public List<Element> GetEnabledElementsByMenuID(string strMenuID)
        {
            List<Element> lstElement = new List<Element>();

            if (m_xmlQuery != null)
            {
                // Only the first page that matches is read; each of its element children becomes
                // one Element.
                XmlQuery.EvalNodeIterator Eval = delegate(XPathNodeIterator nodeIt)
                {
                    if (nodeIt != null && nodeIt.MoveNext())
                    {
                        XPathNavigator Navigator = nodeIt.Current;
                        if (Navigator.HasChildren && Navigator.MoveToChild(XPathNodeType.Element))
                        {
                            do
                            {
                                Element tempElement = new Element();
                                // An empty or missing attribute leaves the field null, so an
                                // Element can have both fields null.
                                if (Navigator.GetAttribute("elementID", "") != string.Empty)
                                {
                                    tempElement.elementID = Navigator.GetAttribute("elementID", "");
                                }
                                if (Navigator.GetAttribute("type", "") != string.Empty)
                                {
                                    tempElement.elementType = Navigator.GetAttribute("type", "");
                                }
                                lstElement.Add(tempElement);
                            } while (Navigator.MoveToNext(XPathNodeType.Element));
                        }
                    }
                };

                string xpath = string.Format("/calledor/UIs/pages/page[@ID={0}]", ToXPathLiteral(strMenuID));
                Eval(m_xmlQuery.Select(xpath));
            }
            return lstElement;
        }

        public bool GetPermissionCheckByRestfulAPI(string strPath, string strMethod, string strAction)
        {
            bool bPermissionCheck = false;

            if (m_xmlQuery != null)
            {
                XmlQuery.EvalString Eval = delegate(string strCheck)
                {
                    // Only "true" in any letter case gives true; a missing attribute or any other
                    // text gives false. If the delegate runs more than once, the last value wins.
                    bPermissionCheck = (string.IsNullOrEmpty(strCheck) || strCheck.ToLower() != "true") ? false : true;
                };

                // contains() matches substrings, so "GET" matches Method="GET,POST", and an empty
                // strMethod matches any method.
                string xpath = string.Format("/calledor/RestfulResources/resource[@Path={0} and contains(@Method, {1}) and @Action={2}]", ToXPathLiteral(strPath), ToXPathLiteral(strMethod), ToXPathLiteral(strAction));
                m_xmlQuery.Select(m_xmlQuery.Select(xpath), "@PermissionCheck", Eval);
            }

            return bPermissionCheck;
        }

        public int GetInvokePermissionByRestfulAPI(string strPath, string strMethod, string strAction)
        {
            int invokePermission = 0;

            int iCheck = 0;

            if (m_xmlQuery != null)
            {
                XmlQuery.EvalString Eval = delegate(string strCheck)
                {
                    // "3" gives 3; empty or non-integer text such as "x" gives 0.
                    invokePermission = (string.IsNullOrEmpty(strCheck) || !int.TryParse(strCheck, out iCheck)) ? 0 : iCheck;
                };

                string xpath = string.Format("/calledor/RestfulResources/resource[@Path={0} and contains(@Method, {1}) and @Action={2}]", ToXPathLiteral(strPath), ToXPathLiteral(strMethod), ToXPathLiteral(strAction));
                m_xmlQuery.Select(m_xmlQuery.Select(xpath), "@InvokePermission", Eval);
            }

            return invokePermission;
        }

        public string GetMenuIDByRestfulAPI(string strPath, string strMethod, string strAction)
        {
            string strMenuID = string.Empty;

            if (m_xmlQuery != null)
            {
                XmlQuery.EvalString Eval = delegate(string Name)
                {
                    // Stays empty when no resource matches or it has no MenuID attribute.
                    strMenuID = Name;
                };

                string xpath = string.Format("/calledor/RestfulResources/resource[@Path={0} and contains(@Method, {1}) and @Action={2}]", ToXPathLiteral(strPath), ToXPathLiteral(strMethod), ToXPathLiteral(strAction));
                m_xmlQuery.Select(m_xmlQuery.Select(xpath), "@MenuID", Eval);
            }

            return strMenuID;
        }

        /// <summary>
        /// Chooses quoting that the value cannot break: single quotes by default, double quotes if
        /// the value holds a single quote, and concat() if it holds both. For a'b"c the result is
        /// concat('a',"'",'b"c'); null becomes ''.
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            if (value == null) return "''";
            if (value.IndexOf('\'') < 0) return "'" + value + "'";
            if (value.IndexOf('"') < 0) return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        #region event handle method
        private void FileChange(object sender, System.IO.FileSystemEventArgs e)
        {
            try
            {
                // Waits one second before reading, so the file's writer can finish.
                System.Threading.Thread.Sleep(1000);
                log.DebugFormat(">>>>FileChange_{0}:{1}, {2}", GetHashCode(), e.ChangeType.ToString(), e.FullPath);
                try
                {
                    LoadFromFile(e.FullPath);
                }
                catch (System.Exception)
                {
                    // The old data stays loaded. This watcher reports one change only, so a new one
                    // waits for the write that completes the file.
                    ClearEventResource();
                    BindFileChangeEvent(e.FullPath, FileChange);
                    throw;
                }
            }
            catch (System.Exception ex)
            {
                // Every failure ends here and is logged, so no exception leaves the file-change
                // handler.
                log.ErrorFormat("FileChange: Exception: {0}", ex.ToString());
            }
        }
        #endregion
    }
}
