// Stands in for CurlSharp (the .NET wrapper of libcurl; no NuGet package serves it): the members that 063's
// GlobalRetroScanAgent, 139's SyncSo_Pull / SyncSo_Push, 140, 141, 069 and 093 call. As CurlSharp does, it hands
// on to libcurl (Debian libcurl4) through P/Invoke: URL, method (GET, POST, CustomRequest), header lines, body,
// Digest/Basic user:password, HTTP/SOCKS4/SOCKS5 proxy with its user:password, timeouts, peer and host checks,
// CA bundle (CaInfo, else the file named by CURL_CA_BUNDLE), user agent; the reply body goes to WriteFunction,
// header lines to HeaderFunction, its status to GetInfo(ResponseCode), the result is libcurl's code, and on a
// failure DebugFunction gets libcurl's error text. An upload body is read through ReadFunction first; a multipart
// form (CurlHttpMultiPartForm) is sent as multipart/form-data with its boundary.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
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
        [DllImport("libcurl.so.4")] static extern int curl_global_init(long flags);
        [DllImport("libcurl.so.4")] static extern void curl_global_cleanup();
        public static CurlCode GlobalInit(CurlInitFlag flags) { return (CurlCode)curl_global_init((long)flags); }
        public static void GlobalCleanup() { curl_global_cleanup(); }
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

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate UIntPtr DataCallback(IntPtr ptr, UIntPtr size, UIntPtr nmemb, IntPtr userdata);
        [DllImport("libcurl.so.4")] static extern IntPtr curl_easy_init();
        [DllImport("libcurl.so.4")] static extern void curl_easy_cleanup(IntPtr handle);
        [DllImport("libcurl.so.4")] static extern int curl_easy_perform(IntPtr handle);
        [DllImport("libcurl.so.4")] static extern int curl_easy_setopt(IntPtr handle, int option, long value);
        [DllImport("libcurl.so.4")] static extern int curl_easy_setopt(IntPtr handle, int option, string value);
        [DllImport("libcurl.so.4")] static extern int curl_easy_setopt(IntPtr handle, int option, IntPtr value);
        [DllImport("libcurl.so.4")] static extern int curl_easy_setopt(IntPtr handle, int option, byte[] value);
        [DllImport("libcurl.so.4")] static extern int curl_easy_setopt(IntPtr handle, int option, DataCallback value);
        [DllImport("libcurl.so.4")] static extern int curl_easy_getinfo(IntPtr handle, int info, out long value);
        [DllImport("libcurl.so.4")] static extern IntPtr curl_easy_strerror(int code);
        [DllImport("libcurl.so.4")] static extern IntPtr curl_slist_append(IntPtr list, string str);
        [DllImport("libcurl.so.4")] static extern void curl_slist_free_all(IntPtr list);

        // libcurl's CURLOPT_ numbers of the options handed on as they are
        static readonly Dictionary<CurlOption, int> native = new Dictionary<CurlOption, int> {
            { CurlOption.Url, 10002 }, { CurlOption.Proxy, 10004 }, { CurlOption.UserPwd, 10005 }, { CurlOption.ProxyUserPwd, 10006 },
            { CurlOption.ProxyUserPassword, 10006 }, { CurlOption.Timeout, 13 }, { CurlOption.ProxyPort, 59 }, { CurlOption.SslVerifyPeer, 64 },
            { CurlOption.CaInfo, 10065 }, { CurlOption.ConnectTimeout, 78 }, { CurlOption.SslVerifyHost, 81 }, { CurlOption.ProxyType, 101 },
            { CurlOption.HttpAuth, 107 } };

        public CurlCode Perform()
        {
            string body = Opt(CurlOption.PostFields);
            byte[] data = body != null ? Encoding.UTF8.GetBytes(body) : null;
            if (data != null && Opt(CurlOption.PostFieldSize) != null) Array.Resize(ref data, Math.Min(data.Length, Convert.ToInt32(Opt(CurlOption.PostFieldSize))));
            if (Upload && ReadFunction != null)
            {
                var up = new MemoryStream();
                byte[] chunk = new byte[16384];
                for (int n; (n = ReadFunction(chunk, 1, chunk.Length, ReadData)) > 0; ) up.Write(chunk, 0, n);
                data = up.ToArray();
            }
            string boundary = "------------------------" + Guid.NewGuid().ToString("N");
            if (HttpPost != null) data = HttpPost.Body(boundary);
            string method = Opt(CurlOption.CustomRequest) ?? (Opt(CurlOption.HttpPost) == "1" || Opt(CurlOption.Post) == "1" || (data != null && Opt(CurlOption.HttpGet) != "1") ? "POST" : "GET");
            IntPtr h = curl_easy_init(), headers = IntPtr.Zero, error = Marshal.AllocHGlobal(256);
            // the callbacks stay referenced here until the transfer is over
            DataCallback write = (ptr, size, nmemb, user) => Hand(WriteFunction == null ? null : new Func<byte[], int, int, object, int>(WriteFunction), WriteData, ptr, size, nmemb);
            DataCallback header = (ptr, size, nmemb, user) => Hand(HeaderFunction == null ? null : new Func<byte[], int, int, object, int>(HeaderFunction), HeaderData, ptr, size, nmemb);
            try
            {
                Marshal.WriteByte(error, 0);
                curl_easy_setopt(h, 10010, error);
                foreach (var o in opts)
                    if (native.ContainsKey(o.Key) && o.Value != null)
                    {
                        if (o.Value is string && o.Key != CurlOption.ProxyPort) curl_easy_setopt(h, native[o.Key], (string)o.Value);
                        else curl_easy_setopt(h, native[o.Key], o.Value is bool ? ((bool)o.Value ? 1L : 0L) : Convert.ToInt64(o.Value));
                    }
                // no CA bundle given: the one named by CURL_CA_BUNDLE, as the curl tool takes it, else libcurl's own
                if (!opts.ContainsKey(CurlOption.CaInfo) && Environment.GetEnvironmentVariable("CURL_CA_BUNDLE") != null)
                    curl_easy_setopt(h, 10065, Environment.GetEnvironmentVariable("CURL_CA_BUNDLE"));
                if (UserAgent != null) curl_easy_setopt(h, 10018, UserAgent);
                if (method == "GET") curl_easy_setopt(h, 80, 1L);
                else if (data != null || method == "POST")
                {
                    curl_easy_setopt(h, 60, (long)(data ?? new byte[0]).Length);
                    curl_easy_setopt(h, 10165, data ?? new byte[1]);
                }
                if (method != "GET" && method != "POST") curl_easy_setopt(h, 10036, method);
                bool type = false;
                foreach (string line in HttpHeader != null ? HttpHeader.Strings : new List<string>())
                {
                    bool isType = line.TrimStart().StartsWith("Content-Type:", StringComparison.OrdinalIgnoreCase);
                    type |= isType;
                    headers = curl_slist_append(headers, isType && HttpPost != null ? line + "; boundary=" + boundary : line);
                }
                if (HttpPost != null && !type) headers = curl_slist_append(headers, "Content-Type: multipart/form-data; boundary=" + boundary);
                if (headers != IntPtr.Zero) curl_easy_setopt(h, 10023, headers);
                curl_easy_setopt(h, 20011, write);
                curl_easy_setopt(h, 20079, header);
                int rc = curl_easy_perform(h);
                long status;
                curl_easy_getinfo(h, 0x200002, out status);
                responseCode = (int)status;
                if (rc != 0 && DebugFunction != null)
                {
                    string msg = Marshal.PtrToStringAnsi(error);
                    if (string.IsNullOrEmpty(msg)) msg = Marshal.PtrToStringAnsi(curl_easy_strerror(rc));
                    DebugFunction(CurlInfoType.Text, msg, msg.Length, null);
                }
                return (CurlCode)rc;
            }
            finally
            {
                curl_easy_cleanup(h);
                if (headers != IntPtr.Zero) curl_slist_free_all(headers);
                Marshal.FreeHGlobal(error);
                GC.KeepAlive(write);
                GC.KeepAlive(header);
            }
        }

        // a piece of the reply (body or header line) handed to the caller's callback, whose count goes back to libcurl
        static UIntPtr Hand(Func<byte[], int, int, object, int> to, object extra, IntPtr ptr, UIntPtr size, UIntPtr nmemb)
        {
            int n = (int)size * (int)nmemb;
            if (to == null) return (UIntPtr)n;
            byte[] buf = new byte[n];
            Marshal.Copy(ptr, buf, 0, n);
            return (UIntPtr)to(buf, (int)size, (int)nmemb, extra);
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
