/*
 * Tags detection logs with third-party information in batches, but only while the plug-in menu
 * setting is on. The static constructor reads the tagging settings and builds the four service
 * managers. SetConnectionPool then creates the two data providers and gives the connection string
 * to the DDI and DDEI managers, so it must run before execute. Each execute call tags DDI logs
 * first, then DDEI file logs, DDEI URL logs and DDEI logs. Each batch goes through query, rating
 * and a database update. All state is static, so every instance shares the same managers and
 * providers.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using AlmeZo.CALLEDOR.Utilities.DB;
using log4net;
using AlmeZo.DDMOrange.RestfulServiceUtility;

namespace AlmeZo.CALLEDOR.LogProcessor.OfflineBatch
{
    /// <summary>
    /// cehck if a 3rd-party tag function is needed.
    /// </summary>
    public class Tag3rdPartyInformation
    {
        static ILog m_log = LogManager.GetLogger(typeof(Tag3rdPartyInformation));

        /// <summary>
        /// Null until SetConnectionPool runs with the plug-in menu enabled. Used to read untagged
        /// logs, store tags, move watermarks and apply ignore rules for every log kind.
        /// </summary>
        private static WebDetectionViewDataProvider m_dao = null;
        /// <summary>
        /// Used only to read the highest email detection ID, which is then handed to every DDEI
        /// pass.
        /// </summary>
        private static EmailDetectionViewDataProvider edv_dao = null;
        /// <summary>
        /// Only the static constructor builds the managers, and only when the plug-in menu is
        /// enabled; otherwise they stay null.
        /// </summary>
        private static DDIServiceManager DDI_Manager;
        private static DDEIServiceManager DDEI_Manager;
        private static DDEIFileServiceManager DDEI_File_Manager;
        private static DDEIURLServiceManager DDEI_URL_Manager;
        /// <summary>
        /// Returned unchanged by GetERS_AC_Code and handed to ERSService&lt;DDEILog&gt; before each
        /// DDEI batch loop.
        /// </summary>
        private static string DEFAULT_ERS_AC_CODE = "<ERS_AC_CODE>";
        /// <summary>
        /// Does nothing when the plug-in menu is disabled. The pooled connection is used only to
        /// read its connection string and is disposed when the using block ends. The providers and
        /// managers keep the string, not the connection.
        /// </summary>
        public static void SetConnectionPool(TmConnectionPool connPool)
        {
            // Calling a static member runs the static constructor first. So whenever this check
            // passes and the setting has not changed since then, the managers used below already
            // exist.
            if (IsPlugInMenuEnabled())
            {
                using (IAutoConn conn = connPool.GetConnection())
                {
                    string connectionStr = conn.SqlConn.ConnectionString;

                    m_dao = new WebDetectionViewDataProvider(connectionStr);
                    edv_dao = new EmailDetectionViewDataProvider(connectionStr);
                    // Called once here, before any tagging batch runs.
                    m_dao.InitialTaggingWatermark();
                    DDI_Manager.setConnectionString(connectionStr);
                    DDEI_Manager.setConnectionString(connectionStr);
                    m_log.InfoFormat("Tag3rdPartyInformation: Set connection string : {0}.", connectionStr);
                }
            }
        }
        /// <summary>
        /// Reads the plug-in menu, Orange service, tagging services and maximum duration settings
        /// once for the type. If the configuration cannot be read, each reader falls back to false,
        /// an empty string or 2 minutes.
        /// </summary>
        static Tag3rdPartyInformation()
        {
            if (IsPlugInMenuEnabled())
            {
                bool IsEnabledOrangeService = Tag3rdPartyInformation.IsEnabledOrangeService();
                string TaggingServices = Tag3rdPartyInformation.GetTaggingServices();
                int TaggingServicesMaxDurationInMins = Tag3rdPartyInformation.GetTaggingServicesMaxDurationInMins();
                DDI_Manager = new DDIServiceManager(IsEnabledOrangeService, TaggingServices, TaggingServicesMaxDurationInMins);
                DDEI_Manager = new DDEIServiceManager(TaggingServices, TaggingServicesMaxDurationInMins);
                DDEI_File_Manager = new DDEIFileServiceManager(TaggingServicesMaxDurationInMins);
                DDEI_URL_Manager = new DDEIURLServiceManager(TaggingServices, TaggingServicesMaxDurationInMins);
            }
        }

        /// <summary>
        /// Both branches return true, so the result does not report failed batches; failures only
        /// appear in the log. DDI tagging finishes before any DDEI tagging starts.
        /// </summary>
        public bool execute()
        {
            // The setting is read again from the configuration on every call, not cached.
            if (Tag3rdPartyInformation.IsPlugInMenuEnabled())
            {
                m_log.InfoFormat("[DDM Tagging]Execute Tagging");
                tagDDILog();
                tagDDEILog();
                m_log.InfoFormat("[DDM Tagging]END Tagging");
                return true;
            }
            else
            {
                m_log.DebugFormat("Tagging not enabled.");
                return true;
            }
         
        }
        /// <summary>
        /// Check plugin menu enabled in System Setting.
        /// </summary>
        /// <returns>
        /// <para>plugin menu: Enabled, return true</para>
        /// <para>plugin menu: Disabled or exception, return false</para>
        /// </returns>
        private static bool IsPlugInMenuEnabled()
        {
            bool flag = false;
            try
            {
                // Each call builds a new wrapper and reloads the configuration. Only the value 1
                // counts as enabled, and any load or parse error is swallowed and reported as
                // disabled.
                AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility.SystemConfigurationXmlWrapper xmlWrapper = new Utilities.WebUtilities.XmlUtility.SystemConfigurationXmlWrapper();
                xmlWrapper.LoadFromFile("");
                flag = ((int)xmlWrapper.GetUInt32ByParameterName("m_PlugInMenuListEnabled") == 1);
            }
            catch
            {
                m_log.Warn("Read m_PlugInMenuListEnabled failed, set disabled");
            }
            m_log.InfoFormat("IsPlugInMenuEnabled: {0}.", flag.ToString());
            return flag;
        }

        /// <summary>
        /// Check ddp service enabled from web console.
        /// </summary>
        /// <returns>
        /// <para>ddp service: Enabled, return true</para>
        /// <para>ddp service: Disabled or exception, return false</para>
        /// </returns>
        private static bool IsEnabledOrangeService()
        {
            bool flag = false;
            try
            {
                AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility.SystemConfigurationXmlWrapper xmlWrapper = new Utilities.WebUtilities.XmlUtility.SystemConfigurationXmlWrapper();
                xmlWrapper.LoadFromFile("");
                // Compared as text, so only exactly "1" enables the service; "1 " or "true" read
                // as disabled.
                flag = "1".Equals(xmlWrapper.GetValueByParameterName("m_strOrangeService"));
            }
            catch
            {
                m_log.Warn("Read m_PlugInMenuListEnabled failed, set disabled");
            }
            m_log.InfoFormat("IsPlugInMenuEnabled: {0}.", flag.ToString());
            return flag;
        }
        /// <summary>
        /// Get taggingservices max duration file from web console.
        /// </summary>
        /// <returns>
        /// <para>max duration in minutes, or 2 on exception</para>
        /// </returns>
        private static int GetTaggingServicesMaxDurationInMins()
        {
            // The default of 2 minutes stays when the parameter is missing or cannot be parsed.
            int maxduration = 2;
            try
            {
                AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility.SystemConfigurationXmlWrapper xmlWrapper = new Utilities.WebUtilities.XmlUtility.SystemConfigurationXmlWrapper();
                xmlWrapper.LoadFromFile("");
                maxduration = (int)xmlWrapper.GetUInt32ByParameterName("m_strTaggingServicesMaxDurationInMins");
                m_log.InfoFormat("m_strTaggingServicesMaxDurationInMins({0})",maxduration.ToString());
            }
            catch
            {
                m_log.Warn("Read m_strTaggingServicesMaxDurationInMins failed, use default values(2)");
            }
            
            return maxduration;
        }
        /// <summary>
        /// Get taggingservices file from web console.
        /// </summary>
        /// <returns>
        /// <para>tagging services, or empty string on exception</para>
        /// </returns>
        private static string GetTaggingServices()
        {
            string taggingServices = String.Empty;
            try
            {
                AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility.SystemConfigurationXmlWrapper xmlWrapper = new Utilities.WebUtilities.XmlUtility.SystemConfigurationXmlWrapper();
                xmlWrapper.LoadFromFile("");
                // Trimmed so surrounding whitespace does not reach the managers that receive this
                // value.
                taggingServices = xmlWrapper.GetValueByParameterName("m_strTaggingServices").Trim();
                m_log.InfoFormat("taggingServices({0})", taggingServices);
            }
            catch
            {
                m_log.Warn("Read taggingServices failed. No Tagging accordingly.");
                taggingServices = String.Empty;
            }

            return taggingServices;
        }

         /// <summary>
         /// Runs at most 10 batches of at most 10 logs each, so one call tags no more than 100 DDI
         /// logs, and it stops early on the first empty batch. For each batch the order is query,
         /// rating, storing the tags, setting the watermark to the batch's highest SID, then
         /// applying ignore rules. A failed batch is logged and the loop moves on to the next one.
         /// </summary>
         private void tagDDILog()
         {
             m_log.InfoFormat("[DDM Tagging]Start to tag DDI log");
             DateTime now = DateTime.Now;
             // Serves both as the rows per batch and as the number of batches.
             int batchSize = 10;
             for (int i = 0; i < batchSize; i++)
             {
                 DateTime tagDDILogStartTime = System.DateTime.Now;
                 var logs = m_dao.getUntaggedDDILogByBatch(batchSize);
                 DateTime tagDDILogEndTime = System.DateTime.Now;
                 var elapsed3 = tagDDILogEndTime - tagDDILogStartTime;
                 m_log.DebugFormat("getUntaggedDDILogByBatch elapsed: ({0}) seconds", elapsed3.TotalSeconds.ToString());
                 if (logs.Count == 0)
                 {
                     m_log.InfoFormat("[DDM Tagging]No log to be tag");
                     break;
                 }
                 else
                 {
                     m_log.InfoFormat("[DDM Tagging]Batch Count:[{0}], DDI Log size: {1}", i, logs.Count);
                     long currentDDiLogID = 0;
                     try
                     {
                         DateTime startQueryTime = System.DateTime.Now;
                         var queryResults = DDI_Manager.query(logs);
                         m_log.InfoFormat("[DDM Tagging]Query result. Total: {0}, Success: {1}, Fail: {2}", queryResults.ProcessedCount, queryResults.ProcessedSuccess, queryResults.ProcessedFail);
                         DateTime endQueryTime = System.DateTime.Now;
                         var sumTimer = endQueryTime - startQueryTime;
                         // Restarting the timer after each step makes each debug line cover only
                         // the step just before it.
                         startQueryTime = System.DateTime.Now;
                         m_log.DebugFormat("query elapsed: ({0}) seconds", sumTimer.TotalSeconds.ToString());

                         DDI_Manager.rating(logs);
                         
                         endQueryTime = System.DateTime.Now;
                         sumTimer = endQueryTime - startQueryTime;
                         startQueryTime = System.DateTime.Now;
                         m_log.DebugFormat("rating elapsed: ({0}) seconds", sumTimer.TotalSeconds.ToString());
                         
                         // Taken before the update so that the catch block can still move the
                         // watermark if the update or a later step throws.
                         currentDDiLogID = getMaxID<DDILog>(logs);
                         m_dao.updateTaggedInformation(logs);

                         endQueryTime = System.DateTime.Now;
                         sumTimer = endQueryTime - startQueryTime;
                         startQueryTime = System.DateTime.Now;
                         m_log.DebugFormat("updateTaggedInformation elapsed: ({0}) seconds", sumTimer.TotalSeconds.ToString());

                         m_dao.updateDDILogWatermark(currentDDiLogID);
                         endQueryTime = System.DateTime.Now;
                         sumTimer = endQueryTime - startQueryTime;
                         startQueryTime = System.DateTime.Now;
                         m_log.DebugFormat("updateDDILogWatermark elapsed: ({0}) seconds", sumTimer.TotalSeconds.ToString());

                         m_dao.ApplyIgnoreRuleOnDDI();
                         endQueryTime = System.DateTime.Now;
                         sumTimer = endQueryTime - startQueryTime;
                         startQueryTime = System.DateTime.Now;
                         m_log.DebugFormat("ApplyIgnoreRuleOnDDI elapsed: ({0}) seconds", sumTimer.TotalSeconds.ToString());

                     }
                     catch (Exception e)
                     {
                         // A nonzero ID means query and rating succeeded for this batch, so the
                         // watermark is still set to its highest SID even though a later step
                         // failed. If query or rating threw, the ID is still 0 and the watermark
                         // is left as it was.
                         if (currentDDiLogID > 0)
                         {
                             m_dao.updateDDILogWatermark(currentDDiLogID);
                         }
                         m_log.ErrorFormat("[DDM Tagging]Tag failed. Message:{0}", e.Message);
                     }
                 }
             }

             DateTime end = DateTime.Now;
             var elapsed = end - now;
             m_log.InfoFormat("[DDM Tagging]End to tag DDI logConsume time. Consumed({0})", elapsed.TotalSeconds.ToString());
           

         }
        
        private static String GetERS_AC_Code()
        {
			return DEFAULT_ERS_AC_CODE;
        }

        /// <summary>
        /// The email detection ID is read once and the same value is passed to the file, URL and
        /// DDEI passes, which run in that order. The DDEI pass uses up to 10 batches of 10 with the
        /// same watermark handling as the DDI pass.
        /// </summary>
        private void tagDDEILog()
        {
            long maxID = getDDEIMaxID();
            tagDDEIFileLog(maxID);
            tagDDEIURLLog(maxID);
            
            m_log.InfoFormat("[DDM Tagging]Start to tag DDEI log");
            int batchSize = 10;
            // Set before the first DDEI batch is queried and rated.
            ERSService<DDEILog>.SetERS_AC_Code(GetERS_AC_Code());
            for (int i = 0; i < batchSize; i++)
            {
                var logs = m_dao.getUntaggedDDEILogByBatch(batchSize, maxID);
                if (logs.Count == 0)
                {
                    m_log.InfoFormat("[DDM Tagging]No log to be tag");
                    break;
                }
                else
                {
                    m_log.InfoFormat("[DDM Tagging]Batch Count:[{0}], DDEI Log size: {1}", i, logs.Count);
                    long currentDDiLogID = 0;
                    try
                    {
                        
                        var queryResults = DDEI_Manager.query(logs);
                        m_log.InfoFormat("[DDM Tagging]Query result. Total: {0}, Success: {1}, Fail: {2}", queryResults.ProcessedCount, queryResults.ProcessedSuccess, queryResults.ProcessedFail);
                        DDEI_Manager.rating(logs);                        
                        currentDDiLogID = getMaxID<DDEILog>(logs);
                        m_dao.updateTaggedInformation(logs);
                        m_dao.updateDDEILogWatermark(currentDDiLogID);
                        m_dao.ApplyIgnoreRuleOnDDEI();
                    }
                    catch (Exception e)
                    {
                        // Same rule as the DDI pass: the watermark moves only if query and rating
                        // finished for this batch.
                        if (currentDDiLogID > 0)
                        {
                            m_dao.updateDDEILogWatermark(currentDDiLogID);
                        }
                        m_log.ErrorFormat("[DDM Tagging]Tag failed. Message:{0}", e.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Unlike the DDI and DDEI passes, this loop has no batch limit. It keeps fetching batches
        /// of 10 until one comes back empty, and the first failure ends the whole pass. The counter
        /// i starts at 1 and only feeds the log line. No watermark is written here.
        /// </summary>
        private void tagDDEIFileLog(long maxID)
        {
            m_log.InfoFormat("[DDM Tagging]Start to tag DDEI File log");
            int batchSize = 10;
            int i = 0;
            while (true)
            {
                i++;
                var logs = m_dao.getUntaggedDDEIFileLogByBatch(batchSize, maxID);
                if (logs.Count == 0)
                {
                    m_log.InfoFormat("[DDM Tagging]No log to be tag");
                    break;
                }
                else
                {
                    m_log.InfoFormat("[DDM Tagging]Batch Count:[{0}], DDEIFile Log size: {1}", i, logs.Count);
                    try
                    {
                        var queryResults = DDEI_File_Manager.query(logs);
                        m_log.InfoFormat("[DDM Tagging]Query result. Total: {0}, Success: {1}, Fail: {2}", queryResults.ProcessedCount, queryResults.ProcessedSuccess, queryResults.ProcessedFail);
                        DDEI_File_Manager.rating(logs);
                        m_dao.updateTaggedInformation(logs);
                    }
                    catch (Exception e)
                    {
                        m_log.ErrorFormat("[DDM Tagging]Tag failed. Message:{0}", e.Message);
                        break;
                    }
                }
            }
           
        }
        /// <summary>
        /// Follows the file pass exactly, with the URL query and URL manager: no batch limit, and
        /// it stops on an empty batch or the first failure.
        /// </summary>
        private void tagDDEIURLLog(long maxID)
        {
            m_log.InfoFormat("[DDM Tagging]Start to tag DDEI URL log");
            int batchSize = 10;
            int i = 0;
            while (true)
            {
                i++;
                var logs = m_dao.getUntaggedDDEIURLLogByBatch(batchSize, maxID);
                if (logs.Count == 0)
                {
                    m_log.InfoFormat("[DDM Tagging]No log to be tag");
                    break;
                }
                else
                {
                    m_log.InfoFormat("[DDM Tagging]Batch Count:[{0}], DDEIURL Log size: {1}", i, logs.Count);
                    try
                    {
                        var queryResults = DDEI_URL_Manager.query(logs);
                        m_log.InfoFormat("[DDM Tagging]Query result. Total: {0}, Success: {1}, Fail: {2}", queryResults.ProcessedCount, queryResults.ProcessedSuccess, queryResults.ProcessedFail);
                        DDEI_URL_Manager.rating(logs);
                        m_dao.updateTaggedInformation(logs);
                    }
                    catch (Exception e)
                    {
                        m_log.ErrorFormat("[DDM Tagging]Tag failed. Message:{0}", e.Message);
                        break;
                    }
                }
            }            
        }

        /// <summary>
        /// Returns the largest SID in the list, or 0 if the list is empty or no SID is positive.
        /// For SIDs 5, 12 and 9 the running maximum goes 5, 12, 12, so the result is 12.
        /// </summary>
        private long getMaxID<T>(List<T> logs) where T : TaggedLog
        {
            long id = 0;
            foreach (T log in logs)
            {
                long tmp = log.SID;
                id = (tmp > id) ? tmp : id;
            }
            return id;
        }

        /// <summary>
        /// The provider is created in SetConnectionPool, so this needs that call to have run with
        /// the plug-in menu enabled.
        /// </summary>
        private long getDDEIMaxID()
        {
            return edv_dao.GetMaximumID();
        }
    }
}
