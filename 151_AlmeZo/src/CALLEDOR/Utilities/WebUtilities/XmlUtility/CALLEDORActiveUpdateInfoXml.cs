/*
 * Loads product XML files into flat DataTables by reading each file into a DataSet whose shape
 * comes from an XSD, then joining the nested element tables on their generated _Id columns.
 * CALLEDORActiveUpdateInfo builds an ActiveUpdateInfoXml and exposes its table.
 * ActiveUpdateInfoXml joins ActiveUpdateInfo with Component and adds an integer parsed from each
 * hexadecimal Value. ProductInfoXml chains three joins to reach product level. Both constructor
 * bodies run after the Xml2DataTables base constructor has loaded m_doc, which they depend on.
 */
using System.Data;
using System.Globalization;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility
{
    public class CALLEDORActiveUpdateInfo
    {
        /// <summary>
        /// Typed as the abstract Table, so the property reads the DataTable through its table
        /// member.
        /// </summary>
        private Table m_ComponentTable;
        /// <summary>
        /// ComponentTable From ActiveUpdateInfo.xml
        /// </summary>
        public DataTable ComponentTable
        {
            get { return m_ComponentTable.table; }
        }
        #region ..tor
        /// <summary>
        /// CALLEDOR Product ActiveUpdateInfo.xml
        /// </summary>
        public CALLEDORActiveUpdateInfo()
        {
            m_ComponentTable = new ActiveUpdateInfoXml();
        }
        #endregion
    }

    public class ActiveUpdateInfoXml : Xml2DataTables
    {
        public static string UI_FORMAT = "UIFormat";

        #region ..tor
        public ActiveUpdateInfoXml()
            : base(GetCALLEDORInstallPath() + "WebUI\\WebApp\\App_Data\\ActiveUpdateInfo.xsd", GetCALLEDORInstallPath() + "ActiveUpdateInfo.xml")
        {
            // Assigned here because m_doc is only ready once the base constructor has loaded both
            // files.
            table = GetComponentList();
        }
        #endregion

        private DataTable GetComponentList()
        {
            // Inner join, so an ActiveUpdateInfo row with no Component children gives no row.
            DataTable dt = DataTableOperator.Join(m_doc.DataSet.Tables["ActiveUpdateInfo"],
                                                  m_doc.DataSet.Tables["Component"],
                                                  "ActiveUpdateInfo_Id",
                                                  "ActiveUpdateInfo_Id");
            string strValue = ""; 
            int iValue = 0;
            int iPos = 0;

            //Add OrderColumn
            dt.Columns.Add("ComponentDisplayName", typeof(string));
            // Filled below for every row, so numeric sorting or comparison can use it instead of
            // the text Value.
            dt.Columns.Add("Value_Int", typeof(int));
            foreach( DataRow dr in dt.Rows)
            {
                strValue = dr["Value"].ToString();
                // Everything up to and including the first 'x' is dropped, so "0x1F" and "1F" both
                // give 31; "10" is read as hex and gives 16. An empty or non-hex Value makes
                // int.Parse throw, which aborts the constructor.
                iPos = strValue.IndexOf('x');
                if (iPos != -1)
                {
                    strValue = strValue.Substring(iPos + 1);
                }
                iValue = int.Parse(strValue, NumberStyles.HexNumber);

                dr["Value_Int"] = iValue;
            }
            return dt;
        }

    }

    public class ProductInfoXml : Xml2DataTables
    {
        #region ..tor
        public ProductInfoXml()
            : base(GetCALLEDORInstallPath() + "WebUI\\WebApp\\App_Data\\ProductInfos.xsd",
                   GetCALLEDORInstallPath() + "WebUI\\WebApp\\App_Data\\ProductInfos.xml")
        {
            DataTable dtSummary = null;
            // Links item to info to version to product; each step is an inner join, so a row
            // missing any link is dropped, and repeated column names come back with a "_Second"
            // suffix.
            dtSummary = DataTableOperator.Join(m_doc.DataSet.Tables["ActiveUpdateItem"],
                                               m_doc.DataSet.Tables["ActiveUpdateInfo"],
                                               "ActiveUpdateInfo_Id",
                                               "ActiveUpdateInfo_Id");
            dtSummary = DataTableOperator.Join(dtSummary,
                                               m_doc.DataSet.Tables["ProductVersionInfo"],
                                               "ProductVersionInfo_Id",
                                               "ProductVersionInfo_Id");
            dtSummary = DataTableOperator.Join(dtSummary,
                                               m_doc.DataSet.Tables["ProductInfo"],
                                               "ProductInfo_Id",
                                               "ProductInfo_Id");
            table = dtSummary;
        }
        #endregion

    }

}
