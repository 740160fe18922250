/*
 * Maps a Windows standard time zone name to an Olson (IANA) zone id using the CLDR
 * windowsZones.xml mapping. It prefers the entry for the given region and falls back to the
 * territory 001 default.
 */
using System;
using System.Xml;
using System.Xml.XPath;

namespace PHPHelper {
	class OlsonTimeZone {
        private String m_strWindowsZonesXml;

        public OlsonTimeZone()
        {
            m_strWindowsZonesXml = "windowsZones.xml";
        }

        public OlsonTimeZone(String strWindowsZonesXml)
        {
            m_strWindowsZonesXml = strWindowsZonesXml;
        }

        public String GetOlsonTimeZone(String strStandardTime, String strRegion)
        {
            String type = String.Empty;
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ProhibitDtd = false;
            // DTDs are allowed, but with no resolver set, external references in the file are not
            // fetched.
            settings.XmlResolver = null;

            using (XmlReader reader = XmlReader.Create(m_strWindowsZonesXml, settings))
            {
                XPathDocument xpathDoc = new XPathDocument(reader);
                XPathNavigator nav = xpathDoc.CreateNavigator();

                XPathNodeIterator xpathNodeItr =
                    nav.Select(String.Format("/supplementalData/windowsZones/mapTimezones/mapZone[@other=\"{0}\"]", strStandardTime));
                while (xpathNodeItr.MoveNext())
                {
                    String strTerritory = xpathNodeItr.Current.GetAttribute("territory", "");
                    // Territory 001 is the default entry. It is stored, but the loop goes on in
                    // case a region-specific entry follows; a region match replaces it and ends
                    // the search.
                    if (strTerritory == "001")
                    {
                        type = xpathNodeItr.Current.GetAttribute("type", "");
                    }
                    else if (strTerritory == strRegion)
                    {
                        type = xpathNodeItr.Current.GetAttribute("type", "");
                        break;
                    }
                }
            }

            // A mapping may list several ids separated by spaces, and only the first is kept, e.g.
            // "A/B C/D" becomes "A/B". When nothing matches, the result is an empty string.
            if (type.Contains(" "))
            {
                type = type.Split(new char[] { ' ' })[0];
            }

            return type;
        }
	}
}
