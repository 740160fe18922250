/*
 * Reads a log-maintenance XML configuration whose LogMaintainence root holds LogItem elements.
 * IsValidTable reloads the file on every call and checks table names, while GetLogItemByType
 * queries through the XmlQuery built once in the constructor and copies the first visible matching
 * element into a LogItem.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using AlmeZo.CALLEDOR.Utilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities
{
    public class LogItem
    {
        public int m_type;
        public string m_name;
        /// <summary>
        /// Filled from the element's tablename attribute, not from an attribute named tables.
        /// </summary>
        public string m_tables;
        public string m_purgecheckrowcounttable;
    }

    public class LogMaintainenceCfgWrapper
    {
        private XmlQuery m_xmlQuery = null;
		private string m_StrXmlFile = null;

        public LogMaintainenceCfgWrapper(string file)
        {
            m_StrXmlFile = file;
            m_xmlQuery = new XmlQuery(m_StrXmlFile);
        }

        /// <summary>Determine whether a TableName is a valid name in tablename="xx"</summary>
        public bool IsValidTable(string strTableNameList)
        {
            bool bValid = false;

            // Disabling the resolver stops external entities or DTDs from being fetched while
            // loading.
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;

            try
            {
                doc.Load(m_StrXmlFile);
                XmlNodeList xmlNodeList = doc.SelectNodes("/LogMaintainence/LogItem");

                for (int i = 0; i < xmlNodeList.Count; i++)
                {
                    // Exact, case-sensitive match; an element lacking tablename makes Value throw,
                    // which the catch rethrows as a plain Exception.
                    if (xmlNodeList[i].Attributes["tablename"].Value == strTableNameList)
                    {
                        bValid = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }

            return bValid;
        }

        public void GetLogItemByType(int type, out LogItem logItem)
        {
            string sXpath = "//LogMaintainence/LogItem[@type='?TYPE' and @visible='true']";

            // For type 3 the filter becomes @type='3'; elements without visible='true' never
            // match.
            sXpath = sXpath.Replace("?TYPE", type.ToString());

			// Defaults ensure a found element lacking optional attributes still yields empty
			// strings, not nulls.
			logItem = new LogItem();
			LogItem outLog = logItem;
			outLog.m_type = type;
			outLog.m_name = string.Empty;
			outLog.m_tables = string.Empty;
			outLog.m_purgecheckrowcounttable = string.Empty;

			bool bExist = true;

			var theCallback = new XmlQuery.EvalNodeIterator((nodeIt) => 
			                                                {
					if (nodeIt != null)
					{
						if (nodeIt.MoveNext())
						{
							XPathNavigator nav = nodeIt.Current;
							outLog.m_name = nav.GetAttribute("name", "");
							outLog.m_tables = nav.GetAttribute("tablename", "");
							// MoveToAttribute leaves the navigator on the attribute, so
							// MoveToParent returns to the element before reading.
							if (nav.MoveToAttribute("purgecheckrowcounttable", ""))
							{
								nav.MoveToParent();
								outLog.m_purgecheckrowcounttable = nav.GetAttribute("purgecheckrowcounttable", "");
							}
						}
						else
						{
							bExist = false;
						}
					}
					else
					{
						bExist = false;
					}
				});

			// The callback runs here before returning, so bExist is already set when checked
			// below.
			theCallback(m_xmlQuery.Select(sXpath));

            if (!bExist)
            {
                // A missing or invisible type yields null rather than the defaulted item.
                logItem = null;
            }
        }

    }
}
