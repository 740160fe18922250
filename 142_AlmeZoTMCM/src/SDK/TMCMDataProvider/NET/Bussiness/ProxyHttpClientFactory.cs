/*
 * Builds an HttpClient whose handler follows the external proxy settings in
 * Config.ExternalProxySettings. The socks4 and socks5 types get a SocksSharp ProxyClientHandler,
 * any other enabled type gets an HttpClientHandler with a WebProxy, and disabled or missing
 * settings get a plain HttpClientHandler. Every client returned has a 30-second timeout.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using SocksSharp;
using SocksSharp.Proxy;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Shared;

namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Bussiness
{
    public class ProxyHttpClientFactory
    {
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(ProxyHttpClientFactory));
        private static readonly string _typeName   = typeof(ProxyHttpClientFactory).Name;

        /// <summary>
        /// Get an instance of <see cref="HttpClient"/> with setting External Proxy.
        /// </summary>
        /// <returns>HttpClient configured for TMCM proxy settings</returns>
        public static HttpClient Create()
        {
            _logger.DebugFormat(">>> Enter: {0}.{1}", _typeName, System.Reflection.MethodBase.GetCurrentMethod().Name);

            HttpMessageHandler handler = null;

            // Settings are read on each call, so each new client reflects the current proxy
            // configuration.
            TMCMExternalProxySettings proxySettings = Config.ExternalProxySettings;

            _logger.DebugFormat("___{0}.{1}___: isEnable = {2}"              , _typeName, System.Reflection.MethodBase.GetCurrentMethod().Name , proxySettings?.isEnable);
            _logger.DebugFormat("___{0}.{1}___: server = {2}"               , _typeName, System.Reflection.MethodBase.GetCurrentMethod().Name , proxySettings?.server);
            _logger.DebugFormat("___{0}.{1}___: port = {2}"                 , _typeName, System.Reflection.MethodBase.GetCurrentMethod().Name , proxySettings?.port);
            _logger.DebugFormat("___{0}.{1}___: type = {2}"                 , _typeName, System.Reflection.MethodBase.GetCurrentMethod().Name , proxySettings?.type);
            _logger.DebugFormat("___{0}.{1}___: account = {2}"              , _typeName, System.Reflection.MethodBase.GetCurrentMethod().Name , proxySettings?.account);
            // Only the password length is logged, not the password.
            _logger.DebugFormat("___{0}.{1}___: password.length = {2}"      , _typeName, System.Reflection.MethodBase.GetCurrentMethod().Name , proxySettings?.password?.Length);

            if (proxySettings != null && proxySettings.isEnable)
            {
                // This comparison is exact and case-sensitive, while GetSocksProxyClientHandler
                // lowercases the type. A value such as "SOCKS5" therefore takes the WebProxy
                // branch.
                if (proxySettings.type == "socks4" || proxySettings.type == "socks5")
                {
                    handler = GetSocksProxyClientHandler(proxySettings);
                }
                else
                {
                    handler = GetProxyClientHandler(proxySettings);
                }
            }
            else
            {
                handler = new HttpClientHandler();
            }

            _logger.DebugFormat("<<< Leave: {0}.{1}", _typeName, System.Reflection.MethodBase.GetCurrentMethod().Name);

            // The handler is passed to HttpClient's constructor, so disposing the returned client
            // also disposes the handler.
            return new HttpClient(handler)
            {
                Timeout = TimeSpan.FromSeconds(30)
            };
        }

        private static HttpMessageHandler GetSocksProxyClientHandler(TMCMExternalProxySettings settings)
        {
            // Connect and read/write timeouts are both set to 60000 on the SOCKS connection,
            // separate from the 30-second Timeout that Create sets on the HttpClient.
            var proxySettings = new ProxySettings
            {
                Host = settings.server,
                Port = settings.port,

                ConnectTimeout = 60000,
                ReadWriteTimeOut = 60000,
            };

            switch (settings.type.ToLower())
            {
                case "socks4":
                    // No credentials are attached for socks4, even when an account is configured.
                    return new ProxyClientHandler<Socks4>(proxySettings)
                    {
                        ServerCertificateCustomValidationCallback = new RemoteCertificateValidationCallback((sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None)
                    };
                case "socks5":
                    // Credentials are added only for a non-blank account, and a null password is
                    // sent as an empty string.
                    if (!string.IsNullOrWhiteSpace(settings.account))
                    {
                        proxySettings.Credentials = new NetworkCredential(settings.account, settings.password ?? string.Empty);
                    }

                    return new ProxyClientHandler<Socks5>(proxySettings)
                    {
                        ServerCertificateCustomValidationCallback = new RemoteCertificateValidationCallback((sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None)
                    };
            }

            // Reached only when the lowercased type is neither socks4 nor socks5; Create filters
            // the type before calling, so it does not reach this line.
            throw new ArgumentOutOfRangeException("settings");
        }

        private static HttpMessageHandler GetProxyClientHandler(TMCMExternalProxySettings settings)
        {
            // The host and port become the proxy address, and credentials are attached below under
            // the same non-blank account rule as SOCKS5.
            var proxy = new WebProxy(settings.server, settings.port);

            if (!string.IsNullOrWhiteSpace(settings.account))
            {
                proxy.Credentials = new NetworkCredential(settings.account, settings.password ?? string.Empty);
            }

            return new HttpClientHandler()
            {
                Proxy = proxy
            };
        }
    }
}
