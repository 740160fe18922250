using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TwoFactorAuthUtility;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
    [Collection("ProductRegistry")]
    public class TwoFactorAuthTests
    {
        [Fact]
        public void MailedEmergencyCodeVerifiesAndAWrongCodeFails()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "2fa-" + Path.GetRandomFileName())).FullName;
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            File.WriteAllText(Path.Combine(dir, "StringTable.xml"), "<StringTables/>");
            File.WriteAllText(Path.Combine(dir, "SystemConfiguration.xml"), $"<Document><MSG><P Name='m_strTMS_InstallPath' Value='{dir}'/>" +
                $"<P Name='m_strTMS_Language' Value='en_US'/><P Name='m_strSMTPServerName' Value='127.0.0.1'/><P Name='m_strSMTPServerPort' Value='{port}'/>" +
                "<P Name='m_strAdminEMailAddress' Value='cm@example.test'/></MSG></Document>");
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS", "HomeDirectory", dir);
            var psi = new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "SmtpServer.exe")}\" {port} \"{Path.Combine(dir, "mail")}\"")
            { UseShellExecute = false, RedirectStandardOutput = true };
            using (var server = Process.Start(psi))
            {
                try
                {
                    server.StandardOutput.ReadLine(); // "listening"
                    var auth = new GoogleAuth("JBSWY3DPEHPK3PXP-secret", @"CORP\alice", "alice@example.test");
                    Assert.True(auth.SendEmergencyCodeMail());

                    string mail = File.ReadAllText(Path.Combine(dir, "mail", "1.eml"));
                    Assert.Contains("RCPT TO:<alice@example.test>", mail);
                    string b64 = Regex.Match(mail, @"base64\r?\n\r?\n([A-Za-z0-9+/=\r\n]+)").Groups[1].Value;
                    string body = Encoding.UTF8.GetString(Convert.FromBase64String(Regex.Replace(b64, @"\s", "")));
                    string code = Regex.Match(body, @"\s(\d{6})\s").Groups[1].Value;

                    Assert.True(auth.VerifyEmergencyCode(code));
                    Assert.True(auth.VerifyAccessCode(code));
                    Assert.False(auth.VerifyAccessCode(((int.Parse(code) + 500000) % 1000000).ToString("D6")));
                    Assert.False(new GoogleAuth("another-secret", "bob", "bob@example.test").VerifyConfirmationCode(code));
                }
                finally { server.Kill(); }
            }
        }
    }
}
