/*
 * Checks delete-scan requests against stored scan summaries before they go on. Decorate reads
 * Payload.actionType from the request JSON and picks one of two validators. For action 2, the scan
 * summary ids and GUIDs in Payload.deleteScanInfo must name the same records as the database. For
 * action 3, every scanSummaryGuid and agentGuid pair must match a stored pair. Each validator
 * throws BaseApiError with E_SCANSUMMARY_INPUTNOTMATCH on a mismatch, and otherwise hands back the
 * same ParmDictionary.
 */
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Error;
using Core.Handler.HttpPostCmdHandler;
using log4net;
using Newtonsoft;
using Newtonsoft.Json.Linq;
using Core.Utility;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Core.Utility.Decorator.Entry.Api
{
    //========================================
    public class TsDeleteScanDecorator
    {
        BaseDecorator m_base;

        //========================================
        // Inner Instances

        private readonly ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");

        protected PostCmdHandlerHelper m_helper = new PostCmdHandlerHelper();

        /// <summary>
        /// Database lookups used by both validators to read scan summary GUIDs and to count matched
        /// GUID pairs.
        /// </summary>
        private readonly CommandUtil.Util.Interface.IScanSummaryUtil m_scanSummaryUtil = CommandUtil.CommandUtilFactory.CreateScanSummaryUtil();

        //========================================
        public TsDeleteScanDecorator(BaseDecorator baseDecorator)
        {
            m_base = baseDecorator;
        }

        //========================================
        public ParmDictionary Decorate(ParmDictionary parms)
        {
            m_log.Debug(">>");
            ParmDictionary toBeDecoratedParms = parms;
            // The request JSON is expected under the "Request" key; both validators read it from
            // there again.
            JObject requestJson = parms.GetJObject("Request");

            m_log.Debug(String.Format(">> BEFORE Decoration={0}", requestJson.ToString(Newtonsoft.Json.Formatting.None)));

            // Action 2 goes to DeleteScanSummary and action 3 to DeleteRetroScan; any other value
            // returns parms untouched.
            switch (Convert.ToInt32(requestJson["Payload"]["actionType"]))
            {
                case 2:
                    toBeDecoratedParms = DeleteScanSummary(parms);
                    break;
                case 3:
                    toBeDecoratedParms = DeleteRetroScan(parms);
                    break;
                default:
                    break;
            }

            m_log.Debug(String.Format(">> AFTER Decoration={0}", requestJson.ToString(Newtonsoft.Json.Formatting.None)));
            // Either this is the input dictionary or a validator returned it unchanged, because
            // validation only throws and never rewrites.
            return toBeDecoratedParms;
        }

        //========================================
        public ParmDictionary DeleteScanSummary(
            ParmDictionary parms)
        {
            ParmDictionary toBeDecoratedParms = parms;
            JObject requestJson = parms.GetJObject("Request");

            // Ids and GUIDs come from the same deleteScanInfo entries, so the two lists cover the
            // same scan summaries.
            List<string> listScanSummaryId = m_helper.GetScanSummaryStringValuePropListFromRequest(
                "scanSummaryId", 
                "Payload.deleteScanInfo", 
                requestJson,
                false);

            List<string> listScanSummaryGuid = m_helper.GetScanSummaryStringValuePropListFromRequest(
                "scanSummaryGuid",
                "Payload.deleteScanInfo",
                requestJson,
                false);

            // Ids arrive as strings and are parsed to Int64 for the database query; a non-numeric
            // id makes Convert throw before any lookup.
            List<Int64> listScanSummaryIdInt64 = listScanSummaryId.ConvertAll(X => Convert.ToInt64(X));

            List<string> listScanSummaryGuidFromDb = m_scanSummaryUtil.GetScanSummaryGuidListByScanSummaryIdList(listScanSummaryIdInt64);

            //ignore case
            listScanSummaryGuid = listScanSummaryGuid.ConvertAll(X => X.ToLower());
            // Both lists are lowercased so GUIDs that differ only in letter case still match, for
            // example "AB12" in the request against "ab12" from the database.
            listScanSummaryGuidFromDb = listScanSummaryGuidFromDb.ConvertAll(X => X.ToLower());

            // Both lists must have the same count and hold the same values in either direction;
            // order does not matter. For example, a request of [a, b] passes against [b, a] from
            // the database, but fails against [a, c] because "b" and "c" are each missing from one
            // side.
            if ((listScanSummaryGuid.Count != listScanSummaryGuidFromDb.Count) ||
                (listScanSummaryGuid.Except(listScanSummaryGuidFromDb).Any()) ||
                (listScanSummaryGuidFromDb.Except(listScanSummaryGuid).Any())
                )
            {
                throw new BaseApiError(CMEFErrorCode.E_SCANSUMMARY_INPUTNOTMATCH,
                    "ScanSummaryGuid(s) in request doesn't matched with DB record.");
            }


            return toBeDecoratedParms;
        }

        //========================================
        public ParmDictionary DeleteRetroScan(
            ParmDictionary parms)
        {
            ParmDictionary toBeDecoratedParms = parms;
            JObject requestJson = parms.GetJObject("Request");

            List<string> listScanSummaryGuid = m_helper.GetScanSummaryStringValuePropListFromRequest(
                "scanSummaryGuid",
                "Payload.deleteScanInfo",
                requestJson,
                false);

            List<string> listAgentGuid = m_helper.GetScanSummaryStringValuePropListFromRequest(
                "agentGuid",
                "Payload.deleteScanInfo",
                requestJson,
                false);

            List<Tuple<string, string>> tupleMatchedList = new List<Tuple<string, string>>();

            // Pairs are formed by position, so unequal counts would leave some GUID without a
            // partner; this is rejected up front.
            if (listScanSummaryGuid.Count != listAgentGuid.Count)
            {
                throw new BaseApiError(CMEFErrorCode.E_SCANSUMMARY_INPUTNOTMATCH,
                    String.Format(
                        "Count of ScanSummaryGuid({0}) & Count of AgentGuid({1}) in request are not same.",
                        listScanSummaryGuid.Count,
                        listAgentGuid.Count));
            }

            int listScanItemCnt = listAgentGuid.Count;
            int countResults = 0;

            for (int i = 0; i < listScanItemCnt; ++i)
            {
                // Entry i of each list forms one pair, so the request must list each scan GUID at
                // the same position as its agent GUID.
                tupleMatchedList.Add(new Tuple<string, string>(listScanSummaryGuid[i], listAgentGuid[i]));
            }

            // The database returns how many of these pairs exist as stored records.
            countResults = m_scanSummaryUtil.GetMatchedCountByKeyPairScanSummaryGuidListAndAgentGuidList(tupleMatchedList);

            //if GuidList are not all matched to the Scansummaries that performed before in db table will refused the request.
            if (countResults != tupleMatchedList.Count)
            {
                // The message reports the shortfall: 3 pairs with 2 matched gives "There are 1 ...
                // pairs".
                throw new BaseApiError(CMEFErrorCode.E_SCANSUMMARY_INPUTNOTMATCH,
                    String.Format(
                        "There are {0} (ScanSummaryGuid & AgentGuid) pairs are Mismatched with corresponded records in DB.",
                        (tupleMatchedList.Count - countResults)));
            }


            return toBeDecoratedParms;
        }

    }

}  // Core.Utility.Decorator.Entry.Api
