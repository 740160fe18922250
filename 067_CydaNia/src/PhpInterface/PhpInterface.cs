/*
 * Wraps a VELNENORClient so that callers can sign in to the VELNENORService and fetch user, group
 * and device-encryption data as JSON strings. A Connect overload builds the service address, a
 * device ID and a fresh client with optional proxy settings. It then either gets a token and
 * checks that the user is an administrator, or takes a token it is given. Later query methods
 * reuse that client and the stored token, and most of them put their result into userResult and
 * return only a success flag. Connect must run first, because every query dereferences
 * velnenorClient and _serverAddress.
 */
using System;
using System.Net.Security;
using System.Collections;
using System.Collections.Generic;
using System.Management;
using System.Security.Cryptography;
using System.Web;
using System.Runtime.Serialization.Json;
using CydaNia.VELNENORServer;
using VELNENORServer = CydaNia.VELNENORServer; // the qualified names below start at VELNENORServer

using CydaNia;

namespace PhpInterface
{
    public partial class PhpInterface
    {
        public Boolean isTokenExpired = false;
        public Boolean isTokenInvalid = false;
		/// <summary>
		/// Replaced by a new instance on every Connect call, so any token or proxy settings held by
		/// the previous client are dropped at that point.
		/// </summary>
		public VELNENORClient velnenorClient = null;

        /// <summary>
        /// Credentials from the latest Connect; the token request sends them, and _password goes
        /// out as the Passcode field.
        /// </summary>
        private String _username;
        private String _password;

        private String _enterprise;
        private Uri _serverAddress;
        /// <summary>
        /// Holds either a GUID derived from the hardware, a random GUID, or a device ID handed in
        /// by the caller, depending on which Connect overload ran.
        /// </summary>
        private String _deviceID;

        /// <summary>
        /// Set by a successful token request or by the Connect overload that takes a token; most
        /// query methods refuse to call the server while it is null or empty.
        /// </summary>
        private String _token;
		
        /// <summary>
        /// get CPU id
        /// </summary>
        /// <returns></returns>
        public String GetCPUId()
        {
            // Stays empty when WMI returns no processor instances, so the caller then gets an
            // empty string.
            String strCPUID = String.Empty;
            String strTemp = String.Empty;
            ManagementClass mc = new ManagementClass("Win32_Processor");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                // Only the first processor instance is read; the check is always true there, and
                // the break ends the loop after that first read.
                if (strCPUID == String.Empty)
                {
                    //get the CPU id
                    strCPUID = mo.Properties["ProcessorId"].Value.ToString();
                    break;
                }
            }
            return strCPUID;
        }
		
        /// <summary>
        /// get mac address
        /// </summary>
        /// <returns></returns>
        public String GetMACAddress()
        {
            // The result is the first interface that is up and has a non-empty hardware address,
            // as uppercase hex with no separators (12 characters for an Ethernet adapter), or
            // empty if there is none.
            string macAddresses = "";

            foreach (System.Net.NetworkInformation.NetworkInterface nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up && nic.GetPhysicalAddress().ToString().Length != 0)
                {
                    macAddresses = nic.GetPhysicalAddress().ToString();
                    break;
                }
            }

            return macAddresses;
        }
        /// <summary>
        /// connect automatically    with username, password, serveraddress, enterprise, applicationid
        /// </summary>
        /// <param name="serverInfo"></param>
        /// <param name="authoriseInfo"></param>
        /// <returns></returns>
        public Boolean Connect(String[] serverInfo, String[] authoriseInfo, String[] proxyInfo)
        {
            int errorCode = 0;
            // serverInfo is read as [0] address, [1] username, [2] password, [3] enterprise, with
            // application index 15. authoriseInfo is read as [0] token and [1] device ID, so this
            // overload signs in without calling the server.
            return Connect(serverInfo[1], serverInfo[2], serverInfo[0], serverInfo[3], 15, authoriseInfo[0], authoriseInfo[1], proxyInfo, ref errorCode);
        }

        public Boolean Connect(String[] serverInfo, String[] authoriseInfo, String[] proxyInfo, ref int errorCode)
        {
            return Connect(serverInfo[1], serverInfo[2], serverInfo[0], serverInfo[3], 15, authoriseInfo[0], authoriseInfo[1], proxyInfo, ref errorCode);
        }

        public Boolean Connect(String[] serverInfo, String[] proxyInfo)
        {
            int errorCode = 0;
            // Same serverInfo layout as above, but with no token given, so this path requests a
            // token and checks permissions.
            return Connect(serverInfo[1], serverInfo[2], serverInfo[0], serverInfo[3], 15, proxyInfo, ref errorCode);
        }

        public Boolean Connect(String[] serverInfo, String[] proxyInfo, ref int errorCode)
        {
            return Connect(serverInfo[1], serverInfo[2], serverInfo[0], serverInfo[3], 15, proxyInfo, ref errorCode);
        }

        /// <summary>
        /// connect with username, password, url serveraddress, enterprise, applicationid
        /// </summary>
        public Boolean Connect(String username, String password, String ServerAddress, String enterprise)
        {
            int errorCode = 0;
            // Passing a null proxyInfo makes the target overload choose ProxyType.None.
            return Connect(username, password, ServerAddress, enterprise, 15, null, ref errorCode);
        }

        /// <summary>
        /// connect without proxy, get token and check user permission
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="ServerAddress"></param>
        /// <param name="applicaitonIndex"></param>
        /// <returns></returns>
        public Boolean Connect(String username, String password, String ServerAddress, String enterprise, int applicaitonIndex)
        {
            MATrace.WriteLine(MATrace.LogLevel.Engineering, string.Format("[VELNENOR_phpInterface] connect_01 with user={0}, ServerAddress={1}", username, ServerAddress));
			
            // The service path is appended to whatever the caller passes. Later requests use
            // rooted paths such as "/VELNENORService/token", so any path already present in
            // ServerAddress is replaced rather than kept.
            _serverAddress = new Uri(ServerAddress + "/VELNENORService");
            _username = username;
            _password = password;
            _enterprise = enterprise;

            Guid temGuid;
            try
            {
                // The Guid string constructor needs 32 hex digits for this form. For example, a
                // 16-digit ProcessorId plus a 12-digit MAC plus "0000" gives exactly 32 and
                // parses. Any other length or a non-hex character throws.
                temGuid = new Guid(GetCPUId() + GetMACAddress() + "0000");
            }
            catch
            {
                // If the hardware string does not parse as a GUID, a random one is used instead,
                // so the device ID then changes on every connect.
                temGuid = Guid.NewGuid();
            }

            _deviceID = Convert.ToString(temGuid);

            velnenorClient = new VELNENORClient();
            velnenorClient.ServerAddress = _serverAddress;
            velnenorClient.DeviceID = _deviceID;
            // Each connection gets its own new instance ID, even when the device ID is the same.
            velnenorClient.InstanceID = Guid.NewGuid().ToString();
            velnenorClient.ApplicationIndex = applicaitonIndex;
            velnenorClient.Compression = true;
            velnenorClient.proxyType = VELNENORServer.Types.ProxyType.None;
            int errorCode = 0;
            MATrace.WriteLine(MATrace.LogLevel.Engineering, string.Format("[VELNENOR_phpInterface] connect_01 with proxyType={0}", velnenorClient.proxyType));
            // The && short-circuits, so the permission check runs only after a token has been
            // stored on the client; errorCode receives ERROR_01 or ERROR_02 depending on which
            // step failed.
            return (GetToken(_username, _password, ref errorCode)) && (CheckUserPermission(_username, ref errorCode));
        }

        /// <summary>
        /// connect by given username,password,url,enterprise, appid and an already granted token
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="ServerAddress"></param>
        /// <param name="enterprise"></param>
        /// <param name="applicaitonIndex"></param>
        /// <param name="authoriseToken"></param>
        /// <param name="authoriseDeviceID"></param>
        /// <param name="proxyInfo"></param>
        /// <param name="errorCode"></param>
        /// <returns></returns>
        public Boolean Connect(String username, String password, String ServerAddress, String enterprise, int applicaitonIndex,                                                
                                               String authoriseToken, String authoriseDeviceID, String[] proxyInfo, ref int errorCode)
		{
            MATrace.WriteLine(MATrace.LogLevel.Engineering, string.Format("[VELNENOR_phpInterface] connect_02 with user={0}, ServerAddress = {1}, deviceID={2}", username, ServerAddress, authoriseDeviceID));
            // Unlike the overload that catches UriFormatException, this one lets a malformed
            // address throw to the caller.
            _serverAddress = new Uri(ServerAddress + "/VELNENORService");
            _username = username;
            _password = password;
            _enterprise = enterprise;
            _deviceID = authoriseDeviceID;
            // The caller's token is stored both here and on the client, so the query methods'
            // empty-token checks pass without any server call.
            _token = authoriseToken;

            velnenorClient = new VELNENORClient();
            velnenorClient.ServerAddress = _serverAddress;
            velnenorClient.DeviceID = _deviceID;
            velnenorClient.InstanceID = Guid.NewGuid().ToString();
            velnenorClient.ApplicationIndex = applicaitonIndex;
            velnenorClient.Token = authoriseToken;
            velnenorClient.Compression = true;
            // proxyInfo is read as [0] "1" to enable, [1] server, [2] port, [3] "1" when
            // authentication is needed, [4] user, [5] password, [6] type. When the proxy is
            // enabled, all seven entries must be present.
            if ((proxyInfo != null) && (proxyInfo.Length > 0) && (proxyInfo[0].Equals("1")))
            {
                // Both "socks5" and "sock5" select SOCKS5. A type that matches neither this nor
                // "http" leaves proxyType as the new client holds it, but the server and
                // credentials are still set.
                if (proxyInfo[6].Equals("socks5") || proxyInfo[6].Equals("sock5"))
                {
                    velnenorClient.proxyType = VELNENORServer.Types.ProxyType.Socks5;
                }
                else if (proxyInfo[6].Equals("http"))
                {
                    velnenorClient.proxyType = VELNENORServer.Types.ProxyType.Http;
                }
                velnenorClient.proxyServer = proxyInfo[1];
                velnenorClient.proxyPort = proxyInfo[2];
                // Only the exact string "1" turns proxy authentication on; any other value,
                // including "true", leaves it off.
                velnenorClient.proxyNeedAuth = proxyInfo[3].Equals("1");
                velnenorClient.proxyUser = proxyInfo[4];
                velnenorClient.proxyPassword = proxyInfo[5];
            }
            else
            {
                velnenorClient.proxyType = VELNENORServer.Types.ProxyType.None;
            }
            MATrace.WriteLine(MATrace.LogLevel.Engineering, string.Format("[VELNENOR_phpInterface] connect_02 with proxyType={0}", velnenorClient.proxyType));
            // Always reports success because nothing is sent to the server; whether the given
            // token works shows only on the first query.
            return true;
        }

        public Boolean Connect(String username, String password, String ServerAddress, String enterprise, int applicaitonIndex,
                                               String[] proxyInfo, ref int errorCode)
        {
            MATrace.WriteLine(MATrace.LogLevel.Engineering, string.Format("[VELNENOR_phpInterface] connect_03 with user={0}, ServerAddress = {1}", username, ServerAddress));
            try
            {
                // A malformed address is logged and turned into a false return before any client
                // state is touched, and errorCode is left unchanged.
                _serverAddress = new Uri(ServerAddress + "/VELNENORService");
            }
            catch (UriFormatException e)
            {
                MATrace.WriteLine(MATrace.LogLevel.Engineering, string.Format("[VELNENOR_phpInterface] connect_03 UriFormatException = {0}", e.ToString()));
                return false;
            }
            _username = username;
            _password = password;
            _enterprise = enterprise;

            Guid temGuid;
            try
            {
                // Same hardware-derived device ID as the first Connect overload, with a random
                // GUID used when the combined string does not parse.
                temGuid = new Guid(GetCPUId() + GetMACAddress() + "0000");
            }
            catch
            {
                temGuid = Guid.NewGuid();
            }
            _deviceID = Convert.ToString(temGuid);

            MATrace.WriteLine(MATrace.LogLevel.Engineering, string.Format("[VELNENOR_phpInterface] connect_03 _deviceID = {0}", _deviceID));
			
            velnenorClient = new VELNENORClient();
            velnenorClient.ServerAddress = _serverAddress;
            velnenorClient.DeviceID = _deviceID;
            velnenorClient.InstanceID = Guid.NewGuid().ToString();
            velnenorClient.ApplicationIndex = applicaitonIndex;
            velnenorClient.Compression = true;
            if ((proxyInfo != null) && (proxyInfo.Length > 0) && (proxyInfo[0].Equals("1")))
            {
                if (proxyInfo[6].Equals("socks5") || proxyInfo[6].Equals("sock5"))
                {
                    velnenorClient.proxyType = VELNENORServer.Types.ProxyType.Socks5;
                }
                else if (proxyInfo[6].Equals("http"))
                {
                    velnenorClient.proxyType = VELNENORServer.Types.ProxyType.Http;
                }
                velnenorClient.proxyServer = proxyInfo[1];
                velnenorClient.proxyPort = proxyInfo[2];
                velnenorClient.proxyNeedAuth = proxyInfo[3].Equals("1");
                velnenorClient.proxyUser = proxyInfo[4];
                velnenorClient.proxyPassword = proxyInfo[5];
            }
            else
            {
                velnenorClient.proxyType = VELNENORServer.Types.ProxyType.None;
            }
            MATrace.WriteLine(MATrace.LogLevel.Engineering, string.Format("[VELNENOR_phpInterface] connect_03 proxyType = {0}", velnenorClient.proxyType));
            // The permission check runs only after a token has been obtained. A token failure
            // returns false with ERROR_01 already set by GetToken.
            if (GetToken(_username, _password, ref errorCode))
            {
                return CheckUserPermission(_username, ref errorCode);
            }
            return  false;
        }

        protected Boolean GetToken(String username, String password)
        {
            // The rooted relative path replaces the path of _serverAddress and keeps only its
            // scheme, host and port.
            Uri url = new Uri(_serverAddress, "/VELNENORService/token");

            //Generate POST data
            VELNENORServer.Types.AuthenticateUserRequest usrInfo = new VELNENORServer.Types.AuthenticateUserRequest();
            usrInfo.ApplicationIndex = velnenorClient.ApplicationIndex;
            usrInfo.DeviceID = _deviceID;
            usrInfo.Domain = "";
            usrInfo.Passcode = password;
            usrInfo.Username = username;
            usrInfo.EnterpriseName = _enterprise;
            usrInfo.AdminAppName = "TMCM";
			
            usrInfo.DeviceName = System.Environment.MachineName;
            // The "u" format gives a sortable UTC timestamp ending in "Z"; it is the moment of
            // this request, not a stored install time.
            usrInfo.DateInstalled = DateTime.UtcNow.ToString("u");
            MATrace.WriteLine(MATrace.LogLevel.Engineering, string.Format("[VELNENOR_phpInterface] start GetToken_01 with user={0},appIndex={1}, deviceId={2}", username, velnenorClient.ApplicationIndex, _deviceID));

            String data = VELNENORClient.ConvertToJson(usrInfo);
            // The JSON body is posted with the client's current settings, including its proxy,
            // compression and instance ID.
            VELNENORServer.Types.ServerResponce rsp = velnenorClient.PostUri(url, data);
            if (rsp == null)
            {
                MATrace.WriteLine(MATrace.LogLevel.Engineering, "[VELNENOR_phpInterface] Failed to GetToken_01 request with server responce null");
                return false;
            }
            if (rsp.Result != VELNENORServer.Types.Result.Success)
            {
                MATrace.WriteLine(MATrace.LogLevel.Engineering, string.Format("[VELNENOR_phpInterface] Failed to GetToken_01 from server with server responce error={0}, value={1}", rsp.Result, rsp.Value));
                // Clearing the client's token on a rejected login makes later calls from this
                // client carry no token. _token is left as it was.
                velnenorClient.Token = String.Empty;
                return false;
            }
            else
            {
                //Get token
                VELNENORServer.Types.AuthenticateUserResponse authUsrRspInfo = VELNENORClient.ConvertFromJson<VELNENORServer.Types.AuthenticateUserResponse>(rsp.Value);
                // The token is copied both to the client, which sends it with requests, and to
                // _token, which the query methods check before calling the server.
                velnenorClient.Token = authUsrRspInfo.Token;
                this._token = authUsrRspInfo.Token;
                MATrace.WriteLine(MATrace.LogLevel.Engineering, "[VELNENOR_phpInterface] Success to GetToken_01 and return");
                return true;
            }
        }

        protected Boolean GetToken(String username, String password, ref int errorCode)
        {
            // Same request as the overload without errorCode; this one also fills errorCode and
            // userResult.
            Uri url = new Uri(_serverAddress, "/VELNENORService/token");

            //Generate POST data
            VELNENORServer.Types.AuthenticateUserRequest usrInfo = new VELNENORServer.Types.AuthenticateUserRequest();
            usrInfo.ApplicationIndex = velnenorClient.ApplicationIndex;
            usrInfo.DeviceID = _deviceID;
            usrInfo.Domain = "";
            usrInfo.Passcode = password;
            usrInfo.Username = username;
            usrInfo.EnterpriseName = _enterprise;
            usrInfo.AdminAppName = "TMCM";

            usrInfo.DeviceName = System.Environment.MachineName;
            usrInfo.DateInstalled = DateTime.UtcNow.ToString("u");
			
            MATrace.WriteLine(MATrace.LogLevel.Engineering, string.Format("[VELNENOR_phpInterface] start GetToken_02 with user={0},appIndex={1}, deviceId={2}", username, velnenorClient.ApplicationIndex, _deviceID));

            String data = VELNENORClient.ConvertToJson(usrInfo);
            VELNENORServer.Types.ServerResponce rsp = velnenorClient.PostUri(url, data);
            // userResult receives the serialized response before the null check, so a caller can
            // inspect the server's answer even when sign-in fails.
            userResult = VELNENORClient.ConvertToJson(rsp);
            if (rsp == null)
            {
                MATrace.WriteLine(MATrace.LogLevel.Engineering, "[VELNENOR_phpInterface] Failed to GetToken_02 request with server responce null");
                // A missing response and a rejected login both map to the same ERROR_01 code, and
                // only the trace log tells them apart.
                errorCode = (int)ErrorCode.VELNENOR_CONNECT_ERROR_01;
                return false;
            }
            if (rsp.Result != VELNENORServer.Types.Result.Success)
            {
                MATrace.WriteLine(MATrace.LogLevel.Engineering, string.Format("[VELNENOR_phpInterface] Failed to GetToken_02 from server with server responce error={0}, value={1}", rsp.Result, rsp.Value));
                velnenorClient.Token = String.Empty;
                errorCode = (int)ErrorCode.VELNENOR_CONNECT_ERROR_01;
                return false;
            }
            else
            {
                //Get token
                VELNENORServer.Types.AuthenticateUserResponse authUsrRspInfo = VELNENORClient.ConvertFromJson<VELNENORServer.Types.AuthenticateUserResponse>(rsp.Value);
                velnenorClient.Token = authUsrRspInfo.Token;
                this._token = authUsrRspInfo.Token;
                MATrace.WriteLine(MATrace.LogLevel.Engineering, "[VELNENOR_phpInterface] Success to GetToken_02 and return");
                return true;
            }
        }

        /// <summary>
        /// Encodes the value twice: HttpUtility.UrlEncode first, then Uri.EscapeDataString on that
        /// result. For example, "a b" becomes "a+b" and then "a%2Bb", and "a@b" becomes "a%40b" and
        /// then "a%2540b". Null passes through as null.
        /// </summary>
        private String EscapeSpecialUriCharacter(String source)
        {
            if (source == null)
            {
                return null;
            }

            string result = HttpUtility.UrlEncode(source);

            return Uri.EscapeDataString(result);
        }

        /// <summary>
        /// Doubles every backslash before HTML-encoding. For example, a\b&lt; becomes a\\b&amp;lt;.
        /// Null passes through as null.
        /// </summary>
        private String EscapeSpecialHtmlCharacter(String source)
        {
            if (source == null )
            {
                return null;
            }

            source = source.Replace("\\","\\\\");
            return HttpUtility.HtmlEncode(source);
        }


        /// <summary>
        /// check user permission
        /// </summary>
        /// <param name="username"></param>
        /// <returns></returns>
        private Boolean CheckUserPermission(String username, ref int errorCode)
        {
            Boolean ret = false;
            // The name is escaped before it is placed in the path segment, so spaces and reserved
            // characters cannot break the URL.
            username = EscapeSpecialUriCharacter(username);
            string subUrl = string.Format("/VELNENORService/user/{0}?action=getdata", username);

            Uri url = new Uri(_serverAddress, subUrl);
            VELNENORServer.Types.ServerResponce rsp = velnenorClient.RequestUri(url);
            // The response goes to checkTokenFromResponce before any result test, even when it is
            // null.
            checkTokenFromResponce(rsp);
            if ((rsp != null) && (rsp.Result == VELNENORServer.Types.Result.Success))
            {
                //Convert data
                List<VELNENORServer.Types.User> listUsrUsrRspInfo = VELNENORClient.ConvertFromJson<List<VELNENORServer.Types.User>>(rsp.Value);
                // Only the first user returned is examined; an empty list leaves ret false.
                if (listUsrUsrRspInfo.Count > 0)
                {
                    VELNENORServer.Types.UserType type = (VELNENORServer.Types.UserType)listUsrUsrRspInfo[0].UserType;
                    String strType = type.ToString();
                    // The enum value is compared through its name, so only a UserType whose name
                    // is exactly "administrator" grants access.
                    if (strType.Equals("administrator"))
                        ret = true;
                }
            }

            if (!ret)
            {
                // Any failure, whether no response, a server error, no user or a non-admin,
                // reports the same ERROR_02 code.
                errorCode = (int)ErrorCode.VELNENOR_CONNECT_ERROR_02;
            }

            return ret;
        }

        /// <summary>
        ///  list all enterprise related user information
        /// </summary>
        /// <returns></returns>
        public List<VELNENORServer.Types.User> ListEnterpriseUsers()
        {
            // /VELNENORService/user
            Uri url = new Uri(_serverAddress, "/VELNENORService/user");
            // Returns null both when there is no token and when the request fails, so callers
            // cannot tell the two apart from the result.
            if (string.IsNullOrEmpty(_token)) return null;
            VELNENORServer.Types.ServerResponce rsp = velnenorClient.RequestUri(url);
            checkTokenFromResponce(rsp);
            if ((rsp != null) && (rsp.Result == VELNENORServer.Types.Result.Success))
            {
                // Convert data
                List<VELNENORServer.Types.User> listUsr = VELNENORClient.ConvertFromJson<List<VELNENORServer.Types.User>>(rsp.Value);
                return listUsr;
            }
            return null;
        }

        public Boolean GetPSHealth()
        {
            // No token check is made here, so this request goes out even before sign-in; on
            // success userResult receives the raw response value, not the whole serialized
            // response.
            Uri url = new Uri(_serverAddress, "/VELNENORService/");
            VELNENORServer.Types.ServerResponce rsp = velnenorClient.RequestUri(url);
            checkTokenFromResponce(rsp);
            if ((rsp != null) && (rsp.Result == VELNENORServer.Types.Result.Success))
            {
                userResult = rsp.Value;
                return true;
            }
            userResult = "error";
            return false;
        }

        public Boolean GetEnterpriseUsers()
        {
            // /VELNENORService/user
            Uri url = new Uri(_serverAddress, "/VELNENORService/user");
            if (string.IsNullOrEmpty(_token))
            {
                userResult = "token is empty ";
                return false;
            }
            VELNENORServer.Types.ServerResponce rsp = velnenorClient.RequestUri(url);
            checkTokenFromResponce(rsp);
            if ((rsp != null) && (rsp.Result == VELNENORServer.Types.Result.Success))
            {
                // On success userResult holds the whole ServerResponce serialized to JSON, with
                // the user list still embedded as a string in its value field. Failure gives the
                // literal "error".
                userResult = VELNENORClient.ConvertToJson(rsp);
                return true;
            }
            userResult = "error";
            return false;
        }

        public Boolean GetEnterpriseUsersByStartAndMaxRecord(int start, int maxrecord)
        {
            // start and maxrecord go into the query string unchecked; getusergroup=true asks for
            // group data with each user.
            String subUrl = String.Format("/VELNENORService/user?startrecord={0}&maxrecord={1}&getusergroup=true",
                                            start, maxrecord);
            Uri url = new Uri(_serverAddress, subUrl);
            if (string.IsNullOrEmpty(_token))
            {
                userResult = "token is empty ";
                return false;
            }
            VELNENORServer.Types.ServerResponce rsp = velnenorClient.RequestUri(url);
            checkTokenFromResponce(rsp);
            if ((rsp != null) && (rsp.Result == VELNENORServer.Types.Result.Success))
            {
                userResult = VELNENORClient.ConvertToJson(rsp);
                return true;
            }
            userResult = "error";
            return false;
        }

        public Boolean GetAllEnterpriseUsersWithUserGroupInfo()
        {
            // Makes two requests: the first gets the user count, and the second asks for that many
            // users with their groups. This method does not check _token first.
            String subUrl = String.Format("/VELNENORService/user?countusers=true");
            Uri url = new Uri(_serverAddress, subUrl);
            VELNENORServer.Types.ServerResponce rsp = velnenorClient.RequestUri(url);
            checkTokenFromResponce(rsp);
            if ((rsp != null) && (rsp.Result == VELNENORServer.Types.Result.Success))
            {
                // The count response must be a plain integer string; anything else makes int.Parse
                // throw out of this method instead of returning false.
                int maxrecord = int.Parse(rsp.Value);
                // For example, a count of 250 leads to the request
                // "/VELNENORService/user?getusergroup=true&maxrecord=250". A failed second request
                // falls through to "error" like a failed first one.
                String subUrl2 = String.Format("/VELNENORService/user?getusergroup=true&maxrecord={0}",
                                            maxrecord);
                Uri url2 = new Uri(_serverAddress, subUrl2);
                VELNENORServer.Types.ServerResponce rsp2 = velnenorClient.RequestUri(url2);
                checkTokenFromResponce(rsp2);
                if ((rsp2 != null) && (rsp2.Result == VELNENORServer.Types.Result.Success))
                {
                    userResult = VELNENORClient.ConvertToJson(rsp2);
                    return true;
                }
            }
            userResult = "error";
            return false;
        }

        public Boolean GetEnterpriseUserscount()
        {
            // /VELNENORService/user
            Uri url = new Uri(_serverAddress, "/VELNENORService/user?isdeleted=False&countusers=true");
            // This count query filters with isdeleted=False, while
            // GetAllEnterpriseUsersWithUserGroupInfo counts without that filter.
            if (string.IsNullOrEmpty(_token))
            {
                userResult = "token is empty ";
                return false;
            }
            VELNENORServer.Types.ServerResponce rsp = velnenorClient.RequestUri(url);
            checkTokenFromResponce(rsp);
            if ((rsp != null) && (rsp.Result == VELNENORServer.Types.Result.Success))
            {
                userResult = VELNENORClient.ConvertToJson(rsp);
                return true;
            }
            userResult = "error";
            return false;
        }

        public Boolean GetEnterpriseGroups()
        {
            Uri url = new Uri(_serverAddress, "/VELNENORService/group");
            if (string.IsNullOrEmpty(_token))
            {
                userResult = "token is empty ";
                return false;
            }
            VELNENORServer.Types.ServerResponce rsp = velnenorClient.RequestUri(url);
            checkTokenFromResponce(rsp);
            if ((rsp != null) && (rsp.Result == VELNENORServer.Types.Result.Success))
            {
                userResult = VELNENORClient.ConvertToJson(rsp);
                return true;
            }
            userResult = "error";
            return false;
        }

        public Boolean GetEncryptionStatus(String enterprise, String cmLastRefreshTime)
        {
            Boolean ret = true;
            // Response codes used here: "0000" success, "2002" no token, "2003" no response,
            // "2004" server error. The JSON is built in every case, so userResult is always valid
            // JSON with zeros when nothing was fetched.
            String responseCode = "0000";

            int encyptedDeviceCount = 0;
            int notEncyptedDeviceCount = 0;
            int inProgressDeviceCount = 0;
            int decyptingDeviceCount = 0;
            int unknownDeviceCount = 0;
            int totalDevieCount = 0;

            // The rates start at "0%" and change only when at least one device is counted, so a
            // zero total never reaches GetRateString as a divisor.
            String encyptedRate = "0%";
            String notEncyptedRate = "0%";
            String inProgressRate = "0%";
            String decyptingRate = "0%";
            String unknownRate = "0%";

            String subUrl = "/VELNENORService/device?getencryptionstatuscount=true";

            Uri url = new Uri(_serverAddress, subUrl);

            if (string.IsNullOrEmpty(_token))
            {
                responseCode = "2002";
                ret = false;
            }
            else
            {
                VELNENORServer.Types.ServerResponce rsp = velnenorClient.RequestUri(url);
                checkTokenFromResponce(rsp);
                if (rsp == null)
                {
                    responseCode = "2003";
                    ret = false;
                }
                else
                {
                    if (rsp.Result == VELNENORServer.Types.Result.Success)
                    {
                        List<VELNENORServer.Types.DeviceEncryptionCountResponce> statusData = VELNENORClient.ConvertFromJson<List<VELNENORServer.Types.DeviceEncryptionCountResponce>>(rsp.Value);

                        // Each entry carries one status and its device count. A later entry with
                        // the same status overwrites an earlier one rather than adding to it, and
                        // statuses not listed in the switch are ignored.
                        if (statusData.Count > 0)
                        {
                            foreach (VELNENORServer.Types.DeviceEncryptionCountResponce dt in statusData)
                            {
                                VELNENORServer.Types.EncryptionStatus type = (VELNENORServer.Types.EncryptionStatus)dt.EncryptionStatus;
                                String strStatus = type.ToString();
                                // The switch matches enum names, so a renamed EncryptionStatus
                                // member would silently drop its count.
                                switch (strStatus)
                                {
                                    case "yes":
                                        encyptedDeviceCount = dt.DevicesCount;
                                        break;
                                    case "no":
                                        notEncyptedDeviceCount = dt.DevicesCount;
                                        break;
                                    case "in_progress":
                                        inProgressDeviceCount = dt.DevicesCount;
                                        break;
                                    case "decrypting":
                                        decyptingDeviceCount = dt.DevicesCount;
                                        break;
                                    case "unknown":
                                        unknownDeviceCount = dt.DevicesCount;
                                        break;
                                    default:
                                        break;
                                }

                            }
                            // The total is the sum of the five known statuses. For example, yes=3,
                            // no=1 and the rest 0 give a total of 4, and the rates come from
                            // GetRateString(3,4) and GetRateString(1,4).
                            totalDevieCount = encyptedDeviceCount + notEncyptedDeviceCount + inProgressDeviceCount + decyptingDeviceCount + unknownDeviceCount;
                            if (totalDevieCount > 0)
                            {
                                encyptedRate = GetRateString(encyptedDeviceCount, totalDevieCount);
                                notEncyptedRate = GetRateString(notEncyptedDeviceCount, totalDevieCount);
                                inProgressRate = GetRateString(inProgressDeviceCount, totalDevieCount);
                                decyptingRate = GetRateString(decyptingDeviceCount, totalDevieCount);
                                unknownRate = GetRateString(unknownDeviceCount, totalDevieCount);
                            }
                        }
                    }
                    else
                    {
                        responseCode = "2004";
                        ret = false;
                    }
                }
            }
            //add last refresh Time to return json data for encryption status

            String outputJson = "{\"response_code\":\"" + responseCode + "\",\"last_refresh_time\":\"" + cmLastRefreshTime + "\"," +
                "\"enterprise\":\"" + enterprise + "\"," +
                "\"data\":[" +
                    "{\"status\":\"yes\",\"rate\":\"" + encyptedRate + "\",\"devices\":" + encyptedDeviceCount + "}," +
                    "{\"status\":\"in_progress\",\"rate\":\"" + inProgressRate + "\",\"devices\":" + inProgressDeviceCount + "}," +
                    "{\"status\":\"no\",\"rate\":\"" + notEncyptedRate + "\",\"devices\":" + notEncyptedDeviceCount + "}," +
                    "{\"status\":\"decrypting\",\"rate\":\"" + decyptingRate + "\",\"devices\":" + decyptingDeviceCount + "}," +
                    "{\"status\":\"unknown\",\"rate\":\"" + unknownRate + "\",\"devices\":" + unknownDeviceCount + "}]," +
                "\"total\":" + totalDevieCount + "}";


            // The status order in the output (yes, in_progress, no, decrypting, unknown) differs
            // from the switch order. enterprise and cmLastRefreshTime are inserted as given,
            // without JSON escaping.
            userResult = outputJson;
            MATrace.WriteLine(MATrace.LogLevel.Engineering, string.Format("[VELNENOR_phpInterface::GetEncryptionStatus] return and outputJson = ", userResult));
            return ret;
        }

        public Boolean GetEncryptionStatusDetail(String searchType, int startIndex, int rows)
        {
            string outputJson = string.Empty;

            bool ret = true;
            //searchType = all
            int status = -1;

            // "all" maps to -1 in the query. Any other value must match an EncryptionStatus member
            // name exactly, case included, or Enum.Parse throws ArgumentException out of this
            // method.
            if (!searchType.Equals("all"))
            {
                status = (int)Enum.Parse(typeof(VELNENORServer.Types.EncryptionStatus), searchType);
            }

            String subUrl = string.Format("/VELNENORService/device?getencryptionstatus={0}&startrecord={1}&maxrecord={2}", status, startIndex, rows);
            Uri url = new Uri(_serverAddress, subUrl);

            if (string.IsNullOrEmpty(_token))
            {
                outputJson = "{\"response_code\":\"2002\",\"response_info\":null}";
                ret = false;
            }
            else
            {
                VELNENORServer.Types.ServerResponce rsp = velnenorClient.RequestUri(url);
                checkTokenFromResponce(rsp);
                if (rsp == null)
                {
                    outputJson = "{\"response_code\":\"2003\",\"response_info\":null}";
                    ret = false;
                }
                else
                {
                    if (rsp.Result == VELNENORServer.Types.Result.Success)
                    {
                        bool nextPage = false;
                        List<VELNENORServer.Types.DeviceEncryptionStatusResponce> statusData = VELNENORClient.ConvertFromJson<List<VELNENORServer.Types.DeviceEncryptionStatusResponce>>(rsp.Value);
                        int count = statusData.Count;
                        // next_page is true only when the list holds exactly rows + 1 entries. For
                        // example, with rows=10 an 11-entry list sets it, and the loop below
                        // writes only the first 10.
                        if (count == rows + 1)
                        {
                            nextPage = true;
                        }
                        outputJson = "{\"response_code\":\"0000\",\"response_info\":{\"data\":[";
                        if (count > 0)
                        {
                            int i = 0;
                            foreach (VELNENORServer.Types.DeviceEncryptionStatusResponce dt in statusData)
                            {
                                string deviceName = string.Empty;
                                // Only double quotes in the device name are backslash-escaped; the
                                // group name goes through EscapeJsonString, and DeviceID and
                                // LastPolicyEnforcement are inserted as they are.
                                if (dt.DeviceName != null)
                                    deviceName = dt.DeviceName.Replace("\"", "\\\"");
                                VELNENORServer.Types.AgentType agentType = (VELNENORServer.Types.AgentType)dt.Application;
                                String strAgentType = agentType.ToString();

                                VELNENORServer.Types.EncryptionStatus type = (VELNENORServer.Types.EncryptionStatus)dt.EncryptionStatus;
                                String strStatus = type.ToString();

                                // LastSyncDate must parse as a date; a null or unparsable value
                                // makes DateTime.Parse throw out of this method. It is then
                                // rewritten as "yyyy-MM-dd HH:mm:ss".
                                DateTime lastSyncTime = DateTime.Parse(dt.LastSyncDate);
                                String strLastSyncTime = lastSyncTime.ToString("yyyy-MM-dd HH:mm:ss");

                                outputJson = outputJson + "{\"policy\":\"" + EscapeJsonString(dt.GroupName) + "\",\"device_name\":\"" + deviceName + "\"," +
                                  "\"device_id\":\"" + dt.DeviceID + "\",\"application\":\"" + strAgentType + "\"," +
                                  "\"status\":\"" + strStatus + "\",\"last_sync_date\":\"" + strLastSyncTime + "\"," +
                                  "\"last_policy_enforce\":\"" + dt.LastPolicyEnforcement + "\"},";

                                // The break happens after writing entry number rows. With rows=0,
                                // i is already 1 at the first check and never equals 0, so every
                                // entry is written.
                                i += 1;
                                if (i == rows)
                                {
                                    break;
                                }
                            }
                            // Each entry ends with a comma, and this removes the last one. It runs
                            // only when count > 0, so an empty list keeps the "[" that opens the
                            // array.
                            outputJson = outputJson.Substring(0, outputJson.Length - 1);
                        }
                        // bool.ToString gives "True" or "False", so ToLower is needed to produce
                        // the JSON literals true and false.
                        outputJson += "],\"next_page\":" + nextPage.ToString().ToLower() + "}}";
                    }
                    else
                    {
                        outputJson = "{\"response_code\":\"2004\",\"response_info\":null}";
                        ret = false;
                    }
                }
            }

            userResult = outputJson;
            return ret;
        }

        public Boolean GetFailedDeviceLogins(String enterprise, String startTime, String endTime, String cmLocalStartDate, String cmLocalEndDate, String cmLastRefreshTime, int startIndex, int rows)
        {
            Boolean ret = true;
            // The message IDs that define a failed login are fetched once and passed to the row
            // query.
            String[] failedLoginMessageIDs = getFailedLoginMessageID();
            // The header is written before the query runs; if the query throws, it is rebuilt with
            // response code "2012".
            String outputJson = "{\"response_code\":\"0000\",\"last_refresh_time\":\"" + cmLastRefreshTime + "\"," + "\"enterprise\":\"" + enterprise + "\",\"start_time\":\"" + startTime + "\",\"end_time\":\"" + endTime + "\"," +
                "\"cm_start_date\":\"" + cmLocalStartDate + "\",\"cm_end_date\":\"" + cmLocalEndDate + "\",\"data\":[";

            int totalCount = 0;
            int recordsCount = 0;
            Boolean getInfo = false;
            try
            {
                // The returned list is read by position: [0] a bool, [1] a JSON fragment of
                // records, [2] the total count, [3] the number of records in this page. A
                // different shape makes a cast throw, and the catch below handles that.
                ArrayList eventInfo = GetFailedDeviceLoginsByRows(failedLoginMessageIDs, startTime, endTime, startIndex, rows);
                Boolean rowsResult = (Boolean)eventInfo[0];

                String result = (String)eventInfo[1];
                outputJson += result;
                totalCount += (int)eventInfo[2];
                recordsCount += (int)eventInfo[3];

                // getInfo is set only for a non-empty fragment, so the trailing-character trim
                // further down never cuts into the header.
                if (!result.Equals(String.Empty))
                {
                    getInfo = true;
                }
            }
            catch (Exception e)
            {
                // Any exception from the query or the casts leads to the "2012" header, a total of
                // 0 and a false return; the data array is then closed empty.
                MATrace.WriteLine(MATrace.LogLevel.Engineering, string.Format("[VELNENOR_phpInterface] Failed to GetFailedDeviceLogins with exception: {0}", e));
                ret = false;
                getInfo = false;
                totalCount = 0;
                outputJson = "{\"response_code\":\"2012\",\"last_refresh_time\":\"" + cmLastRefreshTime + "\"," + "\"enterprise\":\"" + enterprise + "\"," +
                    "\"start_time\":\"" + startTime + "\",\"end_time\":\"" + endTime + "\",\"cm_start_date\":\"" + cmLocalStartDate + "\",\"cm_end_date\":\"" + cmLocalEndDate + "\",\"data\":[";
            }

            if (getInfo)
            {
                // Drops the last character of the fragment, which is treated as the comma after
                // the final record.
                outputJson = outputJson.Substring(0, outputJson.Length - 1);
            }

            // total and records are written as JSON numbers, not strings, and the finished text
            // becomes userResult whether or not the query succeeded.
            outputJson += "],\"total\":" + totalCount + ",\"records\":" + recordsCount + "}";

            userResult = outputJson;
            return ret;
        }
    }
}
