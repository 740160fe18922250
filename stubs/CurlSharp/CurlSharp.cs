// Stands in for CurlSharp (the .NET wrapper of libcurl; no NuGet package serves it): the types 069's
// MDRHttpClient, 093's MDRAPI, 141's Program, 063's GlobalRetroScanAgent and 139's SyncSo_Pull / SyncSo_Push use. Like CurlSharp it hands every call on to the
// native libcurl (Debian libcurl4, libcurl.so.4); multipart forms go through libcurl's mime API.
// Windows paths given for files (certificates, uploads) are passed with '/' separators.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace CurlSharp
{
    public enum CurlCode { Ok = 0, UnsupportedProtocol = 1, LoginDenied = 67, FailedInit = 2, UrlMalformat = 3, CouldntResolveProxy = 5, CouldntResolveHost = 6, CouldntConnect = 7, OperationTimeout = 28, OperationTimedOut = 28, SslConnectError = 35, BadFunctionArgument = 43 }
    [Flags] public enum CurlInitFlag { Nothing = 0, Ssl = 1, Win32 = 2, All = 3 }
    public enum CurlInfoType { Text = 0, HeaderIn, HeaderOut, DataIn, DataOut, SslDataIn, SslDataOut }
    public enum CurlInfo { ResponseCode = 0x200002 }
    public enum CurlProxyType { Http = 0, HTTP = 0, Socks4 = 4, SOCKS4 = 4, Socks5 = 5, SOCKS5 = 5, Socks = 5, SOCKS = 5 }
    [Flags] public enum CurlHttpAuth { None = 0, Basic = 1, Digest = 2, Any = -17 }
    public enum CurlFormOption { CopyName = 1, CopyContents = 4, File = 10, ContentType = 14, End = 17 }
    public enum CurlOption
    {
        WriteData = 10001, Url = 10002, Proxy = 10004, UserPwd = 10005, ProxyUserPwd = 10006, ProxyUserPassword = 10006, HttpAuth = 107, PostFields = 10015, UserAgent = 10018,
        HttpHeader = 10023, HttpPost = 10024, SslCert = 10025, CustomRequest = 10036, CaInfo = 10065, CAInfo = 10065,
        Timeout = 13, InfileSize = 14, Verbose = 41, Upload = 46, Post = 47, ProxyPort = 59, PostFieldSize = 60,
        SslVerifyPeer = 64, ConnectTimeout = 78, HttpGet = 80, SslVerifyHost = 81, NoSignal = 99, ProxyType = 101,
        WriteFunction = 20011, ReadFunction = 20012, HeaderFunction = 20079, DebugFunction = 20094, MimePost = 10269
    }

    public delegate int CurlWriteCallback(byte[] buf, int size, int nmemb, object extraData);
    public delegate int CurlHeaderCallback(byte[] buf, int size, int nmemb, object extraData);
    public delegate int CurlReadCallback(byte[] buf, int size, int nmemb, object extraData);
    public delegate void CurlDebugCallback(CurlInfoType infoType, string message, int size, object extraData);

    internal static class Native
    {
        const string Lib = "libcurl.so.4";
        [DllImport(Lib)] public static extern int curl_global_init(long flags);
        [DllImport(Lib)] public static extern IntPtr curl_easy_init();
        [DllImport(Lib)] public static extern void curl_easy_cleanup(IntPtr h);
        [DllImport(Lib)] public static extern int curl_easy_perform(IntPtr h);
        [DllImport(Lib)] public static extern int curl_easy_setopt(IntPtr h, int opt, long v);
        [DllImport(Lib)] public static extern int curl_easy_setopt(IntPtr h, int opt, IntPtr v);
        [DllImport(Lib)] public static extern int curl_easy_setopt(IntPtr h, int opt, IoCb v);
        [DllImport(Lib)] public static extern int curl_easy_getinfo(IntPtr h, int info, out long v);
        [DllImport(Lib)] public static extern IntPtr curl_slist_append(IntPtr l, string s);
        [DllImport(Lib)] public static extern void curl_slist_free_all(IntPtr l);
        [DllImport(Lib)] public static extern IntPtr curl_mime_init(IntPtr h);
        [DllImport(Lib)] public static extern IntPtr curl_mime_addpart(IntPtr m);
        [DllImport(Lib)] public static extern int curl_mime_name(IntPtr p, string s);
        [DllImport(Lib)] public static extern int curl_mime_data(IntPtr p, byte[] d, IntPtr len);
        [DllImport(Lib)] public static extern int curl_mime_filedata(IntPtr p, string f);
        [DllImport(Lib)] public static extern int curl_mime_type(IntPtr p, string t);
        [DllImport(Lib)] public static extern void curl_mime_free(IntPtr m);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr IoCb(IntPtr p, IntPtr size, IntPtr n, IntPtr ud);
    }

    public static class Curl
    {
        public static CurlCode GlobalInit(CurlInitFlag flags) { return (CurlCode)Native.curl_global_init((long)flags); }
        public static void GlobalCleanup() { }
    }

    public class CurlSlist : IDisposable
    {
        internal IntPtr Handle;
        public List<string> Strings { get; } = new List<string>();
        public void Append(string s) { Strings.Add(s); Handle = Native.curl_slist_append(Handle, s); }
        public void Dispose() { if (Handle != IntPtr.Zero) Native.curl_slist_free_all(Handle); Handle = IntPtr.Zero; }
    }

    public class CurlHttpMultiPartForm : IDisposable
    {
        internal readonly List<object[]> Sections = new List<object[]>();
        public CurlCode AddSection(params object[] args) { Sections.Add(args); return CurlCode.Ok; }
        public void Dispose() { }
    }

    public class CurlEasy : IDisposable
    {
        IntPtr h = Native.curl_easy_init(), mime;
        readonly List<IntPtr> strings = new List<IntPtr>();
        readonly List<Native.IoCb> keep = new List<Native.IoCb>();

        public CurlWriteCallback WriteFunction { get; set; }
        public object WriteData { get; set; }
        public CurlHeaderCallback HeaderFunction { get; set; }
        public object HeaderData { get; set; }
        public CurlReadCallback ReadFunction { get; set; }
        public object ReadData { get; set; }
        public CurlDebugCallback DebugFunction { get; set; }
        public object DebugData { get; set; }
        public int InfileSize { set { Native.curl_easy_setopt(h, (int)CurlOption.InfileSize, (long)value); } }
        public bool Upload { set { Native.curl_easy_setopt(h, (int)CurlOption.Upload, value ? 1L : 0L); } }
        public string UserAgent { set { SetOpt(CurlOption.UserAgent, value); } }
        public CurlHttpMultiPartForm HttpPost { set { SetOpt(CurlOption.HttpPost, value); } }
        public CurlSlist HttpHeader { set { SetOpt(CurlOption.HttpHeader, value); } }

        public CurlCode SetOpt(CurlOption option, object value)
        {
            int opt = (int)option;
            if (opt < 10000)
                return (CurlCode)Native.curl_easy_setopt(h, opt, value is bool ? ((bool)value ? 1L : 0L) : Convert.ToInt64(value));
            if (value is CurlSlist)
                return (CurlCode)Native.curl_easy_setopt(h, opt, ((CurlSlist)value).Handle);
            if (value is CurlHttpMultiPartForm)
                return SetForm((CurlHttpMultiPartForm)value);
            if (!(value is string))
                return CurlCode.BadFunctionArgument;
            string s = (string)value;
            if (option == CurlOption.SslCert || option == CurlOption.CaInfo) s = s.Replace('\\', '/');
            IntPtr p = Utf8(s);
            strings.Add(p);
            return (CurlCode)Native.curl_easy_setopt(h, opt, p);
        }

        CurlCode SetForm(CurlHttpMultiPartForm form)
        {
            mime = Native.curl_mime_init(h);
            foreach (object[] sec in form.Sections)
            {
                IntPtr part = Native.curl_mime_addpart(mime);
                for (int i = 0; i + 1 < sec.Length; i += 2)
                {
                    string v = Convert.ToString(sec[i + 1]);
                    switch ((CurlFormOption)sec[i])
                    {
                        case CurlFormOption.CopyName: Native.curl_mime_name(part, v); break;
                        case CurlFormOption.CopyContents: byte[] d = Encoding.UTF8.GetBytes(v); Native.curl_mime_data(part, d, (IntPtr)d.Length); break;
                        case CurlFormOption.File: Native.curl_mime_filedata(part, v.Replace('\\', '/')); break;
                        case CurlFormOption.ContentType: Native.curl_mime_type(part, v); break;
                    }
                }
            }
            return (CurlCode)Native.curl_easy_setopt(h, (int)CurlOption.MimePost, mime);
        }

        // each callback gets the chunk as a byte[] of its own length, as CurlSharp hands it on
        Native.IoCb Io(Func<byte[], int, int, int> f, bool read)
        {
            Native.IoCb cb = (p, size, n, ud) =>
            {
                int len = (int)size * (int)n;
                byte[] buf = new byte[len];
                if (!read) Marshal.Copy(p, buf, 0, len);
                int r = f(buf, (int)size, (int)n);
                if (read && r > 0) Marshal.Copy(buf, 0, p, r);
                return (IntPtr)r;
            };
            keep.Add(cb);
            return cb;
        }

        public CurlCode Perform()
        {
            Native.curl_easy_setopt(h, (int)CurlOption.NoSignal, 1L);
            if (WriteFunction != null)
                Native.curl_easy_setopt(h, (int)CurlOption.WriteFunction, Io((b, s, n) => WriteFunction(b, s, n, WriteData), false));
            if (HeaderFunction != null)
                Native.curl_easy_setopt(h, (int)CurlOption.HeaderFunction, Io((b, s, n) => HeaderFunction(b, s, n, HeaderData), false));
            if (ReadFunction != null)
                Native.curl_easy_setopt(h, (int)CurlOption.ReadFunction, Io((b, s, n) => ReadFunction(b, s, n, ReadData), true));
            return (CurlCode)Native.curl_easy_perform(h);
        }

        public CurlCode GetInfo(CurlInfo info, ref int value)
        {
            long v;
            int rc = Native.curl_easy_getinfo(h, (int)info, out v);
            value = (int)v;
            return (CurlCode)rc;
        }

        static IntPtr Utf8(string s)
        {
            byte[] b = Encoding.UTF8.GetBytes(s + "\0");
            IntPtr p = Marshal.AllocHGlobal(b.Length);
            Marshal.Copy(b, 0, p, b.Length);
            return p;
        }

        public void Dispose()
        {
            if (h != IntPtr.Zero) Native.curl_easy_cleanup(h);
            h = IntPtr.Zero;
            if (mime != IntPtr.Zero) Native.curl_mime_free(mime);
            mime = IntPtr.Zero;
            foreach (IntPtr p in strings) Marshal.FreeHGlobal(p);
            strings.Clear();
        }
    }
}
