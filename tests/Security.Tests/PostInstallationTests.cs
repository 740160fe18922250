using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
    /// <summary>PostInstallation.exe (074): reads HKLM\SOFTWARE\AlmeZo\TVCS (Mono's registry); a listener here stands in for the web site.</summary>
    [Collection("ProductRegistry")]
    public class PostInstallationTests
    {
        const string Guid = "5F443836-E7E8-4B0E-AE76-52E81E0D9C0B";

        static (int, string) Run(string home, bool tempHtml, int port)
        {
            Directory.CreateDirectory(Path.Combine(home, "WebUI", "WebApp", "Reports", "Factory"));
            Directory.CreateDirectory(Path.Combine(home, "WebUI", "exports", "OutputReports", Guid));
            File.WriteAllText(Path.Combine(home, "WebUI", "WebApp", "Reports", "Factory", "Report50DirtySolution.aspx"), "");
            if (tempHtml) File.WriteAllText(Path.Combine(home, "WebUI", "exports", "OutputReports", Guid, Guid + "_1_tmp.html"), "");
            File.WriteAllText(Path.Combine(home, "SystemConfiguration.xml"), "<Root><MSG><P Name=\"m_strLoopBackIP\" Value=\"127.0.0.1\" /></MSG></Root>");
            var names = new[] { "HomeDirectory", "WebSiteSecurityLevel", "HTTPPort" };
            using (var tvcs = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\AlmeZo\TVCS"))
            {
                var old = names.Select(n => tvcs.GetValue(n)).ToArray();
                try
                {
                    tvcs.SetValue("HomeDirectory", home);
                    tvcs.SetValue("WebSiteSecurityLevel", "1");
                    tvcs.SetValue("HTTPPort", port.ToString());
                    tvcs.Flush();
                    return ProgramRunner.Run("PostInstallation.exe", "");
                }
                finally
                {
                    for (int i = 0; i < names.Length; i++)
                        if (old[i] == null) tvcs.DeleteValue(names[i], false); else tvcs.SetValue(names[i], old[i]);
                    tvcs.Flush();
                }
            }
        }

        static string Home() => Path.Combine(Path.GetTempPath(), "postinst-" + Path.GetRandomFileName());

        [Fact]
        public void CallsCleanupPageDeletesItAndRestartsIis()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            using (var web = new HttpListener())
            {
                web.Prefixes.Add($"http://127.0.0.1:{port}/");
                web.Start();
                var request = Task.Run(() => { var c = web.GetContext(); c.Response.Close(); return c.Request.Url.AbsolutePath; });
                var home = Home();

                var (code, output) = Run(home, true, port);

                Assert.Equal(0, code);
                Assert.True(request.Wait(5000), output);
                Assert.Equal("/WebApp/Reports/Factory/Report50DirtySolution.aspx", request.Result);
                Assert.False(File.Exists(Path.Combine(home, "WebUI", "WebApp", "Reports", "Factory", "Report50DirtySolution.aspx")));
                Assert.False(Directory.Exists(Path.Combine(home, "WebUI", "exports", "OutputReports", Guid)));
                Assert.Contains("IsNeedToRestartIIS=True", output);
                Assert.Contains("The w3svc service was started successfully.", output);
            }
        }

        [Fact]
        public void WithoutTempReportSkipsRequestButStillCleansUpAndNoRestart()
        {
            var home = Home();

            var (code, output) = Run(home, false, 9);

            Assert.Equal(0, code);
            Assert.Contains("<WARN> ReportJobs: __DirtySolutionForReport50__: fakeHTMLFile not be found", output);
            Assert.False(File.Exists(Path.Combine(home, "WebUI", "WebApp", "Reports", "Factory", "Report50DirtySolution.aspx")));
            Assert.Contains("IsNeedToRestartIIS=False", output);
        }
    }
}
