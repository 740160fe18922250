/*
 * Holds what is needed to run one query: the parameterized SQL text, the parameters bound to it, a
 * connection string and a provider name. JobManager edits CommandText in place after the command
 * is created. The constructor starts with empty strings, no count queries and an empty parameter
 * list.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    /// <summary>
    /// Represent a Query document which is executable.
    /// <para>user should not create the instance directly</para>
    /// </summary>
    /// <seealso cref="IQueryCommandCreator"/>
    public class QueryCommand
    {
        private string m_commandText;// a parameterized query string  
        /// <summary>
        /// Stays null until a caller assigns it, so readers have to check it before use.
        /// </summary>
        private string[] m_selectCountCmdText; 
        private string m_connString;
        private string m_providerName;

        private QueryParameterList m_params;//query parameters

        public QueryParameterList Params
        {
            get { return m_params; }
            set { m_params = value; }
        }

        public string CommandText
        {
            get { return m_commandText; }
            set { m_commandText = value; }
        }

        public string[] SelectCountCmdText 
        {
            get { return m_selectCountCmdText; }
            set { m_selectCountCmdText = value; }
        }

        public string ConnString
        {
            get { return m_connString; }
            set { m_connString = value; }
        }

        public string ProviderName
        {
            get { return m_providerName; }
            set { m_providerName = value; }
        }

        public QueryCommand()
        {
            m_commandText = "";
            m_selectCountCmdText = null;
            m_params = new QueryParameterList();
            m_connString = "";
            m_providerName = "";
        }

    }

}
