/*
 * Reports values a client needs for permission control: the server's running mode, whether any Mac
 * or Windows server is present, and a license mode and period derived from the AC entries.
 * Failures when reading the running mode or the server list are logged and leave the defaults of 0
 * and false. The AC info lookup has no such guard. CheckACKey reduces the AC entries to one
 * license mode and a period in days, and the four values are serialized into the response.
 */
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition;
using Core.Common.CommonDefinition.CmService;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HandlerDefinition.Response;
using Core.Handler.HandlerDefinition.Response.ResultData;
using Core.Handler.HttpCmdHandler.Interface;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using log4net;
using System.Collections.Generic;

namespace Core.Handler.HttpCmdHandler
{
    public class TsV1TaskShowPermissionCtrlCmdHandler : ICmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");

        private readonly HttpCmdHandlerHelper m_helper = new HttpCmdHandlerHelper();

        private readonly ITMCMServerService m_tmcmServerService = CmServiceFactory.CreateTMCMServerService();

        private readonly IServerUtil m_serverUtil = CommandUtilFactory.CreateServerUtil();

        private readonly IACInfoUtil m_acInfoUtil = CommandUtilFactory.CreateACInfoUtil();

        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");

            var result = new ParmDictionary();

            // Starting values are running mode 0, no server found, license mode -1 and period 0.
            // CheckACKey sets the last two again itself.
            int runningMode = 0;
            bool isTMCM = false;
            int licenseMode = -1;
            int licensePeriodInDay = 0;

            try
            {
                // On any exception, runningMode stays 0 and processing continues.
                runningMode = (int)m_tmcmServerService.GetTMCMInfo().RunningMode;
            }
            catch (System.Exception ex)
            {
                m_log.Error("Failed to get runningMode from TMCMinfo. Exception=" + ex.ToString());
            }

            try
            {
                // isTMCM becomes true as soon as the combined Mac and Windows server list has at
                // least one entry. An exception leaves it false and is logged at Info level.
                if (m_serverUtil.GetServerListOfMacNWin(parms).Count > 0)
                {
                    isTMCM = true;
                }
            }
            catch (System.Exception ex)
            {
                m_log.Info("Failed to get serverlist. Exception=" + ex.ToString());
            }

            var acInfoList = m_acInfoUtil.GetACInfo();
            CheckACKey(acInfoList, out licenseMode, out licensePeriodInDay);

            string resultDataJson = new V1TaskShowPermissionCtrlResultDataResponseJson(runningMode, isTMCM, licenseMode, licensePeriodInDay).Serialize2String();
            ParmDictionary response = m_helper.CreateResponse(resultDataJson);

            result.SetJObject("Response", response.GetJObject("Response"));
            m_log.Debug(string.Format("<< [result]={0}", string.Join(",", new object[] { result })));

            return result;
        }

        /// <summary>
        /// Scans the AC entries in order. With no matching entry, including an empty list, it
        /// returns mode -1 and period 0. apName "DA" gives mode 0 with 365 days, and apName "HS"
        /// with osVersion "ZC" gives mode 1 with 365 days; both stop the scan at once. Under "HS",
        /// "ZB" and "ZA" only raise the period, to 180 or 90, while "WW" sets 30 days
        /// unconditionally. For example, HS/ZA followed by HS/ZB gives mode 1 and 180 days.
        /// </summary>
        public void CheckACKey(List<ParmDictionary> acInfoList, out int licenseMode, out int licensePeriodInDay)
        {
            licenseMode = -1;
            licensePeriodInDay = 0;

            foreach (ParmDictionary ac in acInfoList)
            {
                string apName = ac.GetString("apName");
                string osVersion = ac.GetString("osVersion");
                if (apName.Equals("DA"))
                {
                    licenseMode = 0;
                    licensePeriodInDay = 365;
                    return;
                }
                else if (apName.Equals("HS"))
                {
                    if (osVersion.Equals("WW"))
                    {
                        licenseMode = 1;
                        licensePeriodInDay = 30;
                    }
                    else if (osVersion.Equals("ZC"))
                    {
                        licenseMode = 1;
                        licensePeriodInDay = 365;
                        return;
                    }
                    else if (osVersion.Equals("ZB"))
                    {
                        // ZB and ZA never lower a period that is already set, so a 180-day ZB
                        // result survives a later ZA entry.
                        if (licensePeriodInDay < 180)
                        {
                            licenseMode = 1;
                            licensePeriodInDay = 180;
                        }
                    }
                    else if (osVersion.Equals("ZA"))
                    {
                        if (licensePeriodInDay < 90)
                        {
                            licenseMode = 1;
                            licensePeriodInDay = 90;
                        }
                    }
                }
            }

            return;
        }
    }
}
