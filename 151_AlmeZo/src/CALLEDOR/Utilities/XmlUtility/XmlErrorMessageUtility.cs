using System;
using System.Xml;
using System.Xml.XPath;

namespace AlmeZo.CALLEDOR.Utilities.XmlUtility
{
    /// <summary>
    /// Static-only holder, and the private constructor prevents instances.
    /// </summary>
    public class XmlErrorMessageWrapper
    {

        /// <summary>
        /// The first successful load wins, and later calls with another file are ignored. The lock
        /// stops two threads from loading at once.
        /// </summary>
        public static void InitErrorMessageWrapper(string strfileName)
        {
            lock (m_initLock)
            {
                if (m_xmlQuery == null)
                {
                    InitXmlErrorMessageWrapper(strfileName);
                }
            }
        }

        private XmlErrorMessageWrapper()
        {

        }

        static XmlQuery m_xmlQuery = null;
        private static string m_filePath = "";
        private static readonly object m_initLock = new object();

        private static void InitXmlErrorMessageWrapper(string filepath)
        {
            // An empty path leaves the query null, so a later call can still initialise it.
            if (filepath != String.Empty)
            {
                m_filePath = filepath;
                m_xmlQuery = new XmlQuery(m_filePath);
            }
        }
        /// <summary>
        /// InitErrorMessageWrapper must have loaded a file first, otherwise m_xmlQuery is null and
        /// this throws.
        /// </summary>
        public static string GetErrorMessage(int iErrorCode)
        {
            return GetErrorMessage(iErrorCode.ToString());
        }
        private static string GetErrorMessage(string strErrorCode)
        {
            string str = string.Empty;
            string xpath = "TMCM/ERROR[@ERROR_CODE='?ErrorCode']";
            // The code is compared as text inside a quoted literal: -5 gives
            // TMCM/ERROR[@ERROR_CODE='-5']. A file value "05" would not match 5.
            xpath = xpath.Replace("?ErrorCode", strErrorCode);
            XmlQuery.EvalNodeIterator iterator = delegate(XPathNodeIterator nodeIt)
            {
                if (nodeIt != null)
                {
                    // With several matches, the last one wins. No match, or a missing Description
                    // attribute, returns an empty string.
                    while (nodeIt.MoveNext())
                    {
                        XPathNavigator nav = nodeIt.Current;
                        str = nav.GetAttribute("Description", "");
                    }
                }
            };
            iterator(m_xmlQuery.Select(xpath));
            return str;
        }
    }

    /// <summary>
    /// XPath query wrapper.
    /// </summary>
    public class XmlQuery
    {
        private XPathDocument m_xpathDoc;
        private XPathNavigator m_nav;

        public XmlQuery(string file)
        {
            m_xpathDoc = new XPathDocument(file);
            m_nav = m_xpathDoc.CreateNavigator();
        }
        public XmlQuery(System.IO.StringReader strReader)
        {
            m_xpathDoc = new XPathDocument(strReader);
            m_nav = m_xpathDoc.CreateNavigator();
        }

        public double GetDouble(string xpath)
        {
            XPathExpression expr = m_nav.Compile(xpath);
            // The expression must produce a number, such as "count(//Log)". A node-set or string
            // result makes this cast throw InvalidCastException.
            return (double)m_nav.Evaluate(expr);
        }

        public int GetInt(string xpath)
        {
            // Truncates toward zero: 2.9 gives 2 and -2.9 gives -2.
            return (int)GetDouble(xpath);
        }

        public string GetString(string xpath)
        {
            XPathExpression expr = m_nav.Compile(xpath);
            // Needs a string-valued expression such as "string(//A/@b)". A bare path returns a
            // node set and the cast throws.
            return (string)m_nav.Evaluate(expr);
        }

        /// <summary>
        /// select node value with eval handler
        /// </summary>
        public void Select(string xpath, EvalDouble evalDouble)
        {
            Navigate navigate = delegate(XPathNavigator nav)
            {
                // Each node's text goes through number(): "14" gives 14, and non-numeric text
                // gives NaN.
                evalDouble((double)nav.Evaluate(nav.Compile(@"number()")));
            };
            Select(xpath, navigate);
        }
        /// <summary>
        /// select node value with eval handler
        /// </summary>
        public void Select(string xpath, EvalInt evalInt)
        {
            EvalDouble evalDouble = delegate(double value)
            {
                evalInt((int)value);
            };
            Select(xpath, evalDouble);
        }
        /// <summary>
        /// select node value with eval handler
        /// </summary>
        public void Select(string xpath, EvalString evalStr)
        {
            Navigate navigate = delegate(XPathNavigator nav)
            {
                // string() yields the attribute value or the concatenated text of the node.
                evalStr((string)nav.Evaluate(nav.Compile(@"string()")));
            };
            Select(xpath, navigate);
        }

        /// <summary>
        /// select child node value with eval handler
        /// </summary>
        /// <param name="nodeIt">node iterator</param>
        /// <param name="xpath">node path to select</param>
        /// <param name="evalD">value handler</param>
        public void Select(XPathNodeIterator nodeIt, string xpath, EvalDouble evalD)
        {
            Navigate navigate = delegate(XPathNavigator nav)
            {
                evalD((double)nav.Evaluate(nav.Compile(@"number()")));
            };
            Select(nodeIt, xpath, navigate);
        }

        /// <summary>
        /// select child node value with eval handler
        /// </summary>
        public void Select(XPathNodeIterator nodeIt, string xpath, EvalInt evalI)
        {
            EvalDouble evalD = delegate(double value)
            {
                evalI((int)value);
            };
            Select(nodeIt, xpath, evalD);
        }

        /// <summary>
        /// select child node value with eval handler
        /// </summary>
        public void Select(XPathNodeIterator nodeIt, string xpath, EvalString evalS)
        {
            Navigate navigate = delegate(XPathNavigator nav)
            {
                evalS((string)nav.Evaluate(nav.Compile(@"string()")));
            };
            Select(nodeIt, xpath, navigate);
        }

        /// <summary>
        /// Get all node value.
        /// </summary>
        /// <param name="xpath">path of node</param>
        /// <returns>node list</returns>
        public XPathNodeIterator Select(string xpath)
        {
            XPathExpression expr = m_nav.Compile(xpath);
            return m_nav.Select(expr);
        }

        /// <summary>
        /// Get all child node value with namespace
        /// </summary>
        public XPathNodeIterator Select(string xpath, string nsPrifix, string nsUri)
        {
            // Unprefixed names in XPath match only elements with no namespace. Elements in nsUri
            // must be addressed with nsPrifix in the expression.
            XPathExpression expr = m_nav.Compile(xpath);
            XmlNamespaceManager manager = new XmlNamespaceManager(m_nav.NameTable);
            manager.AddNamespace(nsPrifix, nsUri);
            expr.SetContext(manager);
            return m_nav.Select(expr);
        }

        /// <summary>
        /// navigate node set and eval node handler
        /// </summary>
        private void Select(string xpath, Navigate nav)
        {
            XPathExpression expr = m_nav.Compile(xpath);
            XPathNodeIterator nodeIt = m_nav.Select(expr);
            if (nodeIt != null)
            {
                while (nodeIt.MoveNext())
                {
                    nav(nodeIt.Current);
                }
            }
        }

        /// <summary>
        /// navigate child node and eval node handler
        /// </summary>
        /// <param name="nodeIt">root node iterator.</param>
        /// <param name="xpath">node path for selecting.</param>
        /// <param name="nav">node handler.</param>
        private void Select(XPathNodeIterator nodeIt, string xpath, Navigate nav)
        {
            if (nodeIt != null)
            {
                while (nodeIt.MoveNext())
                {
                    XPathNavigator root = nodeIt.Current;
                    // Compiled once per outer node, because the path is relative to it.
                    XPathNodeIterator child = root.Select(root.Compile(xpath));
                    if (child != null)
                    {
                        while (child.MoveNext())
                        {
                            nav(child.Current);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Node handler delegate
        /// </summary>
        /// <param name="nav">node navigator sent for the select method</param>
        private delegate void Navigate(XPathNavigator nav);

        /// <summary>
        /// Double value handler delegate
        /// </summary>
        /// <param name="value">the value of current node</param>
        public delegate void EvalDouble(double value);

        /// <summary>
        /// Node iterator handler delegate
        /// </summary>
        /// <param name="nodeIt">the node iterator sent for select method</param>
        public delegate void EvalNodeIterator(XPathNodeIterator nodeIt);

        /// <summary>
        /// Integer value handler delegate
        /// </summary>
        /// <param name="value">the value of current node</param>
        public delegate void EvalInt(int value);

        /// <summary>
        /// String value handler delegate
        /// </summary>
        /// <param name="value">the value of current node</param>
        public delegate void EvalString(string value);
    }
}
