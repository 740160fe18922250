/*
 * Finds the application's IIS pools by listing every pool with appcmd.exe and checking the output
 * for five known quoted pool names, then runs one appcmd.exe set command per pool that was found.
 * Two public entry points change the managed pipeline mode to Integrated or Classic, and a third
 * sets the CLR runtime version to v4.0. The pipeline and runtime methods work the same way: list,
 * match, update each pool in a fixed order. Each returns true only when every found pool was
 * updated, and false on a failed listing, on no matching pool, on the first failed update, or on
 * any exception.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Linq.Expressions;
using System.Collections.Generic;

using log4net;

using AlmeZo.CALLEDOR.Migration;

namespace AlmeZo.CALLEDOR.Migration70SP1
{
    /// <summary>
    /// Holds no state besides the logger, so its methods can be called in any order and repeated;
    /// each call lists the pools again before changing them.
    /// </summary>
    public class ModifyApplicationPoolMode
    {
        private readonly ILog m_log = LogManager.GetLogger(typeof(ModifyApplicationPoolMode));

        /// <summary>
        /// Change CALLEDOR application pool running mode to integrated mode
        /// </summary>
        public bool ChangeToIntegratedMode()
        {
            return ChangeApplicationPoolRunningMode(true);
        }

        /// <summary>
        /// Change CALLEDOR application pool running mode to classic mode
        /// </summary>
        public bool ChangeToClassicMode()
        {
            return ChangeApplicationPoolRunningMode(false);
        }

        /// <summary>
        /// The flag picks the pipeline mode value; the pool discovery and the per-pool update loop
        /// are shared by both public mode methods.
        /// </summary>
        private bool ChangeApplicationPoolRunningMode(bool bIsIntegratedMode)
        {
            bool bRet = false;
            try
            {
                // These two strings are passed unchanged as the value of appcmd's
                // -managedPipelineMode switch.
                string strMode = "Integrated";
                if (!bIsIntegratedMode)
                {
                    strMode = "Classic";
                }

                // appcmd.exe is called by bare name, so this fixed inetsrv folder is passed as the
                // working directory for both the listing and the updates.
                string strInetsrvPath = @"C:\Windows\System32\inetsrv";
                string strCommand = string.Format(@"appcmd.exe list apppool");
                // Item1 is read as the exit status, where any nonzero value means failure; Item2
                // holds the text that is searched; Item3 is only logged.
                var ret = MigUtil.ExecuteCommand(strCommand, strInetsrvPath, null);
                if (ret.Item1 != 0)
                {
                    this.m_log.ErrorFormat("ChangeApplicationPoolRunningMode: Fail to get application pool list. Error code = {0}, Error message={1}", ret.Item1, ret.Item3.ToString());
                    return false;
                }

                this.m_log.DebugFormat("ChangeApplicationPoolRunningMode: Application pool list = {0}", ret.Item2.ToString());

                // The five checks are independent, so any number of pools from zero to five can be
                // found, and they are updated in the order they are checked here.
                var appPoolList = new System.Collections.Generic.List<string>();
                // Each name is matched with its surrounding quotes because appcmd prints pool
                // names in quotes. Without them, "CALLEDORApplicationPool" would also match inside
                // "CALLEDORApplicationPool v4.5" and the other variants.
                if (ret.Item2.ToString().IndexOf("\"ASP.NET v4.0 CALLEDORApplicationPool\"") >= 0)
                {
                    appPoolList.Add("ASP.NET v4.0 CALLEDORApplicationPool");
                }

                if (ret.Item2.ToString().IndexOf("\"ASP.NET v4.5 CALLEDORApplicationPool\"") >= 0)
                {
                    appPoolList.Add("ASP.NET v4.5 CALLEDORApplicationPool");
                }

                if (ret.Item2.ToString().IndexOf("\"CALLEDORApplicationPool\"") >= 0)
                {
                    appPoolList.Add("CALLEDORApplicationPool");
                }

                if (ret.Item2.ToString().IndexOf("\"CALLEDORApplicationPool v4.5\"") >= 0)
                {
                    appPoolList.Add("CALLEDORApplicationPool v4.5");
                }

                if (ret.Item2.ToString().IndexOf("\"CALLEDORApplicationPool v4.0\"") >= 0)
                {
                    appPoolList.Add("CALLEDORApplicationPool v4.0");
                }

                // When none of the names appear, the method returns false before any pool is
                // changed.
                if (appPoolList.Count < 1)
                {
                    this.m_log.ErrorFormat("ChangeApplicationPoolRunningMode: Cannot find CALLEDOR's application pool.");
                    return false;
                }

                // For example, if only the plain pool name was found and bIsIntegratedMode is
                // false, one command runs: appcmd.exe set apppool "CALLEDORApplicationPool"
                // -managedPipelineMode:Classic. The loop returns false at the first failed update,
                // and pools updated before it stay changed.
                foreach (var appPool in appPoolList)
                {
                    // The pool name is quoted because several names contain spaces, for example
                    // "ASP.NET v4.0 CALLEDORApplicationPool".
                    strCommand = string.Format(@"appcmd.exe set apppool ""{0}"" -managedPipelineMode:{1}", appPool, strMode);
                    ret = MigUtil.ExecuteCommand(strCommand, strInetsrvPath, null);
                    if (ret.Item1 != 0)
                    {
                        this.m_log.ErrorFormat("ChangeApplicationPoolRunningMode: Fail to update CALLEDOR application pool settings {0}. Error code={1}, Error message={2}", appPool, ret.Item1, ret.Item3.ToString());
                        return false;
                    }

                    this.m_log.DebugFormat("ChangeApplicationPoolRunningMode: Update application pool {0} settings successfully", appPool);
                }

                // This is reached only after every found pool was updated without error.
                bRet = true;
            }
            catch (Exception exc)
            {
                // An exception anywhere in the listing or the updates is logged and turned into a
                // false result instead of reaching the caller.
                this.m_log.ErrorFormat("ChangeApplicationPoolRunningMode: Exception={0}", exc.ToString());
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Always asks for runtime v4.0; the version string is placed directly after the switch in
        /// the appcmd command.
        /// </summary>
        public bool ChangeCLRRuntimeVersion()
        {
            return ChangeApplicatoinPoolCLRRuntimeVersion("v4.0");
        }

        /// <summary>
        /// Uses the same listing, the same five-name matching and the same stop-at-first-failure
        /// loop as the pipeline mode method; only the set switch and its value differ.
        /// </summary>
        private bool ChangeApplicatoinPoolCLRRuntimeVersion(string version)
        {
            bool bRet = false;
            try
            {
                string strInetsrvPath = @"C:\Windows\System32\inetsrv";
                string strCommand = string.Format(@"appcmd.exe list apppool");
                var ret = MigUtil.ExecuteCommand(strCommand, strInetsrvPath, null);
                if (ret.Item1 != 0)
                {
                    this.m_log.ErrorFormat("ChangeCRLRuntimeVersion: Fail to get application pool list. Error code = {0}, Error message={1}", ret.Item1, ret.Item3.ToString());
                    return false;
                }

                this.m_log.DebugFormat("ChangeCRLRuntimeVersion: Application pool list = {0}", ret.Item2.ToString());

                var appPoolList = new System.Collections.Generic.List<string>();
                if (ret.Item2.ToString().IndexOf("\"ASP.NET v4.0 CALLEDORApplicationPool\"") >= 0)
                {
                    appPoolList.Add("ASP.NET v4.0 CALLEDORApplicationPool");
                }

                if (ret.Item2.ToString().IndexOf("\"ASP.NET v4.5 CALLEDORApplicationPool\"") >= 0)
                {
                    appPoolList.Add("ASP.NET v4.5 CALLEDORApplicationPool");
                }

                if (ret.Item2.ToString().IndexOf("\"CALLEDORApplicationPool\"") >= 0)
                {
                    appPoolList.Add("CALLEDORApplicationPool");
                }

                if (ret.Item2.ToString().IndexOf("\"CALLEDORApplicationPool v4.5\"") >= 0)
                {
                    appPoolList.Add("CALLEDORApplicationPool v4.5");
                }

                if (ret.Item2.ToString().IndexOf("\"CALLEDORApplicationPool v4.0\"") >= 0)
                {
                    appPoolList.Add("CALLEDORApplicationPool v4.0");
                }

                // No matching pool means false with no pool touched.
                if (appPoolList.Count < 1)
                {
                    this.m_log.ErrorFormat("ChangeCRLRuntimeVersion: Cannot find CALLEDOR's application pool.");
                    return false;
                }

                foreach (var appPool in appPoolList)
                {
                    // For a found "CALLEDORApplicationPool v4.5" pool, this builds: appcmd.exe set
                    // apppool "CALLEDORApplicationPool v4.5" /managedRuntimeVersion:v4.0. The
                    // quotes keep names with spaces as one argument.
                    strCommand = string.Format(@"appcmd.exe set apppool ""{0}"" /managedRuntimeVersion:{1}", appPool, version);
                    ret = MigUtil.ExecuteCommand(strCommand, strInetsrvPath, null);
                    if (ret.Item1 != 0)
                    {
                        this.m_log.ErrorFormat("ChangeCRLRuntimeVersion: Fail to update CALLEDOR application pool settings {0}. Error code={1}, Error message={2}", appPool, ret.Item1, ret.Item3.ToString());
                        return false;
                    }

                    this.m_log.DebugFormat("ChangeCRLRuntimeVersion: Update application pool {0} settings successfully", appPool);
                }

                // True only when every found pool took the new runtime version.
                bRet = true;
            }
            catch (Exception exc)
            {
                this.m_log.ErrorFormat("ChangeCRLRuntimeVersion: Exception={0}", exc.ToString());
                bRet = false;
            }

            return bRet;
        }
    }
}
