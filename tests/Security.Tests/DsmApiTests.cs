using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using DsmApi;
using Xunit;

namespace Security.Tests
{
    public class DsmApiTests
    {
        [Fact]
        public void ProxyAuthenticatesAndCallsAnOperationAsyncAgainstAManagerOn127001()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            var http = new HttpListener();
            http.Prefixes.Add($"http://127.0.0.1:{port}/webservice/");
            http.Start();
            string seen = "";
            // a plain DSM Manager: answers each SOAP operation with a value the test gives
            Task.Run(() =>
            {
                for (int i = 0; i < 2; i++)
                {
                    var ctx = http.GetContext();
                    string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    seen += body;
                    string op = Regex.Match(body, @"Body>\s*<(\w+)").Groups[1].Value;
                    string value = op == "authenticate" ? "sid-42" : "9";
                    byte[] answer = System.Text.Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body>" +
                        $"<{op}Response xmlns=\"urn:Manager\"><{op}Return>{value}</{op}Return></{op}Response></soapenv:Body></soapenv:Envelope>");
                    ctx.Response.ContentType = "text/xml; charset=utf-8";
                    ctx.Response.OutputStream.Write(answer, 0, answer.Length);
                    ctx.Response.Close();
                }
            });
            try
            {
                var manager = new ManagerService { Url = $"http://127.0.0.1:{port}/webservice/Manager" };
                Assert.Equal("sid-42", manager.authenticate("MasterAdmin", "pw!"));
                Assert.Contains("<username>MasterAdmin</username>", seen);

                int version = 0;
                var done = new ManualResetEventSlim();
                manager.getApiVersionCompleted += (s, e) => { version = e.Result; done.Set(); };
                manager.getApiVersionAsync();
                Assert.True(done.Wait(20000));
                Assert.Equal(9, version);
            }
            finally { http.Close(); }
        }
    }
}
