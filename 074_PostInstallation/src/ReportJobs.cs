/*
 * Cleans up a temporary report page after installation and decides whether IIS needs a restart.
 * DirtySolutionForReport50 logs a feature-control value from both registry views, then reads the
 * install root, security level, ports and loopback address from the product registry key and
 * SystemConfiguration.xml. If a marker temp HTML file exists, it requests the cleanup page on the
 * local web site, and a 200 OK response raises the restart flag on the shared Utility, which
 * RestartIIS reads after this method returns. The page, its code-behind and the output folder are
 * then deleted. IsLocalMachineCertificate backs the TLS check for that request.
 */
using log4net;
using Microsoft.Win32;
using System.Net;
using System.Net.Security;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace PostInstallation
{
    public class ReportJobs
    {
        private readonly ILog m_logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly string m_FEATURE_IVIEWOBJECTDRAW_DMLT9_WITH_GDI = @"SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_IVIEWOBJECTDRAW_DMLT9_WITH_GDI";
        private readonly string m_TVCS = @"SOFTWARE\AlmeZo\TVCS";
        private readonly string m_TVCS_INSTALL_PATH = "Control Manager";
        /// <summary>
        /// Shared with the caller's RestartIIS; this class only ever raises its IsNeedToRestartIIS
        /// flag.
        /// </summary>
        private Utility m_Utility;

        /// <param name="toolkits"></param>
        public ReportJobs(Utility toolkits)
        {
            this.m_Utility = toolkits;
        }

        /// <summary>
        /// Returns true only when the certificate's thumbprint is in the LocalMachine "My" or
        /// "WebHosting" store; a null certificate gives false.
        /// </summary>
        private static bool IsLocalMachineCertificate(X509Certificate certificate)
        {
            if (certificate == null)
            {
                return false;
            }

            string thumbprint = new X509Certificate2(certificate).Thumbprint;
            foreach (string storeName in new[] { "My", "WebHosting" })
            {
                X509Store store = new X509Store(storeName, StoreLocation.LocalMachine);
                try
                {
                    // OpenExistingOnly makes a missing store throw instead of being created; the
                    // CryptographicException is ignored below so the next store is still checked,
                    // and finally closes the store even on an early return.
                    store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                    if (store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false).Count > 0)
                    {
                        return true;
                    }
                }
                catch (CryptographicException)
                {
                }
                finally
                {
                    store.Close();
                }
            }

            return false;
        }

        /// <summary>
        /// Report 5.0 File Name : Report50DirtySolution.aspx => Patch3 ASPX IIS Process Lock file.
        /// </summary>
        public void DirtySolutionForReport50()
        {
            // 1.Check the HKLM registry key and remove it.
            // 32
            RegistryKey unaffectedMsg = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            // CreateSubKey opens the key, or creates it if absent; this step only reads and logs
            // w3wp.exe, falling back to 0 when the value is missing.
            unaffectedMsg = unaffectedMsg.CreateSubKey(m_FEATURE_IVIEWOBJECTDRAW_DMLT9_WITH_GDI, Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree);
            if (unaffectedMsg != null)
            {
                string v = unaffectedMsg.GetValue("w3wp.exe", 0).ToString();
                m_logger.DebugFormat("ReportJobs: __DirtySolutionForReport50__: WIN32, FEATURE_IVIEWOBJECTDRAW_DMLT9_WITH_GDI, w3wp.exe={0}", v);
                unaffectedMsg.Close();
            }

            // 64
            unaffectedMsg = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            // Same read against the 64-bit view, since the 32-bit and 64-bit registry views hold
            // separate copies of this key.
            unaffectedMsg = unaffectedMsg.CreateSubKey(m_FEATURE_IVIEWOBJECTDRAW_DMLT9_WITH_GDI, Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree);
            if (unaffectedMsg != null)
            {
                string v = unaffectedMsg.GetValue("w3wp.exe", 0).ToString();
                m_logger.DebugFormat("ReportJobs: __DirtySolutionForReport50__: WIN64, FEATURE_IVIEWOBJECTDRAW_DMLT9_WITH_GDI, w3wp.exe={0}", v);
                unaffectedMsg.Close();
            }


            // 2.Check the temp report 
            unaffectedMsg = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
            // The Default view follows the bitness of this process; every setting below comes from
            // this key, each with a fallback when its value is missing.
            unaffectedMsg = unaffectedMsg.CreateSubKey(m_TVCS, Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree);

            // Get the install path
            string installRoot = (string)unaffectedMsg.GetValue("HomeDirectory", @"C:\Program Files (x86)\AlmeZo\Control Manager");
            m_logger.DebugFormat("ReportJobs: __DirtySolutionForReport50__: installRoot={0}", installRoot);

            string webSecurityLevelValue = (string)unaffectedMsg.GetValue("WebSiteSecurityLevel", "2");
            m_logger.DebugFormat("ReportJobs: __DirtySolutionForReport50__: webSecurityLevelValue={0}", webSecurityLevelValue);

            // A non-numeric value throws FormatException here, which aborts the method before any
            // request or deletion and, through RestartIIS, reaches the catch in Main, so IIS is
            // not restarted.
            int webSecurityLevel = int.Parse(webSecurityLevelValue);

            // Looks up the P element named m_strLoopBackIP in SystemConfiguration.xml under the
            // install root, falling back to 127.0.0.1.
            string webAddress = m_Utility.GetSystemConfigValue("m_strLoopBackIP", System.IO.Path.Combine(installRoot, "SystemConfiguration.xml"), "127.0.0.1");
            m_logger.DebugFormat("ReportJobs: __DirtySolutionForReport50__: webAddress={0}", webAddress);

            string sslPort = (string)unaffectedMsg.GetValue("SSLPort", "443");
            m_logger.DebugFormat("ReportJobs: __DirtySolutionForReport50__: sslPort={0}", sslPort);

            string httpPort = (string)unaffectedMsg.GetValue("HTTPPort", "80");
            m_logger.DebugFormat("ReportJobs: __DirtySolutionForReport50__: httpPort={0}", httpPort);

            string fakeHTMLFile = Path.Combine(installRoot, @"WebUI\exports\OutputReports\5F443836-E7E8-4B0E-AE76-52E81E0D9C0B\5F443836-E7E8-4B0E-AE76-52E81E0D9C0B_1_tmp.html");
            m_logger.DebugFormat("ReportJobs: __DirtySolutionForReport50__: fakeHTMLFile={0}", fakeHTMLFile);

            // 3.Send WebRequset
            if (File.Exists(fakeHTMLFile))
            {
                // The request is sent only when the temp HTML file exists; without it the page is
                // not called and the restart flag stays unchanged.
                string webIP = webAddress;

                string webProtocol = "https";
                string webPort = sslPort;
                if (webSecurityLevel < 2){
                    webProtocol = "http";
                    webPort = httpPort;
                }
                
                string report50webURL = string.Format("{0}://{1}:{2}/WebApp/Reports/Factory/Report50DirtySolution.aspx", webProtocol, webIP, webPort);
                m_logger.DebugFormat("ReportJobs: __DirtySolutionForReport50__: webURL={0}", report50webURL);

                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(report50webURL);
                // The local web site may use a self-signed certificate; accept it for this request only when it is installed on this machine.
                httpWebRequest.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None || IsLocalMachineCertificate(certificate); };
                // 3,600,000 ms is one hour, applied both to getting the response and to reading or
                // writing the stream, so a slow page can hold this step that long.
                int timeout = 3600000;
                httpWebRequest.Timeout = timeout;
                httpWebRequest.ReadWriteTimeout = timeout;

                // GetResponse throws WebException on connection failures and on error statuses,
                // which skips the deletions below as well as the IIS restart.
                using (var response = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    m_logger.DebugFormat("ReportJobs: __DirtySolutionForReport50__: StatusCode = {0} from server {1}", response.StatusCode.ToString(), response.Server);

                    // Only 200 OK raises the flag; any other success code leaves it as it was.
                    if (response.StatusCode == HttpStatusCode.OK) { 
                        m_Utility.IsNeedToRestartIIS = true;
                    }
                }
            }
            else
            {
                m_logger.DebugFormat("<WARN> ReportJobs: __DirtySolutionForReport50__: fakeHTMLFile not be found");
            }

            // 4. Remove the report 50 file and directory
            string report50File = Path.Combine(installRoot, @"WebUI\WebApp\Reports\Factory\Report50DirtySolution.aspx");
            m_logger.DebugFormat("ReportJobs: __DirtySolutionForReport50__: Report50DirtySolution={0}", report50File);

            string report50FileBehideCode = Path.Combine(installRoot, @"WebUI\WebApp\Reports\Factory\Report50DirtySolution.aspx.cs");
            m_logger.DebugFormat("ReportJobs: __DirtySolutionForReport50__: Report50DirtySolutionBehideCode={0}", report50FileBehideCode);

            string report50Dir = Path.Combine(installRoot, @"WebUI\exports\OutputReports\5F443836-E7E8-4B0E-AE76-52E81E0D9C0B");
            m_logger.DebugFormat("ReportJobs: __DirtySolutionForReport50__: DirtyRespository={0}", report50Dir);

            // The deletions run whether or not the request was sent, and each is guarded by an
            // existence check, so a second run finds nothing to delete.
            if (File.Exists(report50File))
            {
                File.Delete(report50File);
                m_logger.DebugFormat("ReportJobs: __DirtySolutionForReport50__: Delete {0}", report50File);
            }

            if (File.Exists(report50FileBehideCode))
            {
                File.Delete(report50FileBehideCode);
                m_logger.DebugFormat("ReportJobs: __DirtySolutionForReport50__: Delete {0}", report50FileBehideCode);
            }

            if (Directory.Exists(report50Dir))
            {
                // The recursive delete removes the folder holding the temp HTML file along with
                // everything else inside it.
                Directory.Delete(report50Dir, true);
                m_logger.DebugFormat("ReportJobs: __DirtySolutionForReport50__: Delete {0}", report50Dir);
            }
        }

    }
}
