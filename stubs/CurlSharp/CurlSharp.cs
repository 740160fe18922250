// Stands in for CurlSharp (the .NET wrapper of libcurl; no NuGet package serves it): the members that 063's
// GlobalRetroScanAgent and 139's SyncSo_Pull / SyncSo_Push call. Perform hands the transfer to HttpWebRequest:
// URL, method (GET, POST, CustomRequest), header lines, body, Digest/Basic user:password, HTTP proxy, timeouts,
// peer check on or off; the reply body goes to WriteFunction, its status to GetInfo(ResponseCode). An upload
// body is read through ReadFunction; a multipart form (CurlHttpMultiPartForm) is sent as multipart/form-data.
// A SOCKS proxy is not handed on (Perform answers CouldntResolveProxy).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace CurlSharp
{
    public enum CurlCode { Ok = 0, UnsupportedProtocol = 1, CouldntResolveProxy = 5, CouldntConnect = 7, OperationTimedOut = 28, OperationTimeout = 28, LoginDenied = 67 }
    [Flags] public enum CurlInitFlag { Nothing = 0, Ssl = 1, Win32 = 2, All = 3 }
    public enum CurlInfo { ResponseCode = 0x200002 }
    public enum CurlInfoType { Text = 0, HeaderIn, HeaderOut, DataIn, DataOut, SslDataIn, SslDataOut }
    public enum CurlProxyType { Http = 0, HTTP = 0, Socks4 = 4, SOCKS4 = 4, Socks5 = 5, SOCKS5 = 5, Socks = 5, SOCKS = 5 }
    [Flags] public enum CurlHttpAuth { None = 0, Basic = 1, Digest = 2, Any = -17 }
    public enum CurlFormOption { CopyName = 1, CopyContents = 4, File = 10, ContentType = 14, End = 17 }
    public enum CurlOption
    {
        Url, Proxy, ProxyPort, ProxyType, ProxyUserPwd, ProxyUserPassword, UserPwd, HttpAuth, HttpGet, HttpPost,
        PostFields, PostFieldSize, CustomRequest, HttpHeader, SslVerifyPeer, SslVerifyHost, CaInfo, SslCert,
        Timeout, ConnectTimeout, Verbose, Post, CAInfo = CaInfo
    }

    public delegate int CurlWriteCallback(byte[] buf, int size, int nmemb, object extraData);
    public delegate int CurlHeaderCallback(byte[] buf, int size, int nmemb, object extraData);
    public delegate int CurlReadCallback(byte[] buf, int size, int nmemb, object extraData);
    public delegate void CurlDebugCallback(CurlInfoType infoType, string message, int size, object extraData);

    public static class Curl
    {
        public static CurlCode GlobalInit(CurlInitFlag flags) { return CurlCode.Ok; }
        public static void GlobalCleanup() { }
    }

    public class CurlSlist : IDisposable
    {
        public List<string> Strings { get; } = new List<string>();
        public void Append(string str) { Strings.Add(str); }
        public void Dispose() { }
    }

    public class CurlEasy : IDisposable
    {
        readonly Dictionary<CurlOption, object> opts = new Dictionary<CurlOption, object>();
        int responseCode;
        public CurlSlist HttpHeader { get; set; }
        public CurlWriteCallback WriteFunction { get; set; }
        public object WriteData { get; set; }
        public CurlDebugCallback DebugFunction { get; set; }
        public CurlHeaderCallback HeaderFunction { get; set; }
        public object HeaderData { get; set; }
        public CurlReadCallback ReadFunction { get; set; }
        public object ReadData { get; set; }
        public int InfileSize { get; set; }
        public bool Upload { get; set; }
        public string UserAgent { get; set; }
        public CurlHttpMultiPartForm HttpPost { get; set; }

        public CurlCode SetOpt(CurlOption option, object value)
        {
            if (option == CurlOption.HttpHeader) HttpHeader = (CurlSlist)value; else opts[option] = value;
            return CurlCode.Ok;
        }

        string Opt(CurlOption o) { object v; return opts.TryGetValue(o, out v) && v != null ? Convert.ToString(v) : null; }

        public CurlCode GetInfo(CurlInfo info, ref int value) { value = responseCode; return CurlCode.Ok; }

        public CurlCode Perform()
        {
            var req = (HttpWebRequest)WebRequest.Create(Opt(CurlOption.Url));
            // each easy handle keeps its own connections, as libcurl's do (shared ones deadlock Mono's ServicePointScheduler
            // when several jobs call the same server at once)
            req.ConnectionGroupName = Guid.NewGuid().ToString();
            req.KeepAlive = false;
            string body = Opt(CurlOption.PostFields);
            byte[] data = body != null ? Encoding.UTF8.GetBytes(body) : null;
            if (Upload && ReadFunction != null)
            {
                var up = new MemoryStream();
                byte[] chunk = new byte[16384];
                for (int n; (n = ReadFunction(chunk, 1, chunk.Length, ReadData)) > 0; ) up.Write(chunk, 0, n);
                data = up.ToArray();
            }
            string boundary = "------------------------" + Guid.NewGuid().ToString("N");
            if (HttpPost != null) data = HttpPost.Body(boundary);
            req.Method = Opt(CurlOption.CustomRequest) ?? (Opt(CurlOption.HttpPost) == "1" || Opt(CurlOption.Post) == "1" || (data != null && Opt(CurlOption.HttpGet) != "1") ? "POST" : "GET");
            if (UserAgent != null) req.UserAgent = UserAgent;
            if (Opt(CurlOption.Timeout) != null) req.Timeout = req.ReadWriteTimeout = Convert.ToInt32(Opt(CurlOption.Timeout)) * 1000;
            if (Opt(CurlOption.SslVerifyPeer) == "0") req.ServerCertificateValidationCallback = delegate { return true; };
            string userPwd = Opt(CurlOption.UserPwd);
            if (userPwd != null)
            {
                int i = userPwd.IndexOf(':');
                var cache = new CredentialCache();
                cache.Add(req.RequestUri, Opt(CurlOption.HttpAuth) == CurlHttpAuth.Digest.ToString() ? "Digest" : "Basic",
                    new NetworkCredential(userPwd.Substring(0, i < 0 ? userPwd.Length : i), i < 0 ? "" : userPwd.Substring(i + 1)));
                req.Credentials = cache;
            }
            if (Opt(CurlOption.Proxy) != null)
            {
                if (opts.ContainsKey(CurlOption.ProxyType) && Convert.ToInt32(opts[CurlOption.ProxyType]) != 0) return CurlCode.CouldntResolveProxy;
                var proxy = new WebProxy(Opt(CurlOption.Proxy) + (Opt(CurlOption.ProxyPort) != null ? ":" + Opt(CurlOption.ProxyPort) : ""));
                string pp = Opt(CurlOption.ProxyUserPwd) ?? Opt(CurlOption.ProxyUserPassword);
                if (pp != null) { int i = pp.IndexOf(':'); proxy.Credentials = new NetworkCredential(i < 0 ? pp : pp.Substring(0, i), i < 0 ? "" : pp.Substring(i + 1)); }
                req.Proxy = proxy;
            }
            foreach (string line in HttpHeader != null ? HttpHeader.Strings : new List<string>())
            {
                int i = line.IndexOf(':');
                string name = line.Substring(0, i).Trim(), value = line.Substring(i + 1).Trim();
                if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) req.ContentType = HttpPost != null ? value + "; boundary=" + boundary : value;
                else if (name.Equals("Accept", StringComparison.OrdinalIgnoreCase)) req.Accept = value;
                else req.Headers[name] = value;
            }
            try
            {
                if (data != null && req.Method != "GET")
                {
                    using (var s = req.GetRequestStream()) s.Write(data, 0, data.Length);
                }
                HttpWebResponse resp;
                try { resp = (HttpWebResponse)req.GetResponse(); }
                catch (WebException e) when (e.Response != null) { resp = (HttpWebResponse)e.Response; }
                using (resp)
                {
                    responseCode = (int)resp.StatusCode;
                    var ms = new MemoryStream();
                    resp.GetResponseStream().CopyTo(ms);
                    byte[] all = ms.ToArray();
                    if (WriteFunction != null && all.Length > 0) WriteFunction(all, 1, all.Length, WriteData);
                }
                return CurlCode.Ok;
            }
            catch (WebException e)
            {
                if (DebugFunction != null) DebugFunction(CurlInfoType.Text, e.Message, e.Message.Length, null);
                return e.Status == WebExceptionStatus.Timeout ? CurlCode.OperationTimedOut : CurlCode.CouldntConnect;
            }
        }

        public void Dispose() { }
    }

    public class CurlHttpMultiPartForm : IDisposable
    {
        readonly List<object[]> sections = new List<object[]>();
        public CurlCode AddSection(params object[] args) { sections.Add(args); return CurlCode.Ok; }

        internal byte[] Body(string boundary)
        {
            var ms = new MemoryStream();
            Action<string> w = t => { byte[] b = Encoding.UTF8.GetBytes(t); ms.Write(b, 0, b.Length); };
            foreach (object[] sec in sections)
            {
                string name = null, contents = null, file = null, type = null;
                for (int i = 0; i + 1 < sec.Length; i += 2)
                {
                    string v = Convert.ToString(sec[i + 1]);
                    switch ((CurlFormOption)sec[i])
                    {
                        case CurlFormOption.CopyName: name = v; break;
                        case CurlFormOption.CopyContents: contents = v; break;
                        case CurlFormOption.File: file = v; break;
                        case CurlFormOption.ContentType: type = v; break;
                    }
                }
                w("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + name + "\"" + (file != null ? "; filename=\"" + Path.GetFileName(file) + "\"" : "") + "\r\n");
                if (type != null) w("Content-Type: " + type + "\r\n");
                w("\r\n");
                if (file != null) { byte[] f = File.ReadAllBytes(file); ms.Write(f, 0, f.Length); } else w(contents);
                w("\r\n");
            }
            w("--" + boundary + "--\r\n");
            return ms.ToArray();
        }

        public void Dispose() { }
    }
}
