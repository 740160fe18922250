/*
 * Turns parallel arrays of country names, codes and counts into map content for a report. The
 * constructor copies the arrays, loads a localized not-available text used to filter codes, and
 * configures log4net. InsertMapData makes one pass over the countries that builds a JavaScript
 * data array and the min and max color values, then wraps them in a script block.
 * CreateMapComponent emits the matching HTML: either a containerMap div or an img tag for
 * Highmaps.png. GenerateMapImage writes supplied data to MapData.txt in a per-InstID export
 * folder, then runs phantomjs with html_render.js against MapUnit.aspx so that Highmaps.png is
 * rendered into that folder.
 */
using System;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Web;
using log4net;
using log4net.Config;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
	public class MapData
	{
        /// <summary>
        /// Parallel arrays where entry i of each array describes one country. GetMapData loops over
        /// the length of CountryNames and uses the same index into the other two, so codes and data
        /// must be at least as long as names.
        /// </summary>
        private string[] m_CountryCodes;
        private string[] m_CountryNames;
        private double[] m_Data;
        /// <summary>
        /// Localized text loaded in the constructor. A country code equal to it is left off the
        /// map, and it is empty when the string table cannot be loaded.
        /// </summary>
        private string m_NotAvailable;
        /// <summary>
        /// Set only by GetMapData, so HasData stays false until InsertMapData has run.
        /// </summary>
        private bool m_hasData;
        private string m_InstID;
        /// <summary>
        /// Range bounds written into the page script. On a fresh instance both stay at 1 when no
        /// country passes the filters in GetMapData.
        /// </summary>
        private int m_maxColorValue = 1;
        private int m_minColorValue = 1;

		public MapData(string[] countryNames, string[] countryCodes, double[] countData, string strInstID)
        {
            // The inputs are copied into new arrays, so later changes to the caller's arrays do
            // not alter the map. A null argument throws here on .Length.
            m_CountryCodes = new string[countryCodes.Length];
            m_CountryNames = new string[countryNames.Length];
            m_Data = new double[countData.Length];

            countryCodes.CopyTo(m_CountryCodes, 0);
            countryNames.CopyTo(m_CountryNames, 0);
            countData.CopyTo(m_Data, 0);
            m_hasData = false;
            m_InstID = strInstID;
            // Needs a live HTTP request, because the string table path is resolved through
            // HttpContext.Current and the lookup uses the current membership user's code page.
            StringTableXmlWrapper stMgr = XmlResourceManager.GetStringTableResource(HttpContext.Current.Server.MapPath("~/App_Data/StringTable.xml"), CALLEDOR_MembershipUser.CodePage) as StringTableXmlWrapper;
            if (null != stMgr)
            {
                m_NotAvailable = stMgr.GetDisplayNameByID("DDI_PoC_Report_File_Not_Available", "SLF_PRODUCT_TVCS", "DDI_PoC_Report", CALLEDOR_MembershipUser.CodePage);
            }
            else
                m_NotAvailable = string.Empty;
            // Reloads the log4net configuration file every time an instance is constructed.
            InitLog4net();
        }

        public string InstID
        {
            get { return m_InstID; }
        }

        public bool HasData
        {
            get { return m_hasData; }
        }

        public string[] CountryCodes
        {
            get { return m_CountryCodes; }
        }

        public string[] CountryNames
        {
            get { return m_CountryNames; }
        }

        public double[] CountData
        {
            get { return m_Data; }
        }

        /*
         * Implementation to generate js part of highmap (i.e. js part of HighChart)
         **/
        private StringBuilder GetMapData()
        {
            StringBuilder sb = new StringBuilder();
            // Reset on each call so that HasData reflects only the latest pass.
            m_hasData = false;
            sb.AppendFormat("var data= [\n");
            if (m_CountryCodes == null || m_CountryNames == null || m_Data == null)
            {
                sb.AppendFormat("];");
                return sb;
            }

            // Example: with three names, codes [FR, "", DE] and data [3.5, 9, 7], FR is written
            // with value 3 and a trailing comma. Index 1 is skipped for its empty code. DE is
            // written with value 7 and no comma because it is the last index. The bounds end as
            // min 3 and max 7.
            for (int index = 0; index < m_CountryNames.Length; ++index)
            {
                if (!string.IsNullOrEmpty(m_CountryCodes[index]) && m_CountryCodes[index] != m_NotAvailable)
                {
                    // Values are truncated to int before this test, so 0.7 counts as 0 and is
                    // dropped, and 12.9 is written as 12.
                    if ((int)m_Data[index] <= 0)
                        continue;  

                    // The first kept entry seeds both bounds, replacing the initial 1s so that the
                    // bounds come only from real data.
                    if (!m_hasData)
                    {
                        m_minColorValue = (int)m_Data[index];
                        m_maxColorValue = (int)m_Data[index];
                        m_hasData = true;
                    }

                    if (m_Data[index] > m_maxColorValue)
                        m_maxColorValue = (int)m_Data[index];
                    if (m_Data[index] < m_minColorValue)
                        m_minColorValue = (int)m_Data[index];

                    if (index != m_CountryNames.Length - 1)
                    {
                        sb.AppendFormat("{{\"code\": \"{0}\", \"value\": {1}, \"name\": \"{2}\"}},\n", m_CountryCodes[index], (int)m_Data[index], m_CountryNames[index]);
                    }
                    else
                    {
                        sb.AppendFormat("{{\"code\": \"{0}\", \"value\": {1}, \"name\": \"{2}\"}}\n", m_CountryCodes[index], (int)m_Data[index], m_CountryNames[index]);
                    }
                }
            }
            sb.AppendFormat("];");
            return sb;
        }

        public StringBuilder InsertMapData()
        {
            StringBuilder mapDataSb = new StringBuilder();
            StringBuilder resultSb = new StringBuilder();

            // GetMapData has to run before the format call below reads m_minColorValue and
            // m_maxColorValue, because it is what computes them.
            mapDataSb = GetMapData();
            // Defines the globals data, minColorValue and maxColorValue in a single script block.
            resultSb.AppendFormat("<script type=\"text/javascript\">\n{0}\nvar minColorValue={1};\nvar maxColorValue={2};\n</script>\n", mapDataSb.ToString(), m_minColorValue, m_maxColorValue);            
            m_logger.DebugFormat("[InsertMapData] Result = {0}", resultSb);
            return resultSb;
        }

        /*
        * Implementation to generate html part of highmap
        **/
        public StringBuilder CreateMapComponent(string strFormat)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<table width=\"0\" class=\"map-border\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">\n<tr>");

            // The format string is matched exactly against the OutputFormat enum names. Any other
            // value yields a table row with no cell.
            if (strFormat == OutputFormat.HTML5.ToString())
            {
                sb.AppendLine("<td><div id=\"containerMap\" class=\"map-style\"></div></td>");
            }
            else if (strFormat == OutputFormat.PDF.ToString())
            {
                // PDF output references Highmaps.png by a relative path, which is the file name
                // GenerateMapImage renders.
                sb.AppendLine("<td><img src=\"./Highmaps.png\"></td>");
            }

            sb.AppendLine("</tr>\n</table>");
            m_logger.DebugFormat("[CreateMapComponent] Result = {0}", sb);
            return sb;
        }
        
        /*
         * Generate a file to store js data for map and call phantomjs to generate map image (.png)
         **/
        public bool GenerateMapImage(StringBuilder strMapData)
        {
            // The folder is the export directory with InstID appended, and it must already exist.
            // File.WriteAllText does not create directories, and the resulting IOException makes
            // the method return false.
            string reportTempFolder = ReportUtility.GetReportExportDirectory() + m_InstID;  
            string mapDataPath = reportTempFolder + "\\MapData.txt";
            // InstID is escaped for the query string, and null becomes an empty value.
            string requestMapUrl = ReportUtility.GetCMServerURL() + "WebApp/Reports/Factory/MapUnit.aspx?InstID=" + Uri.EscapeDataString(m_InstID ?? string.Empty);            
            string jsFolderPath = ReportUtility.GetInstallPath() + "WebUI\\WebApp\\js";

            m_logger.DebugFormat("[GenerateMapImage][{0}] Request map image URL={1}", m_InstID, requestMapUrl);

            string strFileName = ReportUtility.GetInstallPath() + "phantomjs.exe";
            m_logger.DebugFormat("[GenerateMapImage][{0}] File Name={1}", m_InstID, strFileName);

            // phantomjs receives the render script, the page URL and the PNG output path, each in
            // quotes. Double quotes are removed from the folder in the output path so they cannot
            // end that quoted argument early.
            string strArguments = string.Format(@"--ignore-ssl-errors=yes ""{0}\html_render.js"" ""{1}"" ""{2}\Highmaps.png""", jsFolderPath, requestMapUrl, reportTempFolder.Replace("\"", string.Empty));
            m_logger.DebugFormat("[GenerateMapImage][{0}] Argument={1}", m_InstID, strArguments);

            try
            {
                // The data is written before the process starts, so a write failure skips the
                // launch and the method returns false.
                File.WriteAllText(mapDataPath, strMapData.ToString());

                ProcessStartInfo processStartInfo = new ProcessStartInfo();
                processStartInfo.FileName = strFileName;
                processStartInfo.Arguments = strArguments;
                processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                processStartInfo.CreateNoWindow = true;
                processStartInfo.RedirectStandardError = true;
                processStartInfo.RedirectStandardOutput = true;
                processStartInfo.UseShellExecute = false;

                // Launch and read failures are only logged. Once the data file is written, the
                // method returns true whether or not the image was produced.
                try
                {
                    using (Process process = Process.Start(processStartInfo))
                    {
                        // Standard error is collected asynchronously while standard output is read,
                        // so neither pipe can fill up and block the process.
                        StringBuilder stdErrorSb = new StringBuilder();
                        process.ErrorDataReceived += (sender, e) => { if (e.Data != null) { lock (stdErrorSb) { stdErrorSb.AppendLine(e.Data); } } };
                        process.BeginErrorReadLine();
                        using (StreamReader reader = process.StandardOutput)
                        {
                            // ReadToEnd blocks until phantomjs closes its standard output.
                            // WaitForExit then waits for the process itself to end.
                            string stdOutput = reader.ReadToEnd();
                            m_logger.DebugFormat("[GenerateMapImage][{0}] command output={1}", m_InstID, stdOutput);
                        }
                        process.WaitForExit();
                        // Uses the same lock as the ErrorDataReceived handler, which runs on
                        // another thread.
                        lock (stdErrorSb)
                        {
                            string stdError = stdErrorSb.ToString();
                            m_logger.DebugFormat("[GenerateMapImage][{0}] command error={1}", m_InstID, stdError);
                        }
                    }
                }
                catch (Exception exp)
                {
                    m_logger.ErrorFormat("[GenerateMapImage][{0}] Fail to execute command({1})", m_InstID, exp);
                }
                return true;
            }
            catch (IOException ioException)
            {
                m_logger.ErrorFormat("[GenerateMapImage][{0}] Fail to write map data into MapData.txt({1})", m_InstID, ioException);
            }
            catch (Exception ex)
            {
                m_logger.ErrorFormat("[GenerateMapImage][{0}] Exception: {1}", m_InstID, ex);
            }
            return false;
        }

        private void InitLog4net()
        {
            XmlConfigurator.Configure(new FileInfo(ReportUtility.GetLoggerLocation()));
        }

        /// <summary>
        /// Shared by all instances. It is named after ResultAnalyizer, so entries are logged under
        /// that type's logger.
        /// </summary>
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(ResultAnalyizer));
    }
}
