/*
 * Wraps an inventory query job and writes its results to a CSV file in pages. CreateJob creates
 * the inner CmdHandler_Inventory job and must come first, since every other method goes through
 * that job. DoJob runs the inner query to completion, then writes a header row and pages of up to
 * 1000 rows to a UTF-8 file under the install path. QueryProgress blends the inner job's progress
 * with the export's own, QueryResult hands back the file path, and Cancel sets a flag that DoJob
 * checks between steps. Remove discards the inner job and the file.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using log4net;
using System.Reflection;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using AlmeZo.CALLEDOR.CmdProcessor.NET.CmdHandler.Inventory;

namespace AlmeZo.CALLEDOR.CmdProcessor.NET
{
    public class CmdHandler_Inventory_Export : ICmdHandler
    {
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(CmdHandler_Inventory_Export));
        private static readonly string m_Mod = "[cmdInventoryExport]";
        private static int m_CmdType = 1002;
        /// <summary>
        /// Static, so the configuration is loaded once on first use and then shared by every export
        /// job.
        /// </summary>
        private static SystemConfigurationXmlWrapper m_sysCfg = null;

        private CmdHandler_Inventory m_InventoryJob;
        private string m_strInventoryJobID;
        private string m_strJobID = "";
        private string m_strFilename;
        private StreamWriter m_StreamWriter = null;
        /// <summary>
        /// Progress from 0 to 100 for the CSV-writing phase only; QueryProgress scales it into the
        /// last 20 percent.
        /// </summary>
        private int m_nProgress = 0;
        private String m_strResourceType;

        /// <summary>
        /// Because the loop stops on this flag but still reaches the close, cancelling mid-export
        /// leaves a partial file that is closed.
        /// </summary>
        private bool m_bCancelled = false;

        /// <summary>
        /// Looks up the header text for a key in the endpoint string table and falls back to the
        /// key itself when there is no entry, so no header cell is empty; e.g. if "os" has no
        /// entry, the cell is "os".
        /// </summary>
        private String getExportColumnName_Endpoint(String strJsonKey)
        {
            String strItemID = "EndpointDirectoryExportColumnName";
            String strExportColumnName = StringTableUtility.Instance.GetDisplayNameByID(strItemID, strJsonKey);
            if (String.IsNullOrEmpty(strExportColumnName))
                return strJsonKey;
            else
                return strExportColumnName;
        }

        /// <summary>
        /// Same lookup against the user string table, with the same fallback to the raw key.
        /// </summary>
        private String getExportColumnName_User(String strJsonKey)
        {
            String strItemID = "UserDirectoryExportColumnName";
            String strExportColumnName = StringTableUtility.Instance.GetDisplayNameByID(strItemID, strJsonKey);
            if (String.IsNullOrEmpty(strExportColumnName))
                return strJsonKey;
            else
                return strExportColumnName;
        }

        /// <summary>
        /// Each list sets the column order of both the header and every data row, since
        /// exportColumnName and exportRows read the same array; any resource type other than the
        /// user type gets the endpoint list.
        /// </summary>
        String[] m_lstJsonKey_User = { "importance","user","domain","manager","endpoints","PolicyCount", "SecurityIncidents"};
        String[] m_lstJsonKey_Endpoint = { "importance","endpoint","ip_address","type","os","endpoint_server_full","user","SecurityIncidents"};

        //------------------------------------------
        //# Method new
        //------------------------------------------
        public CmdHandler_Inventory_Export()
        {
        }

        //------------------------------------------
        //# Method CreateJob
        //------------------------------------------
        public string CreateJob(string parameters, string connectionString, string userGuid, int defaultTimeout)
        {
            m_logger.DebugFormat("{0}: >>>> Enter {1}.{2}", m_Mod, this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            // The caller's parameters, connection string, user and timeout go to the inner job as
            // they are; this handler adds only the export step on top of it.
            m_InventoryJob = new CmdHandler_Inventory();

            m_strInventoryJobID = m_InventoryJob.CreateJob(parameters, connectionString, userGuid, defaultTimeout);
            // Callers track this export by its own new GUID, not by the inner job's ID; the GUID
            // also goes into the CSV file name.
            m_strJobID = System.Guid.NewGuid().ToString();
            m_logger.DebugFormat("{0}: <<<< Leave {1}.{2}, JobID={3}", m_Mod, this.GetType().Name, MethodBase.GetCurrentMethod().Name, m_strJobID);

            return m_strJobID;
        } //method CreateJob

        /// <summary>
        /// Reads rowRecords from a result page as the total row count; an unparsable result or a
        /// missing field is logged and gives 0.
        /// </summary>
        private int getTotalCount(String strJson)
        {
            int iTotalCount = 0;
            try
            {
                JObject resultObject = JsonConvert.DeserializeObject<JObject>(strJson);
                iTotalCount = (int)resultObject["rowRecords"];
            }
            catch (Exception e)
            {
                m_logger.ErrorFormat("{0}: getTotalCount Exception:{1}", m_Mod, e.ToString());
            }
            return iTotalCount;
        }

        /// <summary>
        /// Returns the data array of a result page, or null when parsing fails; exportRows relies
        /// on its own catch to handle that null.
        /// </summary>
        private JArray getDataRows(String strJson)
        { 
            JArray arrayDataRow = null;
            try
            {
                JObject resultObject = JsonConvert.DeserializeObject<JObject>(strJson);
                arrayDataRow = (JArray)resultObject["data"];
            }
            catch (Exception e)
            {
                m_logger.ErrorFormat("{0}: getDataRows Exception:{1}", m_Mod, e.ToString());
            }
            return arrayDataRow;
        }

        /// <summary>
        /// Writes one header line of quoted names joined by commas, e.g.
        /// "importance","user","domain",... for users. The empty check only keeps a comma off the
        /// first name, and every cell after that is non-empty because it already carries its
        /// quotes.
        /// </summary>
        private void exportColumnName(StreamWriter sw, String strResourceType)
        {
            String strExportColumns = String.Empty;
            String[] lstJsonKey;
            if (strResourceType == ResourcetypeDef.RESOURCETYPE_USER)//"UserResource"
            {
                lstJsonKey = m_lstJsonKey_User;
            }
            else
            {
                lstJsonKey = m_lstJsonKey_Endpoint;
            }
            foreach (String jsonKey in lstJsonKey)
            {
                String exportColName;
                if (strResourceType == ResourcetypeDef.RESOURCETYPE_USER)//"UserResource"
                    exportColName = getExportColumnName_User(jsonKey);
                else
                    exportColName = getExportColumnName_Endpoint(jsonKey);
                if (String.IsNullOrEmpty(strExportColumns))
                    strExportColumns = strExportColumns + "\"" + exportColName + "\"";
                else
                    strExportColumns = strExportColumns + ",\"" + exportColName + "\"";

            }//foreach
            m_logger.DebugFormat("{0}: writeline:{1}", m_Mod, strExportColumns);
            sw.WriteLine(strExportColumns);
        }

        /// <summary>
        /// Writes one quoted, comma-joined line per object in the page's data array and returns how
        /// many lines it wrote. A missing key gives null, which is written as an empty cell "".
        /// Each line is built in full before WriteLine, so an exception mid-row writes nothing of
        /// that row; the catch then returns the rows already written, and a null data array returns
        /// 0.
        /// </summary>
        private int exportRows(StreamWriter sw, String strJson)
        {
            String[] lstJsonKey;
            if (m_strResourceType == ResourcetypeDef.RESOURCETYPE_USER)
            {
                lstJsonKey = m_lstJsonKey_User;
            }
            else
            {
                lstJsonKey = m_lstJsonKey_Endpoint;
            }
            int iCount = 0;
            try
            {
                JArray arrayDataRow = getDataRows(strJson);
                String strFieldValue;
                String strLine = String.Empty;
                foreach (JObject data in arrayDataRow)
                {
                    strLine = String.Empty;
                    foreach (String jsonKey in lstJsonKey)
                    {
                        strFieldValue = (String)data[jsonKey];
                        if (String.IsNullOrEmpty(strLine))
                            strLine = strLine + "\"" + strFieldValue + "\"";
                        else
                            strLine = strLine + ",\"" + strFieldValue + "\"";
                    }//foreach lstValue
                    m_logger.DebugFormat("{0}, writeline:{1}", m_Mod, strLine);
                    sw.WriteLine(strLine);
                    iCount++;
                }//foreach jarray
            }
            catch (Exception e)
            {
                m_logger.ErrorFormat("{0}: exportRows Exception:{1}", m_Mod, e.ToString());
            }
            return iCount;
        }

        /// <summary>
        /// Builds the paging request for the inner job, e.g. (1000, 1999) gives
        /// {"top":1000,"bottom":1999}.
        /// </summary>
        private String composeQueryParam(int nTop, int nBottom)
        {
            return "{\"top\":" + nTop + ",\"bottom\":" + nBottom + "}";
        }
        /// <summary>
        /// Joins the configured install path, the fixed export subfolder and the file name
        /// directly, so the install path must end with a separator.
        /// </summary>
        private String composeFilePathName(String strJobID)
        {
            if (m_sysCfg == null)
            {
                m_sysCfg = new SystemConfigurationXmlWrapper();
                m_sysCfg.LoadFromFile("");
            }

            String strCALLEDORInstallPath = m_sysCfg.GetValueByParameterName("m_strTMS_InstallPath");
            String strCALLEDORExportSubPath = @"WebUI\WebApp\App_Data\exports\temp\";
            // The name combines the current time with the job ID, so each export gets its own path.
            String strFilename = DateTime.Now.ToString("MMddyyyy_HHmmss") + "_" + strJobID + "_" + @"UserEndpointDirectory.csv";

            return strCALLEDORInstallPath + strCALLEDORExportSubPath + strFilename;
        }

        //------------------------------------------
        //# Method DoJob
        //------------------------------------------
        public void DoJob()
        {
            m_logger.DebugFormat("{0}: >>>> Enter {1}.{2}", m_Mod, this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            String bstrQueryResult = String.Empty;
            String strQueryParam = String.Empty;

            //do general inventory querry 
            m_InventoryJob.DoJob();

            // The inner query has run to completion by now; a cancel during it returns here before
            // any file is created, so QueryResult then returns null.
            if (m_bCancelled)
            {
                m_logger.DebugFormat("{0}: Export job is Cancelled", m_Mod, m_strJobID);
                m_logger.DebugFormat("{0}: <<<< Leave {1}.{2}, JobID={3}", m_Mod, this.GetType().Name, MethodBase.GetCurrentMethod().Name, m_strJobID);
                return;
            }//if m_bCancelled

            m_strResourceType = m_InventoryJob.ResourceType;//e.g. UserResource, EndpointResource
            m_strFilename = composeFilePathName(m_strJobID);
            m_logger.DebugFormat("{0}: csv filename:{1}, JobID={2} ", m_Mod, m_strFilename, m_strJobID);

            // Opened with append set to false, so a file already at this path is overwritten
            // rather than extended.
            m_StreamWriter = new StreamWriter(m_strFilename, false, System.Text.Encoding.UTF8);

            //write the column name to the output csv file
            exportColumnName(m_StreamWriter, m_strResourceType);

            int iCount = 0; //# of rows per query
            // Seeded only so the loop runs at least once; each page replaces it with the
            // rowRecords count the inner job reports.
            int totalCount = 1000;
            int iAlreadyExportCount = 0;
            int nPageSize = 1000;
            while ((iAlreadyExportCount < totalCount) && (!m_bCancelled))
            {
                // Requests the next page of nPageSize rows, starting at the number of rows already
                // written.
                strQueryParam = composeQueryParam(iAlreadyExportCount, iAlreadyExportCount+nPageSize - 1);
                bstrQueryResult = m_InventoryJob.QueryResult(strQueryParam);
                m_logger.DebugFormat("{0}, QueryResult:{1}", m_Mod, bstrQueryResult);
                totalCount = getTotalCount(bstrQueryResult);
                m_logger.DebugFormat("{0}, total rows:{1}", m_Mod, totalCount);
                //write bstrQueryResult to CSV file
                iCount = exportRows(m_StreamWriter, bstrQueryResult);

                // If a page yields no rows (an empty or unparsable result), the loop ends here and
                // the export counts as done.
                if (iCount == 0)
                {
                    m_nProgress = 100;
                    break;
                }
                // Progress below is the share of rows written so far, e.g. 2000 of 2500 gives 80,
                // and a reported total of 0 gives 100.
                iAlreadyExportCount += iCount;
                //+0:if total:500, nPageSize:1000, first query:iCount=500, totale:1000
                //       then iAlreadyExportCount:500 
                //+1:if total:1000, nPageSize:1000, first query:iCount=1000, totale:1000
                //       then iAlreadyExportCount:1000 exit the loop 
                //+2:if total:1200, nPageSize:1000, first query:iCount=1000, totale:1200 
                //       then iAlreadyExportCount:1000 , need one more loop

                m_nProgress = (totalCount > 0) ? iAlreadyExportCount * 100 / totalCount : 100;
            }//while

            // Closing flushes the buffered rows to the file; the loop reaches this point after a
            // normal finish, an empty page or a cancel.
            m_StreamWriter.Close();

            m_logger.DebugFormat("{0}: <<<< Leave {1}.{2}, JobID={3}", m_Mod, this.GetType().Name, MethodBase.GetCurrentMethod().Name, m_strJobID);
        } //method DoJob

        //------------------------------------------
        //# Method QueryResult
        //------------------------------------------

        public string QueryResult(string strParam)
        {
            m_logger.DebugFormat("[cmdInventoryExport] QueryResult, JobID={0}, ret FileName={1}", m_strJobID, m_strFilename);
            // Returns only the file path, which is null until DoJob has composed it.
            return m_strFilename;
        } //method QueryResult

        //------------------------------------------
        //# Method QueryProgress
        //------------------------------------------

        public string QueryProgress()
        {
            m_logger.DebugFormat("{0}: >>>> Enter {1}.{2}", m_Mod, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            int nProgress = 0;
            // The inner job's progress JSON is passed back with only its progress value rewritten;
            // its other fields stay as the inner job reported them.
            String bstrResult = m_InventoryJob.QueryProgress();
            JObject resultObject = new JObject();
            // These defaults are replaced by the parse that follows; the catch and the else branch
            // below build the same progress 0, status 6 object when the result can't be used.
            if (String.IsNullOrEmpty(bstrResult))
            {
                resultObject.Add("progress", 0);
                resultObject.Add("status", 6);
            }
            try
            {
                resultObject = JsonConvert.DeserializeObject<JObject>(bstrResult);
            }
            catch (Exception e)
            {
                m_logger.ErrorFormat("{0}: Exception \n{1}", m_Mod, e.ToString());
                resultObject = new JObject();
                resultObject.Add("progress", 0);
                resultObject.Add("status", 6);
            }
            int iProgress = 0;
            // Inner progress fills 0 to 80 and the CSV phase fills 80 to 100. For example, inner
            // 50 gives 40, and inner 100 with the export at 60 gives 80 + 12 = 92.
            if (resultObject != null && int.TryParse(resultObject["progress"].ToString(), out iProgress))
            {
                //if iProgress = 100 do not mean done 
                //the inventory query takes the first 80%, the CSV export the last 20%
                if(iProgress<100)
                    nProgress = iProgress*80/100;
                else
                    nProgress = 80 + m_nProgress*20/100;
                resultObject["progress"] = nProgress;
            }
            else
            {
                resultObject = new JObject();
                resultObject.Add("progress", 0);
                resultObject.Add("status", 6);
            }
            m_logger.DebugFormat("{0}: Progress:{1}", m_Mod, nProgress);
            m_logger.DebugFormat("{0}: <<<< Leave {1}.{2}, JobID={3}, Progress={4}", m_Mod, this.GetType().Name, MethodBase.GetCurrentMethod().Name, m_strJobID, nProgress);
            return resultObject.ToString();
        } //method QueryProgress

        public bool IsExpired()
        {
            m_logger.Debug("[cmdInventoryExport] IsExpired");
            // Expiry is decided entirely by the inner job.
            return (m_InventoryJob.IsExpired());
        } //method IsExpired

        public void Cancel()
        {
            m_logger.DebugFormat("{0}: >>>> Enter {1}.{2}", m_Mod, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            // Cancels the inner job first, then sets the flag that DoJob checks after the inner
            // query returns and before each page.
            m_InventoryJob.Cancel();
            m_bCancelled = true;
            m_logger.DebugFormat("{0}: <<<< Leave {1}.{2}", m_Mod, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
        } //method Cancel


        public void Remove()
        {
            m_logger.DebugFormat("{0}: >>>> Enter {1}.{2}", m_Mod, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            m_InventoryJob.Remove();
            // File.Exists returns false for a null path, so calling Remove before DoJob has named
            // the file skips the delete.
            if (File.Exists(m_strFilename))
            {
                File.Delete(m_strFilename);
            }
            m_logger.DebugFormat("{0}: <<<< Leave {1}.{2}", m_Mod, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
        }

    } //class CmdHandler_Inventory_Export
} //namespace AlmeZo.CALLEDOR.CmdProcessor.NET
