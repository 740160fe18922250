// Stands in for SocksSharp (SOCKS proxy handler for HttpClient; no NuGet package serves it): the types
// 142's ProxyHttpClientFactory uses. Plain stand-in: the handler keeps the settings it was given and
// sends the request straight to its host (no SOCKS tunnel).
using System.Net;
using System.Net.Http;
using System.Net.Security;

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
}

namespace SocksSharp
{
    using SocksSharp.Proxy;

    public class ProxyClientHandler<T> : HttpClientHandler where T : IProxy, new()
    {
        public ProxySettings ProxySettings { get; }

        public ProxyClientHandler(ProxySettings proxySettings)
        {
            ProxySettings = proxySettings;
        }

        public new RemoteCertificateValidationCallback ServerCertificateCustomValidationCallback
        {
            set { base.ServerCertificateCustomValidationCallback = (req, cert, chain, errors) => value(req, cert, chain, errors); }
        }
    }
}
