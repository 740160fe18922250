using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Security.Tests
{
    public class ProcessEventSenderTests
    {
        [Fact]
        public void ForceStopReachesTheProcessManagerAndGivesItsResult()
        {
            using (var pm = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "ProcessManager.exe")}\" 0 ID_CMD_PROCESSOR")
                { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                try
                {
                    var port = pm.StandardOutput.ReadLine().Split(':')[1];
                    var (code, output) = ProgramRunner.Run("ProcessEventSender.exe", "FORCE_STOP ID_CMD_PROCESSOR 3 " + port);
                    Assert.Equal(0, code);
                    Assert.Contains("Return value = 0", output);
                    Assert.Equal("request 0x74B timeout=3 process=ID_CMD_PROCESSOR -> reply 0x74C 0", pm.StandardOutput.ReadLine());
                }
                finally { pm.Kill(); }
            }
        }

        [Fact]
        public void NoProcessManagerListeningGivesTheConnectionError()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            var (code, output) = ProgramRunner.Run("ProcessEventSender.exe", "FORCE_START ID_CMD_PROCESSOR 3 " + port);
            Assert.Equal(ProgramRunner.Code(-4), code);
            Assert.Contains("Return value = -4", output);
        }
    }
}
