/*
 * Loads a menu XML file once, in the constructor, and answers lookups by CCGI menu ID. Each
 * TMCM/MENU element fills two dictionaries under the same CCGI_MENU_ID key: one holds the page URL
 * and an AP-info flag, and the other holds the matching ASP page ID. All three getters index the
 * dictionaries directly, so an ID that is not in the file throws KeyNotFoundException.
 */
using System.Collections.Generic;
using System.Xml;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility
{
	public class CCGIMenuXmlWrapper
	{
	#region Members

        Dictionary<int, CCGIMenuItem> m_URLIDMapping = new Dictionary<int, CCGIMenuItem>();
        Dictionary<int, int> m_ASP_CCGI_PAGEID_Mapping = new Dictionary<int, int>();
	
		private string m_strFileName;
		
    #endregion

		public CCGIMenuXmlWrapper(string strFileName)
		{
			m_strFileName = strFileName;
            // Parsing happens here, so a missing file, a malformed file, or a bad attribute makes
            // the constructor throw.
            AnayzeXmlFile();            
		}

        public string GetURL(int iMenuID)
        {
            return m_URLIDMapping[iMenuID].CCGIPageUrl;
        }

        public bool IsNeedApInfo(int iMenuID)
        {
            return m_URLIDMapping[iMenuID].IsNeedApInfo;
        }

        /// <summary>
        /// The argument is the CCGI menu ID key, not an ASP ID.
        /// </summary>
        public int GetAspPageIDByCCGIPageID(int iMenuID)
        {
            return m_ASP_CCGI_PAGEID_Mapping[iMenuID];
        }

        private void AnayzeXmlFile()
        {
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external resources that the file references, such as DTDs, are not
            // fetched.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(m_strFileName);

            foreach (XmlNode aMenu in xmlDoc.SelectNodes("TMCM/MENU"))
            {
                CCGIMenuItem newMenu = new CCGIMenuItem();
                int AspPageID = int.Parse(aMenu.Attributes["ASP_MENU_ID"].Value.ToString());
                int CCGIPageID = int.Parse(aMenu.Attributes["CCGI_MENU_ID"].Value.ToString());
                newMenu.CCGIPageUrl = aMenu.Attributes["MENU_CGI"].Value;
                // Any positive value counts as true, and zero or a negative value counts as false;
                // a non-numeric value throws FormatException.
                if (int.Parse(aMenu.Attributes["NeedApInfo"].Value.ToString()) > 0)
                {
                    newMenu.IsNeedApInfo = true;
                }
                else
                {
                    newMenu.IsNeedApInfo = false;
                }
                // Add throws ArgumentException if the file repeats a CCGI_MENU_ID.
                m_URLIDMapping.Add(CCGIPageID, newMenu);
                m_ASP_CCGI_PAGEID_Mapping.Add(CCGIPageID, AspPageID);
            }
        }
	}	
}
