/*
 * Holds two settable values for a CCGI menu entry, a page URL and the IsNeedApInfo flag, with no
 * logic of its own.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility
{
    public class CCGIMenuItem
    {
        private bool m_bNeedApInfo;
        public bool IsNeedApInfo
        {
            get { return m_bNeedApInfo; }
            set { m_bNeedApInfo = value; }
        }

        private string m_ccgiPageUrl;
        public string CCGIPageUrl
        {
            get { return m_ccgiPageUrl; }
            set { m_ccgiPageUrl = value; }
        }
    }
}
