/*
 * Sends GET and POST requests to a server and parses JSON replies, optionally through an HTTP or
 * SOCKS5 proxy, and protects payloads with an AES-GCM session key. Before the first encrypted
 * request, SetupKey fetches the server certificate, sends a fresh key, IV and random nonce under
 * the certificate's RSA key, and accepts the key only if the server returns the nonce encrypted
 * with it. RequestUri and PostUri then attach identity headers, send the call, parse a
 * ServerResponce, replace Token when the server sends a new one, and decrypt and inflate Value.
 * The key, token and identity fields live on the instance and feed every request it makes.
 */
using System.Management;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace CydaNia.VELNENORServer
{
    using System;
    using System.Net;
    using System.IO;
    using System.IO.Compression;
    using System.Net.Sockets;
    using Microsoft.Win32;

    public class VELNENORClient
    {
        /// <summary>
        /// AES-GCM session key; null until SetupKey succeeds, and an encrypted request made while
        /// it is null runs SetupKey first.
        /// </summary>
        public CydaNia.Cryptography.AES.AesGcmKey commKey { get; set; }
        /// <summary>
        /// Tag taken from the key-setup reply, stored together with commKey once the nonce check
        /// passes.
        /// </summary>
        public byte[] tag { get; set; }
        /// <summary>
        /// Sent as the CommVersion header whenever it is not empty.
        /// </summary>
        public string Version { get; set; } // ServerCommVersion or ServerCommKeyVersion
        /// <summary>
        /// Sent as the Token header; RenewTokenFromServer overwrites it with the decrypted token
        /// when a successful encrypted reply carries one.
        /// </summary>
        public string Token { get; set; }
        public string DeviceID { get; set; }
        public string InstanceID { get; set; }
        /// <summary>
        /// Zero means the applicationIndex header is left off.
        /// </summary>
        public int ApplicationIndex { get; set; }
        /// <summary>
        /// Default compression flag for the public RequestUri and PostUri calls; on posts it only
        /// takes effect for payloads above 2048 bytes.
        /// </summary>
        public Boolean Compression { get; set; }
        /// <summary>
        /// Base URL; GetCert and SetupKey append cert and comm to it, adding a slash only when it
        /// lacks a trailing one.
        /// </summary>
        public Uri ServerAddress { get; set; }
        /// <summary>
        /// Server certificate whose RSA public key encrypts the key-setup request; GetCert fetches
        /// it on first need.
        /// </summary>
        public X509Certificate2 cert { get; set; }
        public Types.ProxyType proxyType { get; set; } 
        /// <summary>
        /// With proxyPort this forms the proxy address: the Http branch puts both into a URL, the
        /// Socks5 branch resolves the name and parses the port with int.Parse.
        /// </summary>
        public string proxyServer { get; set; }
        public string proxyPort { get; set; }
        /// <summary>
        /// When true, the Http proxy gets proxyUser and proxyPassword as credentials; the Socks5
        /// branch passes them in either case.
        /// </summary>
        public bool proxyNeedAuth { get; set; }
        public string proxyUser { get; set; }
        public string proxyPassword { get; set; }
        private bool requiresPortFixup { get; set; }
        /// <summary>
        /// Applied as HttpWebRequest.Timeout before each request is sent.
        /// </summary>
        public int local_timeout { get; set; } //in milliseconds
        
        /// <summary>
        /// Sent as CommKeyVersion in the key-setup request.
        /// </summary>
        private readonly string COMM_VERSION = "1.0";

       public VELNENORClient()
        {
            // Reads the timeout from the registry, keeping 300 000 ms when no usable value is
            // found.
            this.local_timeout = GetLocalTimeout(); // in milliseconds, if local_timeout is not specified;
        }

        /// <summary>
        /// Uses the shared fastJSON instance; the result is whatever fastJSON builds for T from the
        /// text.
        /// </summary>
        public static T ConvertFromJson<T>(String json)
        {
            var response = fastJSON.JSON.Instance.ToObject<T>(json);

            return response;
        }

        public static string ConvertToJson(object obj)
        {
            var jsonData = fastJSON.JSON.Instance.ToJSON(obj);

            return jsonData;
        }



        /// <summary>
        /// Plain GET of the base address with neither compression nor encryption, so it never
        /// starts key setup; null means no usable reply.
        /// </summary>
        public Types.ServerResponce ServerAvaliable()
        {
            return RequestUri(ServerAddress, false, false);
        }

        /// <summary>
        /// Encrypted GET; Compression only adds the Compression header, since a GET sends no body.
        /// </summary>
        public Types.ServerResponce RequestUri(Uri path)
        {
            return RequestUri(path, Compression, true);
        }

        /// <summary>
        /// Same GET without key setup or decryption of Value.
        /// </summary>
        public Types.ServerResponce RequestUriWithoutEncryption(Uri path)
        {
            return RequestUri(path, Compression, false);
        }

        /// <summary>
        /// Returns the parsed reply, or null when key setup fails, no HttpWebRequest is created, no
        /// reply is parsed or a WebException occurs; other exceptions, such as socket errors from
        /// the SOCKS5 path, reach the caller.
        /// </summary>
        private Types.ServerResponce RequestUri(Uri path, bool compressData, bool encrypt)
        {
            var strMethodName = String.Format("[VELNENORClient::RequestUri({0})]", path);
            MATrace.WriteLine(MATrace.LogLevel.Engineering, String.Format("{0} >>> proxyType={1}, requestTimeout={2} ms", strMethodName,  proxyType, local_timeout));

            // The session key has to exist before the request is built, so a missing key is
            // negotiated here and a failed negotiation ends the call with null.
            if (encrypt)
            {
                if (commKey == null)
                {
                    if (!SetupKey())
                    {
                        return null;
                    }
                }
            }

            // A request type other than HttpWebRequest makes the cast yield null, and the method
            // falls through to return null.
            HttpWebRequest request = WebRequest.Create(path) as HttpWebRequest;
            if (request != null)
            {
                // Identity headers are added only when set, so an unconfigured client sends none
                // of them.
                if (Token != null)
                {
                    request.Headers.Add("Token", Token);
                }
                if (DeviceID != null)
                {
                    request.Headers.Add("DeviceID", DeviceID);
                }
                if (InstanceID != null)
                {
                    request.Headers.Add("InstanceID", InstanceID);
                }
                if (ApplicationIndex != 0)
                {
                    request.Headers.Add("applicationIndex", ApplicationIndex.ToString());
                }
                if (!String.IsNullOrEmpty(Version))
                {
                    request.Headers.Add("CommVersion", Version);
                }
                // The header carries the text True; it is left off rather than sent as False.
                if (compressData)
                {
                    request.Headers.Add("Compression", compressData.ToString());
                }
                
                try
                { 
                    // local timeout 
                    request.Timeout = local_timeout;

                    // ***** Real Request/Response ***** //
                    Types.ServerResponce rtv = null;
                    // Each branch leaves rtv null when no reply is parsed.
                    switch (proxyType)
                    {
                        case Types.ProxyType.None:
                            using (var response = request.GetResponse() as HttpWebResponse)
                            {
                                if (response != null)
                                {
                                    var reader = new StreamReader(response.GetResponseStream());
                                    rtv = ConvertFromJson<Types.ServerResponce>(reader.ReadToEnd());
                                }
                            }
                            break;
                        case Types.ProxyType.Http:
                            // Routes the same request through a WebProxy built from proxyServer
                            // and proxyPort.
                            var proxyAddress = String.Format(@"http://{0}:{1}", proxyServer, proxyPort);
                            var proxyUri = new Uri(proxyAddress);
                            System.Net.WebProxy proxy = new System.Net.WebProxy();
                            proxy.Address = proxyUri;
                            if (this.proxyNeedAuth)
                                proxy.Credentials = new NetworkCredential(this.proxyUser, this.proxyPassword);
                            request.Proxy = proxy;
                            using (var response = request.GetResponse() as HttpWebResponse)
                            {
                                if (response != null)
                                {
                                    var reader = new StreamReader(response.GetResponseStream());
                                    rtv = ConvertFromJson<Types.ServerResponce>(reader.ReadToEnd());
                                }
                            }
                            break;
                        case Types.ProxyType.Socks5:
                            // SOCKS5 bypasses HttpWebRequest: the request is written by hand and
                            // the raw HTTP reply comes back as text, whose body starts four
                            // characters past the first blank line; with no blank line rtv stays
                            // null.
                            var strRtv = Socks5TunnelHandshake(request, path, "GET", null);
                            if (strRtv.IndexOf("\r\n\r\n") != -1)
                                rtv = ConvertFromJson<Types.ServerResponce>(strRtv.Substring(strRtv.IndexOf("\r\n\r\n") + 4));
                            break;
                    }

                    if (rtv != null)
                    {
                        MATrace.WriteLine(MATrace.LogLevel.Engineering, String.Format("{0}  return from server with value", strMethodName));
                        // The server rejected the session key: a new one is negotiated and the
                        // same call repeated recursively, and if negotiation fails the rejection
                        // itself is returned.
                        if (rtv.Result == Types.ServerResponceResult.InvalidCommKey)
                        {
                            MATrace.WriteLine(MATrace.LogLevel.Engineering, String.Format("{0} need to re-send a comm key", strMethodName));
                            //re-send
                            if (SetupKey())
                            {
                                MATrace.WriteLine(MATrace.LogLevel.Engineering, String.Format("{0} commKey is ready. Re-send RequestUri", strMethodName));
                                return RequestUri(path, compressData, encrypt);
                            }
                            else
                            {
                                MATrace.WriteLine(MATrace.LogLevel.Engineering, String.Format("{0} Fail to re-send a comm key!", strMethodName));
                                return rtv;
                            }
                        }
                        // Unencrypted calls and replies with an empty Value skip token and
                        // decryption handling and reach the return below.
                        if (!string.IsNullOrEmpty(rtv.Value))
                        {
                            if (encrypt)
                            {
                                // A new token is adopted whether or not Value is encrypted, before
                                // Value is touched.
                                if (IsServerReturnNewToken(rtv))
                                {
                                    RenewTokenFromServer(rtv);
                                }

                                if (rtv.Encrypted)
                                {
                                    // Value and Tag are base64 and the plaintext is UTF-16 text,
                                    // deflated first when DecompLen is positive; for example
                                    // DecompLen 5000 inflates into a 5000-byte buffer that decodes
                                    // to 2500 characters.
                                    var encData = Convert.FromBase64String(rtv.Value);
                                    var decData = Cryptography.Cryptography.AesGcmDecrypt(commKey, encData, Convert.FromBase64String(rtv.Tag));

                                    rtv.Value = Encoding.Unicode.GetString(rtv.DecompLen > 0 ? DeCompress(rtv.DecompLen, decData) : decData);
                                }
                                return rtv;
                            }
                        }
                        MATrace.WriteLine(MATrace.LogLevel.Engineering, String.Format("{0}  return from server WITHOUT rtv.Value", strMethodName));
                        return rtv;
                    }
                    else MATrace.WriteLine(MATrace.LogLevel.Engineering, String.Format("{0}  return from server WITHOUT rtv", strMethodName));
                    
                }
                catch (WebException webEx)
                {
                   
                    // Network failures and HTTP error statuses end here, and the method returns
                    // null.
                    MATrace.WriteLine(MATrace.LogLevel.Engineering, String.Format("{0} Exception: {1}", strMethodName, webEx.ToString()));
                }
            }

            return null;
        }

        /// <summary>
        /// Encrypted POST that follows the Compression setting.
        /// </summary>
        public Types.ServerResponce PostUri(Uri path, string jsonData)
        {
            return PostUri(path, Compression, jsonData, true);
        }

        /// <summary>
        /// Returns results as RequestUri does, except that InvalidCommKey is only logged and the
        /// reply returned without a new key.
        /// </summary>
        private Types.ServerResponce PostUri(Uri path, bool compressData, string jsonData, bool encrypt)
        {
            var strMethodName = String.Format("[VELNENORClient::PostUri({0})]", path);
            MATrace.WriteLine(MATrace.LogLevel.Engineering, String.Format("{0} >>> proxyType={1}, requestTimeout={2} ms", strMethodName, proxyType, local_timeout));

            if (encrypt)
            {
                if (commKey == null)
                {
                    if (!SetupKey())
                    {
                        return null;
                    }
                }
            }

            // A request type other than HttpWebRequest returns null at once.
            HttpWebRequest request = WebRequest.Create(path) as HttpWebRequest;
            if (request == null)
            {
                return null;
            }
            if (Token != null)
            {
                request.Headers.Add("Token", Token);
            }
            if (DeviceID != null)
            {
                request.Headers.Add("DeviceID", DeviceID);
            }
            if (InstanceID != null)
            {
                request.Headers.Add("InstanceID", InstanceID);
            }
            if (ApplicationIndex != 0)
            {
                request.Headers.Add("applicationIndex", ApplicationIndex.ToString());
            }
            if (!String.IsNullOrEmpty(Version))
            {
                request.Headers.Add("CommVersion", Version);
            }
            if (compressData)
            {
                request.Headers.Add("Compression", compressData.ToString());
            }
                
            request.Method = Types.ConnectionMethod.POST.ToString();

            #region JSON Serialization Process
            Types.ClientRequest request4Serial = new Types.ClientRequest();

            // Example: a 1500-character jsonData becomes 3000 UTF-16 bytes, above 2048, so with
            // compression on decompLen is 3000 and the deflated bytes are encrypted; a
            // 1000-character payload of 2000 bytes goes uncompressed with decompLen 0.
            if (encrypt)
            {
                Byte[] jsonByteData = System.Text.Encoding.Unicode.GetBytes(jsonData);
                request4Serial.decompLen = 0;
                if (compressData && jsonByteData.Length > 2048)
                {
                    request4Serial.decompLen = jsonByteData.Length;
                    jsonByteData = Compress(jsonByteData);
                }

                // The returned collection is read by its Output and Tag keys below.
                var encryptedData = Cryptography.Cryptography.AesGcmEncrypt(commKey, jsonByteData);
                
                request4Serial.jsonRequest = Convert.ToBase64String(encryptedData["Output"]);

                // tag is xored with dataIv/nonce then base64 encode.
                // xor with current value of the initial counter field(IV), Then after calling ProcessBlock, IV will be incremented by 1
                for (int i = 0; i < 16; i++)
                {
                    // Only the first 16 bytes are mixed, so Tag and commKey.IV must each hold at
                    // least 16.
                    encryptedData["Tag"][i] ^= commKey.IV[i];
                }

                request4Serial.tag = Convert.ToBase64String(encryptedData["Tag"]);
            }
            else
            {
                // Unencrypted posts, as SetupKey sends them, carry jsonData verbatim with
                // decompLen 0 and tag unset.
                request4Serial.jsonRequest = jsonData;
            }
            // The whole envelope is sent as UTF-16, two bytes per character, and ContentLength is
            // set to that byte count.
            String jsonRequest = ConvertToJson(request4Serial);
            Byte[] buffer = System.Text.Encoding.Unicode.GetBytes(jsonRequest);
            request.ContentLength = buffer.Length;
            #endregion

            try
            {
                request.Timeout = local_timeout;

                // ***** Real Request/Response ***** //
                Types.ServerResponce rtv = null;
                switch (proxyType)
                {
                    case Types.ProxyType.None:
                        // The body has to be written and its stream closed before GetResponse is
                        // called.
                        using (var stream = request.GetRequestStream()) // connect to server and send data (waiting for remote device to respond)
                        {
                            stream.Write(buffer, 0, buffer.Length);
                        }

                        using (var response = request.GetResponse() as HttpWebResponse)
                        {
                            if (response != null)
                            {
                                var reader = new StreamReader(response.GetResponseStream());
                                rtv = ConvertFromJson<Types.ServerResponce>(reader.ReadToEnd());
                            }
                        }
                        break;
                    case Types.ProxyType.Http:
                        var proxyAddress = String.Format(@"http://{0}:{1}", proxyServer, proxyPort);
                        var proxyUri = new Uri(proxyAddress);
                        System.Net.WebProxy proxy = new System.Net.WebProxy();
                        proxy.Address = proxyUri;
                        if (this.proxyNeedAuth)
                            proxy.Credentials = new NetworkCredential(this.proxyUser, this.proxyPassword);
                        request.Proxy = proxy;
                        using (var stream = request.GetRequestStream()) // connect to server and send data (waiting for remote device to respond)
                        {
                            stream.Write(buffer, 0, buffer.Length);
                        }

                        using (var response = request.GetResponse() as HttpWebResponse)
                        {
                            if (response != null)
                            {
                                var reader = new StreamReader(response.GetResponseStream());
                                rtv = ConvertFromJson<Types.ServerResponce>(reader.ReadToEnd());
                            }
                        }                        
                        break;
                    case Types.ProxyType.Socks5:
                        // For SOCKS5 the prepared body bytes go into the hand-built POST instead
                        // of a request stream.
                        var strRtv = Socks5TunnelHandshake(request, path, "POST", buffer);
                        if (strRtv.IndexOf("\r\n\r\n") != -1)
                            rtv = ConvertFromJson<Types.ServerResponce>(strRtv.Substring(strRtv.IndexOf("\r\n\r\n") + 4));
                        break;
                }

                if (rtv == null)
                {
                    MATrace.WriteLine(MATrace.LogLevel.Engineering, String.Format("{0} return from server WITHOUT rtv", strMethodName));
                    return null;
                }

                // Unlike RequestUri, no new key is negotiated here; the reply is still processed
                // below.
                if (rtv.Result == Types.ServerResponceResult.InvalidCommKey)
                {
                    MATrace.WriteLine(MATrace.LogLevel.Engineering, String.Format("{0} need to re-send a comm key!!!!", strMethodName));
                }

                if (!string.IsNullOrEmpty(rtv.Value))
                {
                    if (encrypt)
                    {
                        MATrace.WriteLine(MATrace.LogLevel.Engineering, String.Format("{0} return from server with value", strMethodName));
                        
                        if (IsServerReturnNewToken(rtv))
                        {
                            RenewTokenFromServer(rtv);
                        }

                        if (rtv.Encrypted)
                        {
                            var encData = Convert.FromBase64String(rtv.Value);
                            var decData = Cryptography.Cryptography.AesGcmDecrypt(commKey, encData, Convert.FromBase64String(rtv.Tag));

                            rtv.Value = Encoding.Unicode.GetString(rtv.DecompLen > 0 ? DeCompress(rtv.DecompLen, decData) : decData);
                        }
                        return rtv;
                    }
                }
                else MATrace.WriteLine(MATrace.LogLevel.Engineering, String.Format("{0} return from server WITHOUT rtv.Value", strMethodName));

                if (!encrypt)
                    MATrace.WriteLine(MATrace.LogLevel.Engineering, String.Format("{0} return from server with encrypt=false", strMethodName));
                return rtv;
            }
            catch (WebException webEx)
            {
                // Returns null after logging; any error response body is read and disposed first.
                MATrace.WriteLine(MATrace.LogLevel.Engineering, String.Format("{0} exception: {1}", strMethodName, webEx.ToString()));

                using (var tmp = webEx.Response)
                {
                    if (tmp != null)
                    {
                        using (var respStream = tmp.GetResponseStream())
                        {
                            var respReader = new StreamReader(respStream);

                            var errorMsg = respReader.ReadToEnd();
                        }
                    }
                }
                
                return null;
            }
        }

        /// <summary>
        /// Sends one HTTP/1.1 request through a SOCKS5 proxy on a raw socket and returns the reply
        /// as ASCII text; only GET and POST send anything, and exceptions are rethrown after the
        /// socket is closed.
        /// </summary>
        private String Socks5TunnelHandshake(HttpWebRequest request, Uri path, string requestMethod, Byte[] contentByteData)
        {
            string codeResult = string.Empty;
            Org.Mentalis.Network.ProxySocket.ProxySocket s = null;
            try
            {
                // set the socks server
                var ipAdds = Dns.GetHostAddresses(proxyServer);
                // Only the first address DNS returns for the proxy is used, and its family sets
                // the socket family.
                s = new Org.Mentalis.Network.ProxySocket.ProxySocket(ipAdds[0].AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                // proxyPort must parse as an integer, or int.Parse throws.
                s.ProxyEndPoint = new System.Net.IPEndPoint(ipAdds[0], int.Parse(proxyPort));
                s.ProxyUser = proxyUser;
                s.ProxyPass = proxyPassword;
                s.ProxyType = Org.Mentalis.Network.ProxySocket.ProxyTypes.Socks5;

                // set the remote server
                var ipAdds2 = Dns.GetHostAddresses(path.Host);
                // The target is likewise the first resolved address of the host, with the URI's
                // port, which Uri fills with the scheme default when none is given.
                var ipEnd = new IPEndPoint(ipAdds2[0], path.Port);

                // connect to the remote server
                s.Connect(ipEnd);
                // IPv6 literals are wrapped in brackets for the Host header.
                var remote = ipAdds2[0].AddressFamily == AddressFamily.InterNetworkV6 ? String.Format("[{0}]", ipAdds2[0].ToString()) : ipAdds2[0].ToString();
                if (requestMethod.Equals("GET"))
                {
                    // request.Headers renders as header lines followed by the blank line that ends
                    // the request head, so nothing more is appended.
                    var msg = String.Format("{0} {1} HTTP/1.1\r\nHost: {2}:{3}\r\n{4}",
                    						requestMethod,
                    						path.PathAndQuery,
                    						remote,
                    						path.Port,
                    						request.Headers); 
    
                    s.Send(Encoding.ASCII.GetBytes(msg));
                }
                else if (requestMethod.Equals("POST"))
                {
                    // Content-Length counts bytes of the UTF-16 body, not characters.
                    var header = String.Format("{0} {1} HTTP/1.1\r\nHost: {2}:{3}\r\nContent-Length: {4}\r\nExpect: 100-continue\r\n{5}",
                                        requestMethod,
                                        path.PathAndQuery,
                                        remote,
                                        path.Port,
                                        contentByteData.Length,
                                        request.Headers); 
                    // The header is ASCII, one byte per character, so header.Length bytes of
                    // header are placed before the body in a single buffer.
                    var bMsg = new Byte[header.Length + contentByteData.Length];
                    var bytesHeader = Encoding.ASCII.GetBytes(header);
                    Array.Copy(bytesHeader, 0, bMsg, 0, header.Length);
                    Array.Copy(contentByteData, 0, bMsg, header.Length, contentByteData.Length);

                    s.Send(bMsg);  
                }
                
                // Reading stops when a read returns 0, when a short read leaves text ending in a
                // closing brace, or after 50 further reads following short reads.
                string resultRS = string.Empty;
                int received = 0;
                int waitLoopCount = 1;
                int divided_by = 5;
                int waitTimeInMS = 200;
                byte[] buffer = new byte[1024];
                received = s.Receive(buffer); //Blocking mode
                while (received > 0)
                {
                    resultRS = resultRS + Encoding.ASCII.GetString(buffer, 0, received);
                    // A full 1024-byte buffer suggests more data, so the next read follows at once
                    // without counting toward the 50.
                    if (received == 1024)
                    {
                        received = s.Receive(buffer);
                        continue;
                    }
                    else if (!resultRS.Substring(resultRS.Length - 1, 1).Equals("}"))
                    {
                        if (waitLoopCount <= 50)
                        {
                            // Sleeps 200 ms when the counter is 5, 10 and so on up to 50: at most
                            // ten pauses, 2 seconds in all.
                            if (waitLoopCount > 1 && waitLoopCount % divided_by == 0)
                            {
                                System.Threading.Thread.Sleep(waitTimeInMS);
                            }
                            received = s.Receive(buffer);
                            waitLoopCount++;
                            continue;
                        }
                        else
                        {
                            received = 0;
                        }
                    }
                    // Reached when the text ends in a closing brace, taken as the end of the JSON
                    // body, or when the retry limit set received to 0.
                    received = 0;
                }
                codeResult = resultRS;
            }
            catch (Exception exp)
            {
                throw exp;
            }
            finally
            {
                // The socket is closed on success and on failure alike.
                if (s != null)
                    s.Close();
            }

            return codeResult;
        }

        /// <summary>
        /// True only for a Success reply that carries both Token and TokenTag.
        /// </summary>
        private bool IsServerReturnNewToken(Types.ServerResponce response)
        {
            if (response.Result == Types.ServerResponceResult.Success
                && !string.IsNullOrEmpty(response.Token)
                && !string.IsNullOrEmpty(response.TokenTag))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Token and TokenTag are base64; decryption uses commKey, and the UTF-16 result becomes
        /// the Token header on later requests.
        /// </summary>
        private void RenewTokenFromServer(Types.ServerResponce response)
        {
            if (!string.IsNullOrEmpty(response.Token)
                && !string.IsNullOrEmpty(response.TokenTag))
            {
                var encryptedToken = Convert.FromBase64String(response.Token);
                var decryptedTokenData = Cryptography.Cryptography.AesGcmDecrypt(commKey, encryptedToken, Convert.FromBase64String(response.TokenTag));
                Token = Encoding.Unicode.GetString(decryptedTokenData);
            }
        }

        /// <summary>
        /// Fetches the certificate with an unencrypted GET of the base address plus cert; returns
        /// false on no reply or a non-Success result, otherwise builds the certificate from the
        /// base64 Value and stores it in cert.
        /// </summary>
        internal bool GetCert()
        {
            MATrace.WriteLine(MATrace.LogLevel.Engineering, String.Format("[VELNENORClient::GetCert] >>>"));
            Uri path = null;
            if (this.ServerAddress.ToString().EndsWith("/"))
            {
                path = new Uri(this.ServerAddress.ToString() + "cert");
            }
            else
            {
                path = new Uri(this.ServerAddress.ToString() + "/cert");
            }

            var rtv = RequestUri(path, false, false);
            if (rtv == null || rtv.Result != Types.ServerResponceResult.Success)
            {
                MATrace.WriteLine(MATrace.LogLevel.Engineering, String.Format("[VELNENORClient::GetCert] Fail to get Cert from server"));
                return false;
            }
            else
            {
                var resultCertificate = Convert.FromBase64String(rtv.Value);
                var resultCert = new X509Certificate2(resultCertificate);
                cert = resultCert;
                MATrace.WriteLine(MATrace.LogLevel.Engineering, String.Format("[VELNENORClient::GetCert] Success to get Cert from server"));
                return true;
            }
        }

        private Byte[] X509Encrypt(Byte[] data, X509Certificate2 cert)
        {
            // Encrypts with the certificate's RSA public key and OAEP padding, so data must fit
            // the key's OAEP size limit; the cast requires the key to be an
            // RSACryptoServiceProvider.
            var rsa = (System.Security.Cryptography.RSACryptoServiceProvider)cert.PublicKey.Key;
            return rsa.Encrypt(data, true);
        }

        /// <summary>
        /// Negotiates a fresh AES-256-GCM session key; commKey and tag change only after every step
        /// succeeds, otherwise false is returned and the previous key stays.
        /// </summary>
        internal bool SetupKey()
        {
            String strCommKeyPath;
            if (this.ServerAddress.ToString().EndsWith("/"))
            {
                strCommKeyPath = this.ServerAddress.ToString() + "comm";
            }
            else
            {
                strCommKeyPath = this.ServerAddress.ToString() + "/comm";
            }

            MATrace.WriteLine(MATrace.LogLevel.Engineering, String.Format("[VELNENORClient::SetupKey] >>>"));

            Cryptography.TMFIPS.SetupThread();
            MATrace.WriteLine(MATrace.LogLevel.Engineering, String.Format("[VELNENORClient::SetupKey] after TMFIPS.SetupThread()"));
            Uri path = new Uri(strCommKeyPath + "?encryptionKey"); // uri/comm
            CydaNia.Cryptography.AES.AesGcmKey key = new CydaNia.Cryptography.AES.AesGcmKey(CydaNia.Cryptography.AES_KEY_SIZE.Aes_256 );
            // The 16 random bytes are the proof value: the server must send them back encrypted
            // under the new key.
            Byte[] nonce = Cryptography.Cryptography.Random(16);

            // The certificate is fetched only once; later key setups reuse it.
            if (cert == null)
            {
                if (!GetCert()) return false;
            }
           
            Types.CommKeyRequest keyRequest = new Types.CommKeyRequest { 
                                                                CommKeyType = "AES_GCM", 
                                                                CommKeyVersion = COMM_VERSION,  
                                                                KnownValue = Convert.ToBase64String(nonce),
                                                                KeyingBytes = Convert.ToBase64String(key.Key),
                                                                IVBytes = Convert.ToBase64String(key.IV)
                                                            };

            String jsonData =  ConvertToJson(keyRequest);
            
            // The JSON is ASCII-encoded, RSA-encrypted and base64-encoded, then posted as a plain
            // jsonRequest, because no session key exists yet.
            var encData = Convert.ToBase64String(X509Encrypt(Encoding.ASCII.GetBytes(jsonData), (X509Certificate2)cert));

            // Posting with encrypt false keeps PostUri from calling back into SetupKey while
            // commKey is still null.
            var result = PostUri(path, false /*compress!*/, encData, false /*encrypt!*/);
            if (result == null)
            {
                MATrace.WriteLine(MATrace.LogLevel.Engineering, String.Format("[VELNENORClient::SetupKey] Fail to set comm key. server returns NULL"));
                return false;
            }

            if (result.Result != Types.ServerResponceResult.Success)
            {
                MATrace.WriteLine(MATrace.LogLevel.Engineering, String.Format("[VELNENORClient::SetupKey] Fail to set comm key. server returns responce.error = {0}, responce.Value={1}"
                                                                                        , result.Result
                                                                                        , string.IsNullOrEmpty(result.Value) ? string.Empty : result.Value));
                return false;
            }

            // Value holds ciphertext followed by a 16-byte tag: for a 32-byte Value, bytes 16 to
            // 31 become the tag and the first 16 the ciphertext.
            var encryptedTag = Convert.FromBase64String(result.Value);
            var tmpTag = new Byte[16];
            Array.Copy(encryptedTag, encryptedTag.Length - 16, tmpTag, 0, 16);
            Array.Resize(ref encryptedTag, encryptedTag.Length - 16);
            var decData = Cryptography.Cryptography.AesGcmDecrypt(key, encryptedTag, tmpTag);
            // Each decrypted byte must match the nonce before the key is accepted.
            for(int i = 0; i < decData.Length; i++)
            {
                if (decData[i] != nonce[i])
                {
                    return false;
                }
            }
            commKey = key;
            tag = tmpTag;
            MATrace.WriteLine(MATrace.LogLevel.Engineering, String.Format("[VELNENORClient::SetupKey] Success to set comm key."));
            return true;
        }

        /// <summary>
        /// Public entry for negotiating the key ahead of the first encrypted request.
        /// </summary>
        public bool SetupCommEncryption()
        {
            return SetupKey();
        }

        /// <summary>
        /// Raw deflate; the stream leaves output open and must be closed before ToArray so its
        /// final block is flushed.
        /// </summary>
        public static Byte[] Compress(byte[] dataToBeCompressed)
        {
            using (MemoryStream output = new MemoryStream())
            {
                DeflateStream comStream = new DeflateStream(output, CompressionMode.Compress, true);
                comStream.Write(dataToBeCompressed, 0, dataToBeCompressed.Length);
                comStream.Close();

                return output.ToArray();
            }
        }

        /// <summary>
        /// Inflates into a buffer of the stated length with one Read call, then trims the array to
        /// the count that Read returned.
        /// </summary>
        public static Byte[] DeCompress(int decompressedLen, byte[] dataToBeDecompressed)
        {
            using (MemoryStream input = new MemoryStream(dataToBeDecompressed))
            {
                byte[] decompressData = new Byte[decompressedLen];

                DeflateStream decompStream = new DeflateStream(input, CompressionMode.Decompress, true);
                int actualDecompLen = decompStream.Read(decompressData, 0, decompressData.Length);
                decompStream.Close();
                Array.Resize(ref decompressData, actualDecompLen);
                return decompressData;
            }
        }

        /// <summary>
        /// Reads LocalTimeoutInMilliSeconds from HKLM; with no key the 300 000 ms default (five
        /// minutes) stays, and any failure reading or casting the value is logged and also keeps
        /// the default.
        /// </summary>
        private int GetLocalTimeout()
        {
            int rtv = 300 * 1000;
            try
            {
                RegistryKey softwareKey = Registry.LocalMachine.OpenSubKey("Software\\AlmeZo, Inc.\\VELNENORSettings");
                if (softwareKey != null)
                {
                    int regTimeout = (int)softwareKey.GetValue("LocalTimeoutInMilliSeconds", String.Empty);
                    rtv = regTimeout;
                }
            }
            catch (Exception e)
            {
                MATrace.WriteLine(MATrace.LogLevel.Engineering, "GetLocalTimeout() Exception => " + e.Message);
            }
            return rtv;
        }
    }
}
