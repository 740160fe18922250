// CloudServer.exe: a plain stand-in for the HTTP(S) cloud peers the cloud processor calls (the Global Retro
// Scan service, the hub console's suspicious-object API, the sCloud web service), which are other servers.
// It answers each request from the data file and logs it; nothing is kept or computed.
//
// Start:  mono bin/CloudServer.exe <port> <answers.json> <log file>     (port 0: a free port, printed)
// answers.json: { "<METHOD> <path start>": { "status": n, "body": <JSON value or string> }, ... }; the first
// key whose method matches and whose path starts the request's path (query included) answers; else 404.
// Log: one line per request: METHOD path | X-* headers | body.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;

static class CloudServer
{
    static int Main(string[] args)
    {
        if (args.Length < 3) { Console.Error.WriteLine("usage: CloudServer.exe <port> <answers.json> <log file>"); return 1; }
        int port = int.Parse(args[0]);
        if (port == 0) { var l = new TcpListener(IPAddress.Loopback, 0); l.Start(); port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop(); }
        string answers = Path.GetFullPath(args[1]), log = Path.GetFullPath(args[2]);
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("CloudServer stand-in listening on 127.0.0.1:" + port);
        while (true)
        {
            var ctx = listener.GetContext();
            var req = ctx.Request;
            string body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
            string path = req.Url.PathAndQuery;
            string headers = string.Join(" ", req.Headers.AllKeys.Where(k => k.StartsWith("X-", StringComparison.OrdinalIgnoreCase)).Select(k => k + ": " + req.Headers[k]));
            lock (log) File.AppendAllText(log, req.HttpMethod + " " + path + " | " + headers + " | " + body.Replace("\n", " ") + "\n");
            var answer = JObject.Parse(File.ReadAllText(answers)).Properties().FirstOrDefault(p =>
                p.Name.Split(' ')[0].Equals(req.HttpMethod, StringComparison.OrdinalIgnoreCase) && path.StartsWith(p.Name.Substring(p.Name.IndexOf(' ') + 1), StringComparison.OrdinalIgnoreCase))?.Value;
            ctx.Response.StatusCode = answer == null ? 404 : (int?)answer["status"] ?? 200;
            var b = answer?["body"];
            byte[] data = Encoding.UTF8.GetBytes(b == null ? "" : b.Type == JTokenType.String ? (string)b : b.ToString(Newtonsoft.Json.Formatting.None));
            ctx.Response.ContentType = "application/json";
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.Close();
        }
    }
}
