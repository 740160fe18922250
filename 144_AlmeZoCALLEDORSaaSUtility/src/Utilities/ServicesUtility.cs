using System;
using System.ServiceProcess;
using AlmeZo.CALLEDOR.SaaSUtility.ReturnCode;
using log4net;

namespace AlmeZo.CALLEDOR.SaaSUtility.Utilities
{
    /// <summary>Written from its caller (051 TMCMStatusCheckTool): are the product's services running.</summary>
    public class ServicesUtility
    {
        private static readonly ILog m_log = LogManager.GetLogger(typeof(ServicesUtility));
        private static readonly string[] m_Services = { "AlmeZo Infrastructure", "TMCM" };

        public SAAS_ERROR_CODE CheckTMCMServicesStatus()
        {
            foreach (string name in m_Services)
            {
                ServiceControllerStatus? status = null;
                try { using (var sc = new ServiceController(name)) status = sc.Status; }
                catch (InvalidOperationException ex) { m_log.ErrorFormat("CheckTMCMServicesStatus: {0}: {1}", name, ex.Message); }
                m_log.InfoFormat("CheckTMCMServicesStatus: service '{0}' status = {1}", name, status);
                if (status != ServiceControllerStatus.Running)
                    return SAAS_ERROR_CODE.SERVICES_DEAD;
            }
            return SAAS_ERROR_CODE.SUCCESS;
        }
    }
}
