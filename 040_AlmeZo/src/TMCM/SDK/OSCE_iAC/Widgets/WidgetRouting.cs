/*
 * Dispatches a widget request by HTTP method and function name to WidgetController, returning its
 * error model together with the {data, error} object.
 */
using Newtonsoft.Json.Linq;
using System;
using AlmeZo.TMCM.SDK.OSCE_iAC.Error;
using log4net;

namespace AlmeZo.TMCM.SDK.OSCE_iAC.Widgets
{
    public class WidgetRouting
    {

        #region private variable
        private readonly ILog _Log = LogManager.GetLogger(CategoryRouting.LOG_NAME_OSCE_iAC);
        private string _Function;
        private string _HttpMethod;
        private WidgetController _WidgetController;
        #endregion

        public WidgetRouting(string httpMethod, string function, JObject parameter, JObject body)
        {
            _WidgetController = new WidgetController(parameter, body);
            _Function = function;
            _HttpMethod = httpMethod;
        }

        /// <summary>
        /// Only PUT with "blockedApplications" or "violatedRule" is handled; the method is
        /// upper-cased so "put" also matches, but function names are case-sensitive. Any other
        /// request returns GENERAL_UNKNOWN_ERROR with resultData left null.
        /// </summary>
        public IacErrorModel Execute(out object resultData)
        {
            _Log.DebugFormat("__{0}__: {1}: Enter Function.", GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            resultData = null;
            IacErrorModel ret = new IacErrorModel(IacErrorCode.GENERAL_UNKNOWN_ERROR);
            switch (_HttpMethod.ToUpper())
            {
                case "PUT":
                    switch (_Function)
                    {
                        case "blockedApplications":
                            ret = _WidgetController.BlockedApplication(out resultData);
                            break;
                        case "violatedRule":
                            ret = _WidgetController.ViolatedRule(out resultData);
                            break;
                    }
                    break;
            }
            return ret;
        }
    }
}
