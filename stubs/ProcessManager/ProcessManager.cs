// ProcessManager.exe: a plain stand-in for the product's process manager (ProcessManager.exe, not in this
// code), the peer of ProcessEventSender. It listens with 037's IPCServer on 127.0.0.1 and answers the
// force-start / force-stop requests (0x749 / 0x74B: command, timeout, ANSI process ID) with the reply
// command (0x74A / 0x74C) and a result: 0 for a process ID named on its command line, else -2. No
// process is started or stopped. It prints one line per request: what arrived and what went back.
//
// Start:  mono bin/ProcessManager.exe <port> [<process ID> ...]     (port 0: a free port, printed)
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AlmeZo.CALLEDOR.Utilities.IPC;

static class ProcessManager
{
    static int Main(string[] args)
    {
        if (args.Length < 1) { Console.Error.WriteLine("usage: ProcessManager.exe <port> [<process ID> ...]"); return 1; }
        int port = int.Parse(args[0]);
        if (port == 0) { var l = new TcpListener(IPAddress.Loopback, 0); l.Start(); port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop(); }
        var server = new IPCServer(port);
        server.IPCResponseHandler += (IPCBufferReader request, ref StreamBuffer response) =>
        {
            var r = request;
            ushort cmd = r.PopUInt16(), timeout = r.PopUInt16();
            string id = r.PopUnicodeStrFromAsciiStr();
            short result = (short)(args.Skip(1).Contains(id) ? 0 : -2);
            response.AddUInt16((ushort)(cmd + 1)).AddInt16(result);
            Console.WriteLine("request 0x{0:X} timeout={1} process={2} -> reply 0x{3:X} {4}", cmd, timeout, id, cmd + 1, result);
        };
        Console.WriteLine("ProcessManager stand-in listening on 127.0.0.1:" + port);
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }
}
