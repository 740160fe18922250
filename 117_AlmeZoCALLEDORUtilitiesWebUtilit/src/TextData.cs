/*
 * Static-text report content: adds a message string to ContentData and marks itself as
 * ContentType.StaticText on construction.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    public class TextData : ContentData
    {
        private string m_Msg = string.Empty;

        public TextData()
        {
            m_CType = ContentType.StaticText;
        }
        public string Message
        {
            get
            {
                return m_Msg;
            }
            set
            {
                m_Msg = value;
            }
        }
    }
}
