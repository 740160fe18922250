/*
 * Turns a widget request's parameter JSON into a WidgetDao query and wraps the answer as {data,
 * error}. Both public actions share GetResult, which converts start and end from Unix seconds and
 * parses top, RFKEY and nameType before choosing the DAO method by widget type.
 */
using Newtonsoft.Json.Linq;
using System;
using AlmeZo.TMCM.SDK.OSCE_iAC.Error;
using log4net;
using AlmeZo.TMCM.SDK.OSCE_iAC.Widgets.Dao;
using AlmeZo.TMCM.SDK.OSCE_iAC.Widgets.Constants;

namespace AlmeZo.TMCM.SDK.OSCE_iAC.Widgets
{
    public class WidgetController
    {
        private enum WidgetType
        {
            BlockedApplication,
            ViolatedRule
        }

        #region private variable
        private readonly ILog _Log = LogManager.GetLogger(CategoryRouting.LOG_NAME_OSCE_iAC);
        private JObject _Parameter;
        #endregion

        public WidgetController(JObject parameter, JObject body)
        {
            _Parameter = parameter;
        }

        private IacErrorCode GetResult(WidgetType type, JObject parameter, out JObject outputData)
        {
            outputData = null;
            IacErrorCode result = IacErrorCode.GENERAL_UNKNOWN_ERROR;
            // Seconds since 1970-01-01 are added to an unspecified-kind DateTime, so 86400 gives
            // 1970-01-02 00:00 with no time-zone conversion; a missing key makes ToString throw
            // NullReferenceException, which is not caught here.
            DateTime start = new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(Convert.ToDouble(parameter[WidgetJsonKeysCollections.PARAM_START].ToString()));
            DateTime end = new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(Convert.ToDouble(parameter[WidgetJsonKeysCollections.PARAM_END].ToString()));
            int top = int.Parse(parameter[WidgetJsonKeysCollections.PARAM_TOP].ToString());
            // RFKEY is optional and becomes null when absent, while top and nameType must be
            // present and integral.
            string RFKEY = parameter[WidgetJsonKeysCollections.PARAM_RFKEY]?.ToString();
            // nameType is parsed for both widget types, so it is required even for violated rules,
            // whose query does not receive it.
            int nameType = int.Parse(parameter[WidgetJsonKeysCollections.PARAM_NAME_TYPE].ToString());
            switch (type)
            {
                case WidgetType.BlockedApplication:
                    WidgetDao widgetDaoBA = new WidgetDao();
                    result = widgetDaoBA.GetBlockedApplicationData(start, end, top, RFKEY, nameType, out outputData);
                    break;
                case WidgetType.ViolatedRule:
                    WidgetDao widgetDaoVR = new WidgetDao();
                    result = widgetDaoVR.GetViolatedRuleData(start, end, top, RFKEY, out outputData);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Builds {data, error}: data is the per-day object from the DAO and error is the
        /// serialized code; on a DAO failure, data is an empty object and error carries
        /// SQL_EXCEPTION.
        /// </summary>
        public IacErrorModel ViolatedRule(out object outputData)
        {
            IacErrorModel errorModel;
            JObject parameter = _Parameter;
            JObject output;
            errorModel = new IacErrorModel(GetResult(WidgetType.ViolatedRule, parameter, out output));
            JObject resultJObj = new JObject();
            resultJObj.Add(WidgetJsonKeysCollections.DATA_BODY, output);
            resultJObj.Add(WidgetJsonKeysCollections.ERROR_BODY, errorModel.ToErrorJObject());
            outputData = resultJObj;
            return errorModel;
        }

        /// <summary>
        /// Builds the same envelope as ViolatedRule, filled by the blocked-application query.
        /// </summary>
        public IacErrorModel BlockedApplication(out object outputData)
        {
            IacErrorModel errorModel;
            JObject parameter = _Parameter;
            JObject output;
            errorModel = new IacErrorModel(GetResult(WidgetType.BlockedApplication, parameter, out output));
            JObject resultJObj = new JObject();
            resultJObj.Add(WidgetJsonKeysCollections.DATA_BODY, output);
            resultJObj.Add(WidgetJsonKeysCollections.ERROR_BODY, errorModel.ToErrorJObject());
            outputData = resultJObj;
            return errorModel;
        }
    }
}
