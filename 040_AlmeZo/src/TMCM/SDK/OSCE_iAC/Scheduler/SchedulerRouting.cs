/*
 * Dispatches a scheduler command by name: "policyFlag" reads policyGuid and taskGuid from the JSON
 * parameter and hands them to PreparingController.InsertPolicyFlag, and any other name returns
 * CONTENT_INVALID_AGENT_FORMAT_CONVERT_FAIL.
 */
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json.Linq;
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using log4net.Config;
using AlmeZo.TMCM.SDK.OSCE_iAC.Error;

namespace AlmeZo.TMCM.SDK.OSCE_iAC.Scheduler
{
    class SchedulerRouting
    {
        private static string CLASS_NAME = typeof(PreparingController).Name;
        private static readonly ILog log = LogManager.GetLogger(CategoryRouting.LOG_NAME_OSCE_iAC);

        public static IacErrorModel Execute(string function, JObject parameter)
        {
            log.Info(string.Format("iAC => __{0}__: {1}: function: {2}, parameter:{3}", CLASS_NAME, MethodInfo.GetCurrentMethod().Name, function, parameter.ToString()));
            IacErrorCode errorCode = IacErrorCode.SUCCESS;

            if (function == "policyFlag")
            {
                log.Info(string.Format("iAC => __{0}__: {1}: execute function: policyFlag", CLASS_NAME, MethodInfo.GetCurrentMethod().Name));

                PreparingController spc = new PreparingController();
                string policyGuid = string.Empty;
                string taskGuid = string.Empty;

                // A missing key makes the JObject indexer return null and ToString throw; the
                // exception is only logged, so the call below still runs with whatever was read,
                // for example an empty task GUID when only "taskGuid" is absent.
                try
                {
                    policyGuid = parameter["policyGuid"].ToString();
                    taskGuid = parameter["taskGuid"].ToString();
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("iAC => __{0}__: {1}: Exception: {2}", CLASS_NAME, MethodInfo.GetCurrentMethod().Name, ex.ToString()));
                }

                // The result of InsertPolicyFlag is not read, so the returned model reports
                // SUCCESS whenever the function name matches.
                spc.InsertPolicyFlag(policyGuid, taskGuid);

            }
            else
            {
                errorCode = IacErrorCode.CONTENT_INVALID_AGENT_FORMAT_CONVERT_FAIL;
            }


            return new IacErrorModel(errorCode);
        }
    }
}
