using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Web.Utilities;

namespace Security.Tests
{
    /// <summary>
    /// The web app (WebApp/ copied into an install folder's WebUI/WebApp, bin/ linked) served by fastcgi-mono-server4
    /// behind nginx on free ports, with its own registry (MONO_REGISTRY_PATH) and the SQL Server stand-in
    /// answering from the data file the test gives.
    /// </summary>
    public class WebAppHost : IDisposable
    {
        public readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "webapp-" + Path.GetRandomFileName())).FullName;
        public string Install => Path.Combine(Dir, "inst") + "/";
        public string App => Path.Combine(Install, "WebUI", "WebApp");
        public readonly int Port;
        readonly Process sql, fastcgi, nginx;


        public WebAppHost(string dataJson, string systemConfiguration = "", string home = null)
        {
            string web = Path.Combine(ProgramRunner.Root, "WebApp");
            Directory.CreateDirectory(Path.Combine(App, "App_Data"));
            File.Copy(Path.Combine(web, "Global.asax"), Path.Combine(App, "Global.asax"));
            foreach (var f in Directory.GetFiles(Path.Combine(web, "App_Data"), "*", SearchOption.AllDirectories))
                File.Copy(f, Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(App, f.Substring(web.Length + 1)))).FullName + "/" + Path.GetFileName(f));
            Process.Start("ln", $"-s \"{Path.Combine(ProgramRunner.Root, "bin")}\" \"{Path.Combine(App, "Bin")}\"").WaitForExit();

            File.WriteAllText(Path.Combine(Dir, "data.json"), dataJson);
            sql = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "SqlServer.exe")}\" 0 data.json sql.log")
                { WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardOutput = true });
            string sqlPort = sql.StandardOutput.ReadLine().Split(':')[1];
            File.WriteAllText(Path.Combine(App, "Web.config"), File.ReadAllText(Path.Combine(web, "Web.config")).Replace("127.0.0.1,1433", "127.0.0.1," + sqlPort));
            File.WriteAllText(Path.Combine(Install, "SystemConfiguration.xml"), $@"<Document><MSG><P Name=""m_strTMS_InstallPath"" Value=""{Install}""/>
                <P Name=""m_strTMS_Language"" Value=""en_US""/>{systemConfiguration}</MSG></Document>");
            File.WriteAllText(Path.Combine(Install, "DataSource.xml"), $"<DataSource><Source ID=\"sa\" Password=\"{new EncryptDecrypt().NewEncryptStr("x")}\"/></DataSource>");
            var tvcs = Directory.CreateDirectory(Path.Combine(Dir, "reg/LocalMachine/software/almezo/tvcs")).FullName;
            File.WriteAllText(Path.Combine(tvcs, "values.xml"), $@"<values><value name=""HomeDirectory"" type=""string"">{Install}</value>
                <value name=""SQLServer"" type=""string"">127.0.0.1,{sqlPort}</value><value name=""DBName"" type=""string"">db_ControlManager</value>
                <value name=""SQLWinAccount"" type=""string"">0</value></values>");

            int fcgiPort = ProgramRunner.FreePort();
            var psi = new ProcessStartInfo("fastcgi-mono-server4", $"--applications=/:{App} --socket=tcp:127.0.0.1:{fcgiPort}") { UseShellExecute = false };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Dir, "reg");
            if (home != null)
                psi.EnvironmentVariables["HOME"] = home;   // Mono's user certificate store (.config/.mono/new-certs/Trust)
            fastcgi = Process.Start(psi);
            Port = ProgramRunner.FreePort();
            File.WriteAllText(Path.Combine(Dir, "nginx.conf"), $@"daemon off; master_process off; pid {Dir}/nginx.pid; error_log {Dir}/nginx.log;
events {{}}
http {{ access_log off; client_body_temp_path {Dir}/t1; fastcgi_temp_path {Dir}/t2; proxy_temp_path {Dir}/t3; uwsgi_temp_path {Dir}/t4; scgi_temp_path {Dir}/t5;
  server {{ listen 127.0.0.1:{Port}; root {App};
    location / {{ include /etc/nginx/fastcgi_params; fastcgi_param PATH_INFO """"; fastcgi_param SCRIPT_FILENAME $document_root$fastcgi_script_name; fastcgi_pass 127.0.0.1:{fcgiPort}; }} }} }}");
            nginx = Process.Start(new ProcessStartInfo("nginx", $"-c {Dir}/nginx.conf") { UseShellExecute = false });
            for (int i = 0; i < 100 && Send("GET", "/", null).Status is 0 or 502; i++)   // 502: nginx is up, the application not yet
                Thread.Sleep(300);
        }

        public string SqlLog => File.ReadAllText(Path.Combine(Dir, "sql.log"));

        /// <summary>Status and body of one request; session true attaches a session ID the way the back-end processes do.</summary>
        public (int Status, string Body) Send(string method, string path, string json, bool session = false, string bearer = null, string cookie = null)
        {
            var req = (HttpWebRequest)WebRequest.Create($"http://127.0.0.1:{Port}{path}");
            req.Method = method;
            req.Timeout = 120000;
            if (session)
                new WebApiSessionIDHelper().AttachWebApiSessionID("http", "127.0.0.1", Port.ToString(), ref req);
            if (cookie != null)
                req.Headers["Cookie"] = cookie;
            if (bearer != null)
                req.Headers["Authorization"] = "Bearer " + bearer;
            try
            {
                if (json != null)
                {
                    req.ContentType = "application/json";
                    using (var w = new StreamWriter(req.GetRequestStream())) w.Write(json);
                }
                using (var resp = (HttpWebResponse)req.GetResponse())
                    return ((int)resp.StatusCode, new StreamReader(resp.GetResponseStream()).ReadToEnd());
            }
            catch (WebException e) when (e.Response != null)
            {
                using (var resp = (HttpWebResponse)e.Response)
                    return ((int)resp.StatusCode, new StreamReader(resp.GetResponseStream()).ReadToEnd());
            }
            catch (WebException)
            {
                return (0, null);
            }
        }

        public void Dispose()
        {
            foreach (var p in new[] { nginx, fastcgi, sql })
                try { p.Kill(); p.WaitForExit(5000); } catch (InvalidOperationException) { }
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
