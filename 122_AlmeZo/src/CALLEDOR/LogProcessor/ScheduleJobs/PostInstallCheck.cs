/*
 * Decides whether scheduled jobs may run by reading m_iSkipRegularLogSummary from the system
 * configuration file: only the value 1 blocks them. If loading or reading the setting throws, the
 * exception is logged and the job is allowed to go on.
 */
using System;
using System.Xml.XPath;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using log4net.Core;

using AlmeZo.CALLEDOR.Utilities;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.LogProcessor.ScheduleJobs
{
    internal class PostInstallCheck
    {
        public bool CanGoOnScheduleJob()
        {
            try
            {
                SystemConfigurationXmlWrapper sysconfWrapper = new SystemConfigurationXmlWrapper();
                sysconfWrapper.LoadFromFile(string.Empty);

                bool result = 1 != sysconfWrapper.GetUInt32ByParameterName("m_iSkipRegularLogSummary");
                Logger.Instance.DebugFormat("PostInstallCheck.CanGoOnScheduleJob() return {0}", result);
                return result;
            }
            catch (Exception e)
            {
                // When the configuration cannot be read, returning true keeps scheduled work
                // running instead of stopping it.
                Logger.Instance.Warn("Unable to determine if CALLEDOR can go on schedule job. Assume ture.", e);
                return true;
            }
        }
    }
}
