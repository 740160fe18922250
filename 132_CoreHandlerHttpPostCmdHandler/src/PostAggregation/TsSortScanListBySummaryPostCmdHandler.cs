/*
 * Reorders the scanEntity array inside a response. Entries are grouped by scan summary guid and
 * then server guid, and emitted in the order of the ScanSummary list and then the ServerEntity
 * list from parms. Guids are compared in upper case. Entries whose summary or server is in neither
 * list are dropped. The array node is replaced in place, and the response is stored back under
 * Response.
 */
using Core.Utility.CommandUtil.Util;
using Core.Common.CommonDefinition.Paramter;
using log4net;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Error;
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Common.CommonDefinition;
using CommonDefinition.Interface;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Handler.HttpPostCmdHandler.PostAggregation
{
    public class TsSortScanListBySummaryPostCmdHandler : Interface.IPostCmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly PostCmdHandlerHelper m_helper = new PostCmdHandlerHelper();
        private readonly AuditingUtil m_auditingUtil = new AuditingUtil();

        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(string.Format(">>"));

            #region Get Respond and Request json
            String scanSummaryGuid = "";
            string serverGuid = "";
            int totalCount = 0;
            JObject response = parms.GetJObject("Response");
            List<TMCMServerEntity> serversEntity = parms.GetTMCMServerEntityList("ServerEntity");
            List<ParmDictionary> scanSummaries = parms.GetParmDictionaryList("ScanSummary");
            string URL = parms.GetString("URL").ToUpper();
            #endregion
            m_log.Debug(string.Format("[Payload BEFORE Handling]={0}", response.ToString(formatting: Newtonsoft.Json.Formatting.None)));
            #region Sort payload property 'scanEntity' by scan summary and server

            JToken scanEntities;

            // Only runs when the path exists and holds a JArray; otherwise the response is left as
            // is.
            if(m_helper.GetJsonToken("Data.content[0].content.scanEntity", response, out scanEntities) && Object.Equals(scanEntities.GetType(), typeof(JArray)))
            {
                // Maps upper-cased summary guid to upper-cased server guid to the entries, which
                // makes the later lookups case-insensitive.
                Dictionary<string, Dictionary<string, List<JObject>>> tmp = new Dictionary<string, Dictionary<string, List<JObject>>>();
                Dictionary<string, List<JObject>> current = null;
                JArray jContents = (JArray)scanEntities;
                JArray finalResult = new JArray();
             
                // Each element must be an object with string serverGuid and scanSummaryGuid
                // values, since both are upper-cased directly.
                foreach (JObject ScanEntity in jContents)
                {
                    serverGuid = ((string)ScanEntity["serverGuid"]).ToUpper();
                    scanSummaryGuid = ((string)ScanEntity["scanSummaryGuid"]).ToUpper();
                    if (!tmp.ContainsKey(scanSummaryGuid))
                    {
                        tmp[scanSummaryGuid] = new Dictionary<string, List<JObject>>();
                    }
                    if (!tmp[scanSummaryGuid].ContainsKey(serverGuid))
                    {
                        tmp[scanSummaryGuid][serverGuid] = new List<JObject>();
                    }
                    tmp[scanSummaryGuid][serverGuid].Add(ScanEntity);
                }
                // Example: summaries [S2, S1], servers [A, B], entries S1/A, S2/B, S1/B, S3/A. The
                // output is S2/B, S1/A, S1/B, and S3/A is dropped. Entries in one group keep their
                // original order.
                foreach (var scanSummary in scanSummaries)
                {
                    scanSummaryGuid = scanSummary.GetString("ScanSummaryGuid").ToUpper();
                    if(tmp.ContainsKey(scanSummaryGuid))
                    {
                        current = tmp[scanSummaryGuid];
                        foreach (var serverEntity in serversEntity)
                        {
                            serverGuid = serverEntity.ServerID.ToUpper();
                            if(current.ContainsKey(serverGuid))
                            {
                                foreach (var scanEntity in current[serverGuid])
                                {
                                    totalCount++;
                                    finalResult.Add(scanEntity);
                                }
                            }
                        }
                    }
                }
                // Replace swaps the array node inside response itself, so response carries the new
                // order without being rebuilt.
                scanEntities.Replace(finalResult);
            }
            
            #endregion

            // totalCount is the number of kept entries and is only logged.
            m_log.Debug(string.Format("[Payload AFTER Handling]={0};[TotalCount]={1};", response.ToString(formatting: Newtonsoft.Json.Formatting.None), totalCount));
            parms.SetJObject("Response", response);
            return parms;
        }
    }
}
