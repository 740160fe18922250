// CloudServer.exe: a plain stand-in for the HTTP(S) cloud peers the cloud processor calls (the Global Retro
// Scan service, the hub console's suspicious-object API, the console's own web services), which are other
// servers. It answers each request from the data file and logs it; nothing is kept or computed.
//
// Start:  mono bin/CloudServer.exe <port> <answers.json> <log file> [<cert.pfx> <password>]
//         (port 0: a free port, printed; with a certificate it speaks HTTPS)
// answers.json: { "<METHOD> <path start>[ <body text>]": { "status": n, "body": <JSON value or string> }, ... }; the first
// key whose method matches, whose path starts the request's path (query included) and whose body text (if given)
// the request body holds answers; else 404.
// Log: one line per request: METHOD path | X-* headers | body.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

static class CloudServer
{
    static string answers, log;
    static X509Certificate2 cert;

    static int Main(string[] args)
    {
        if (args.Length < 3) { Console.Error.WriteLine("usage: CloudServer.exe <port> <answers.json> <log file> [<cert.pfx> <password>]"); return 1; }
        answers = Path.GetFullPath(args[1]);
        log = Path.GetFullPath(args[2]);
        if (args.Length > 4) cert = new X509Certificate2(args[3], args[4]);
        var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Console.WriteLine("CloudServer stand-in listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => { try { Serve(client); } catch (Exception e) { Console.Error.WriteLine(e.Message); } finally { client.Close(); } }) { IsBackground = true }.Start();
        }
    }

    static string ReadLine(Stream s)
    {
        var b = new List<byte>();
        for (int c; (c = s.ReadByte()) >= 0 && c != '\n';) if (c != '\r') b.Add((byte)c);
        return Encoding.ASCII.GetString(b.ToArray());
    }

    static void Serve(TcpClient client)
    {
        Stream s = client.GetStream();
        if (cert != null) { var ssl = new SslStream(s); ssl.AuthenticateAsServer(cert); s = ssl; }
        string[] first = ReadLine(s).Split(' ');
        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        for (string line; (line = ReadLine(s)).Length > 0;) { int i = line.IndexOf(':'); if (i > 0) headers[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim(); }
        byte[] body = new byte[headers.TryGetValue("Content-Length", out string len) ? int.Parse(len) : 0];
        for (int read = 0; read < body.Length;) read += s.Read(body, read, body.Length - read);
        string method = first[0], path = first.Length > 1 ? first[1] : "/";
        lock (log) File.AppendAllText(log, method + " " + path + " | " + string.Join(" ", headers.Where(h => h.Key.StartsWith("X-", StringComparison.OrdinalIgnoreCase)).Select(h => h.Key + ": " + h.Value))
            + " | " + Encoding.UTF8.GetString(body).Replace("\n", " ") + "\n");
        var answer = JObject.Parse(File.ReadAllText(answers)).Properties().Select(p => (p, k: p.Name.Split(new[] { ' ' }, 3))).FirstOrDefault(x =>
            x.k[0].Equals(method, StringComparison.OrdinalIgnoreCase) && path.StartsWith(x.k[1], StringComparison.OrdinalIgnoreCase)
            && (x.k.Length < 3 || Encoding.UTF8.GetString(body).Contains(x.k[2]))).p?.Value;
        int status = answer == null ? 404 : (int?)answer["status"] ?? 200;
        var b = answer?["body"];
        byte[] data = Encoding.UTF8.GetBytes(b == null ? "" : b.Type == JTokenType.String ? (string)b : b.ToString(Newtonsoft.Json.Formatting.None));
        byte[] head = Encoding.ASCII.GetBytes($"HTTP/1.1 {status} {(status == 200 ? "OK" : "Status")}\r\nContent-Type: application/json\r\nContent-Length: {data.Length}\r\nConnection: close\r\n\r\n");
        s.Write(head, 0, head.Length);
        s.Write(data, 0, data.Length);
        s.Flush();
    }
}
