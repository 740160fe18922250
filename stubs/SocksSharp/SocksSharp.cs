// Stands in for SocksSharp (SOCKS proxy handler for HttpClient; no NuGet package serves it): the types
// 142's ProxyHttpClientFactory uses. The handler opens the SOCKS4 / SOCKS5 tunnel (SOCKS5 with
// user/password when Credentials are given), then sends the request as HTTP/1.0 (TLS for https,
// checked by ServerCertificateCustomValidationCallback) and reads the reply to the end.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SocksSharp.Proxy
{
    public class ProxySettings
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public int ConnectTimeout { get; set; }
        public int ReadWriteTimeOut { get; set; }
        public NetworkCredential Credentials { get; set; }
    }

    public interface IProxy { }
    public class Socks4 : IProxy { }
    public class Socks5 : IProxy { }
    public class Socks4a : IProxy { } // goes the SOCKS4 way, with the address resolved here (009 DDCloudHttpClient)
}

namespace SocksSharp
{
    using SocksSharp.Proxy;

    public class ProxyClientHandler<T> : HttpMessageHandler where T : IProxy, new()
    {
        private readonly ProxySettings m_settings;

        public ProxyClientHandler(ProxySettings proxySettings)
        {
            m_settings = proxySettings;
        }

        public RemoteCertificateValidationCallback ServerCertificateCustomValidationCallback { get; set; }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Uri uri = request.RequestUri;
            TcpClient client = new TcpClient { ReceiveTimeout = m_settings.ReadWriteTimeOut, SendTimeout = m_settings.ReadWriteTimeOut };
            if (!client.ConnectAsync(m_settings.Host, m_settings.Port).Wait(m_settings.ConnectTimeout))
                throw new WebException("SOCKS proxy connect timeout", WebExceptionStatus.Timeout);
            using (client)
            {
                Stream stream = client.GetStream();
                if (typeof(T) == typeof(Socks5))
                    Socks5Connect(stream, uri.DnsSafeHost, uri.Port);
                else
                    Socks4Connect(stream, uri.DnsSafeHost, uri.Port);
                if (uri.Scheme == Uri.UriSchemeHttps)
                {
                    SslStream ssl = new SslStream(stream, false, ServerCertificateCustomValidationCallback);
                    ssl.AuthenticateAsClient(uri.DnsSafeHost);
                    stream = ssl;
                }

                byte[] body = request.Content == null ? new byte[0] : await request.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                StringBuilder head = new StringBuilder($"{request.Method} {uri.PathAndQuery} HTTP/1.0\r\nHost: {uri.Authority}\r\n");
                foreach (var h in request.Headers.Concat(request.Content?.Headers ?? Enumerable.Empty<System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.IEnumerable<string>>>()))
                    head.Append(h.Key).Append(": ").Append(string.Join(", ", h.Value)).Append("\r\n");
                if (request.Content != null)
                    head.Append("Content-Length: ").Append(body.Length).Append("\r\n");
                byte[] headBytes = Encoding.ASCII.GetBytes(head.Append("\r\n").ToString());
                stream.Write(headBytes, 0, headBytes.Length);
                stream.Write(body, 0, body.Length);

                MemoryStream reply = new MemoryStream();
                await stream.CopyToAsync(reply).ConfigureAwait(false);
                return Parse(reply.ToArray(), request);
            }
        }

        private static HttpResponseMessage Parse(byte[] reply, HttpRequestMessage request)
        {
            int end = 0;
            while (end + 3 < reply.Length && !(reply[end] == '\r' && reply[end + 1] == '\n' && reply[end + 2] == '\r' && reply[end + 3] == '\n'))
                end++;
            string[] lines = Encoding.ASCII.GetString(reply, 0, end).Split(new[] { "\r\n" }, StringSplitOptions.None);
            HttpResponseMessage response = new HttpResponseMessage((HttpStatusCode)int.Parse(lines[0].Split(' ')[1])) { RequestMessage = request };
            int start = Math.Min(end + 4, reply.Length);
            response.Content = new ByteArrayContent(reply, start, reply.Length - start);
            foreach (string line in lines.Skip(1))
            {
                int colon = line.IndexOf(':');
                if (colon > 0 && !response.Headers.TryAddWithoutValidation(line.Substring(0, colon), line.Substring(colon + 1).Trim()))
                    response.Content.Headers.TryAddWithoutValidation(line.Substring(0, colon), line.Substring(colon + 1).Trim());
            }
            return response;
        }

        private void Socks5Connect(Stream s, string host, int port)
        {
            NetworkCredential cred = m_settings.Credentials;
            s.Write(cred == null ? new byte[] { 5, 1, 0 } : new byte[] { 5, 2, 0, 2 }, 0, cred == null ? 3 : 4);
            byte[] method = Read(s, 2);
            if (method[1] == 2 && cred != null)
            {
                byte[] user = Encoding.UTF8.GetBytes(cred.UserName), pass = Encoding.UTF8.GetBytes(cred.Password);
                s.Write(new[] { (byte)1, (byte)user.Length }.Concat(user).Concat(new[] { (byte)pass.Length }).Concat(pass).ToArray(), 0, 3 + user.Length + pass.Length);
                if (Read(s, 2)[1] != 0)
                    throw new WebException("SOCKS5 authentication refused");
            }
            else if (method[1] != 0)
                throw new WebException("SOCKS5 proxy accepts no offered method");
            byte[] name = Encoding.ASCII.GetBytes(host);
            byte[] connect = new byte[] { 5, 1, 0, 3, (byte)name.Length }.Concat(name).Concat(new[] { (byte)(port >> 8), (byte)port }).ToArray();
            s.Write(connect, 0, connect.Length);
            byte[] reply = Read(s, 4);
            if (reply[1] != 0)
                throw new WebException("SOCKS5 connect refused: " + reply[1]);
            Read(s, (reply[3] == 1 ? 4 : reply[3] == 4 ? 16 : Read(s, 1)[0]) + 2);
        }

        private static void Socks4Connect(Stream s, string host, int port)
        {
            IPAddress ip = Dns.GetHostAddresses(host).First(a => a.AddressFamily == AddressFamily.InterNetwork);
            byte[] connect = new byte[] { 4, 1, (byte)(port >> 8), (byte)port }.Concat(ip.GetAddressBytes()).Concat(new byte[] { 0 }).ToArray();
            s.Write(connect, 0, connect.Length);
            if (Read(s, 8)[1] != 0x5A)
                throw new WebException("SOCKS4 connect refused");
        }

        private static byte[] Read(Stream s, int count)
        {
            byte[] buffer = new byte[count];
            for (int got = 0, n; got < count; got += n)
                if ((n = s.Read(buffer, got, count - got)) == 0)
                    throw new WebException("SOCKS proxy closed the connection");
            return buffer;
        }
    }
}
