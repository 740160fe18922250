namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    /// <summary>
    /// Holds one name and path read from the report initialisation file.
    /// </summary>
    public class ReportItemPair
    {
        private string m_name;
        private string m_path;

        public ReportItemPair()
        { }

        /// <summary>
        /// Both values are stored exactly as given, with no checks.
        /// </summary>
        public ReportItemPair(string name, string path)
        {
            m_name = name;
            m_path = path;
        }
        /// <summary>
        /// get or set the item name
        /// </summary>
        public string Name {
            get { return m_name; }
            set { m_name = value; }
            }
        /// <summary>
        /// get ot set the item path
        /// </summary>
        public string Path
        {
            get { return m_path; }
            set { m_path = value; }
        }        
    }
}
