/*
 * Reads detection log rows through ADEDetectionDao and adds a securityAgentTimestamp column to
 * each row, built from its logGenerationTime and logGenerationTimeZone values. Rows whose values
 * cannot be converted get "N/A" instead of stopping the query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Core.Common.CommonDefinition;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.BaseUtil.SqlDao;
using Core.Utility.CommandUtil.Util.Interface;
using log4net;
using Newtonsoft.Json;

namespace Core.Utility.CommandUtil.Util
{
    public class ADEDetectionUtil : IADEDetectionUtil
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");

        /// <summary>
        /// Built directly rather than through CommandUtilFactory, so SetDatetimeUtil has no effect
        /// on this class.
        /// </summary>
        private DatetimeUtil datetimeUtil = new DatetimeUtil();

        #region ============== IADEDetectionUtil ==============

        public CMEFErrorCode GetDetectionLog(out List<ParmDictionary> adeInfoList, ParmDictionary queryKVP)
        {
            m_log.Debug(">>");

            CMEFErrorCode isOk = CMEFErrorCode.FAIL;
            using (ADEDetectionDao dao = new ADEDetectionDao())
            {
                // The DAO's result code is returned unchanged, and the rows are post-processed
                // inside the using block whether or not that code signals success.
                isOk = dao.GetDetectionLog(out adeInfoList, queryKVP);

                AppendColumn(ref adeInfoList);
            }

            return isOk;
        }

        #endregion

        #region ============== Protected ==============

        protected void AppendColumn(ref List<ParmDictionary> adeInfoList)
        {
            foreach (var data in adeInfoList)
            {
                string logGenerationTimeStr = data.GetString("logGenerationTime");
                string logGenerationTimeZoneStr = data.GetString("logGenerationTimeZone");
                // Any exception from parsing or formatting is caught per row. For example, a time
                // zone string of "abc" makes Convert.ToInt32 throw; the row is logged at Info
                // level, gets "N/A", and the loop moves on to the next row.
                try
                {
                    DateTime logGenerationTime = DateTime.Parse(logGenerationTimeStr);
                    int logGenerationTimeZone = Convert.ToInt32(logGenerationTimeZoneStr);

                    var timestamp = datetimeUtil.GetDatatimeStringFromTimeAndTimeZone(logGenerationTime, logGenerationTimeZone);
                    data.SetString("securityAgentTimestamp", timestamp);
                }
                catch
                {
                    m_log.Info($"Unable to parse securityAgentTimestamp. [logGenerationTimeStr]={logGenerationTimeStr}, [logGenerationTimeZoneStr]={logGenerationTimeZoneStr}");
                    data.SetString("securityAgentTimestamp", "N/A");
                }
            }
        }

        #endregion
    }
}
