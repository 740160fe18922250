/*
 * Checks that a request to change scan summary status refers to existing scan summaries that are
 * not finished, without altering the request. Decorate reads the scanSummaryId and scanSummaryGuid
 * values from Payload.scanSummaryStatusInfo and looks up the stored GUIDs for those ids. It
 * rejects the request unless the two GUID lists match, and rejects it again if any listed id has
 * status 3 in the store. On success the incoming parms instance itself is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HttpPostCmdHandler;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util;
using Core.Utility.CommandUtil.Util.Interface;
using log4net;
using log4net.Core;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Core.Common.CommonDefinition.Error;

namespace Core.Utility.Decorator.Entry.Api
{
    public class TsSetScanSummaryStatusDecorator
    {
        private BaseDecorator m_base;
        private readonly ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
        protected PostCmdHandlerHelper m_helper = new PostCmdHandlerHelper();
        private readonly IScanSummaryUtil m_scanSummaryUtil = CommandUtilFactory.CreateScanSummaryUtil();


        public TsSetScanSummaryStatusDecorator(BaseDecorator baseDecorator)
        {
            m_base = baseDecorator;
        }

        public ParmDictionary Decorate(ParmDictionary parms)
        {
            m_log.Debug(">>");
            var pDic = parms;
            JObject jReq = parms.GetJObject("Request");
            m_log.Debug(string.Format(">> BEFORE Decoration={0}", jReq.ToString(Newtonsoft.Json.Formatting.None)));

            List<string> scanSummaryIdList = m_helper.GetScanSummaryStringValuePropListFromRequest("scanSummaryId", "Payload.scanSummaryStatusInfo", jReq, false);
            List<string> reqScanSummaryGuidList = m_helper.GetScanSummaryStringValuePropListFromRequest("scanSummaryGuid", "Payload.scanSummaryStatusInfo", jReq, false);

            // Ids arrive as strings and are converted with Convert.ToInt64, which throws for text
            // that is not a whole number.
            List<long> scanSummaryIdListLong = scanSummaryIdList.ConvertAll(X => Convert.ToInt64(X));

            List<string> scanSummaryGuidListDB = m_scanSummaryUtil.GetScanSummaryGuidListByScanSummaryIdList(scanSummaryIdListLong);

            // Both lists are lowercased so that GUIDs differing only in letter case still match.
            reqScanSummaryGuidList = reqScanSummaryGuidList.ConvertAll(X => X.ToLower());
            scanSummaryGuidListDB = scanSummaryGuidListDB.ConvertAll(X => X.ToLower());

            // Except works on distinct values, so the count check is what rejects a request of
            // [A,A,B] against stored [a,b]. A request of [A,B] against [a,b] passes all three
            // tests.
            if ((reqScanSummaryGuidList.Count != scanSummaryGuidListDB.Count) ||
                reqScanSummaryGuidList.Except(scanSummaryGuidListDB).Any() ||
                scanSummaryGuidListDB.Except(reqScanSummaryGuidList).Any()
               )
            {
                throw new BaseApiError(Core.Common.CommonDefinition.Error.CMEFErrorCode.InvalidInputParameterError, "ScanSummaryGuid/Id in request doesn't matched with DB record.");
            }

            // A single listed id with stored status 3 is enough to reject the entire list.
            int countCompletedScanSummaryStatusInDB = m_scanSummaryUtil.GetStatusCountByScanSummaryId(scanSummaryIdListLong, 3);
            m_log.Debug(string.Format("[countCompletedScanSummaryStatusInDB][{0}]", countCompletedScanSummaryStatusInDB.ToString()));

            if (countCompletedScanSummaryStatusInDB > 0)
            {
                throw new BaseApiError(Core.Common.CommonDefinition.Error.CMEFErrorCode.InvalidInputParameterError, "Some ScanStatus of ScanSummaryId(s) in request was completed, could not stop any completed Scan.");
            }

            m_log.Debug(string.Format(">> AFTER Decoration={0}", jReq.ToString(Newtonsoft.Json.Formatting.None)));
            return pDic;
        }
    }
}
