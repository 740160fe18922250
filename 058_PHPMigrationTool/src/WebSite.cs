using System;
using System.DirectoryServices;

namespace PHPMigrationTool
{
    //This class is for the information of Web Site.
    public class WebSite
    {
        private int m_WebSiteID;  // Identity ID of web site.
        private String m_WebSiteName; // The web site name.
        private String m_PhysicalPath; // The physical path of web site.
        private ServerState m_WebSiteStatus; // The status of web site.
        /// <summary>
        /// Plain holder for one IIS site as read from the metabase; the constructor stores values
        /// as given, so an empty path means the site had no virtual directory.
        /// </summary>
        public WebSite(int WebSiteID, string WebSiteName, String strPath, ServerState status)
        {
            m_WebSiteID = WebSiteID;
            m_WebSiteName = WebSiteName;
            m_PhysicalPath = strPath;
            m_WebSiteStatus = status;
        }

        public int ID
        {
            get { return m_WebSiteID; }
            set { m_WebSiteID = value; }
        }

        public String Name
        {
            get { return m_WebSiteName; }
            set { m_WebSiteName = value; }
        }

        public String PhysicalPath
        {
            get { return m_PhysicalPath; }
            set { m_PhysicalPath = value; }
        }

        /// <summary>
        /// Status is cast straight from the metabase ServerState value, so numbers outside the
        /// ServerState enum are kept as unnamed values.
        /// </summary>
        public ServerState Status
        {
            get { return m_WebSiteStatus; }
            set { m_WebSiteStatus = value; }
        }
    }
}
