/*
 * Runs a job that calls a parameterless method by reflection. The constructor resolves a type and
 * a method from the job text against the executing assembly. Run creates an instance of that type
 * and invokes the method, under the shared impersonation token when one exists. A bool return
 * value becomes the job result, and anything else counts as success.
 */
using System;
using System.Reflection;
using System.Security.Principal;
using log4net;

namespace AlmeZo.CALLEDOR.Migration
{
    public class ClassFuncJob : GeneralJob
    {
        private static string m_dbg = "ClassFuncJob";
        private static string[] sNamespaceDelimiter = new string[] { "::" };
        private static string[] sFunctionDelimiter = new string[] { "." };

        /// <summary>
        /// If resolution throws, these may be left null; Run would then fail at its first log call,
        /// and that exception is logged and rethrown.
        /// </summary>
        private System.Type m_type;
        private System.Reflection.MethodInfo m_methodInfo;

        public ClassFuncJob(Job jobInfo) : base(jobInfo)
        {
            try
            {
                // To check if the namespace, class, and functin name exist
                MigUtil.GetLocalAssemblyInfo(System.Reflection.Assembly.GetExecutingAssembly(),
                    jobInfo.Text,
                    sNamespaceDelimiter,
                    sFunctionDelimiter,
                    ref m_type, ref m_methodInfo);
            }
            catch (Exception e)
            {
                m_log.WarnFormat("[{0}](JobID={1}) Exception: {2}", m_dbg, m_jobInfo.Id, e.ToString());
            }
        }

        public override bool Run()
        {
            bool bResult = true;
            try
            {
                m_log.InfoFormat("[{0}](JobID={1}) Starting to run {2}.{3}",
                    m_dbg, m_jobInfo.Id, m_type.Name, m_methodInfo.Name);

                using (System.Security.Principal.WindowsImpersonationContext oToke = (ImpersonateUtil.ImpersonateUserToke != null ?
                    System.Security.Principal.WindowsIdentity.Impersonate(ImpersonateUtil.ImpersonateUserToke.DangerousGetHandle())
                    : null))
                {
                    // Activator.CreateInstance needs a public parameterless constructor, and a new
                    // instance is made on every Run.
                    object oInstance = Activator.CreateInstance(m_type);
                    object oRtn = m_methodInfo.Invoke(oInstance, null);
                    m_log.InfoFormat("[{0}](JobID={1}) Executed {2}.{3}",
                        m_dbg, m_jobInfo.Id, m_type.Name, m_methodInfo.Name);
                    // A void method yields null and a non-bool return is ignored, so both keep the
                    // default result of true.
                    if (oRtn is bool)     // Update the bResult
                    {
                        bResult = (bool)oRtn;
                    }
                }
            }
            catch (Exception e)
            {
                m_log.WarnFormat("[{0}](JobID={1}) Exception: {2}", m_dbg, m_jobInfo.Id, e.ToString());
                throw e;
            }

            return bResult;
        }
    }
}
