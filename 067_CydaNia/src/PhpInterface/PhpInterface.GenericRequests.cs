/*
 * Wraps calls to a VELNENOR web service behind string-in and string-out methods, mostly returning
 * the server reply converted to JSON. Most methods build a URI under the "/VELNENORService" path
 * relative to the shared _serverAddress, send it through velnenorClient as a GET or POST, and turn
 * the ServerResponce into text. Some methods call Connect first, which is how _serverAddress and
 * the session get set. Others assume an earlier Connect and pass each reply to
 * checkTokenFromResponce. Results reach the caller either as the return value or through the
 * public userResult field.
 */
namespace PhpInterface
{
    using fastJSON;
    using CydaNia;
    using CydaNia.Cryptography;
    using CydaNia.VELNENORServer;
    using CydaNia.VELNENORServer.Types;
    using System;
    using System.Collections.Generic;
    using System.Management;

    public partial class PhpInterface
    {
        /// <summary>
        /// Resolves uriText against _serverAddress and requires a non-empty _token before sending
        /// anything. The response goes to checkTokenFromResponce before its result is tested. On
        /// success userResult holds the response JSON; otherwise it holds a short message and false
        /// is returned.
        /// </summary>
        public bool GetValueByUri(string uriText)
        {
            Uri uri = new Uri(this._serverAddress, uriText);
            if (string.IsNullOrEmpty(this._token))
            {
                this.userResult = "token is empty ";
                return false;
            }
            ServerResponce r = this.velnenorClient.RequestUri(uri);
            this.checkTokenFromResponce(r);
            if (r != null && r.Result == ServerResponce.Results.ok)
            {
                this.userResult = VELNENORClient.ConvertToJson(r);
                return true;
            }
            this.userResult = "error";
            return false;
        }

        /// <summary>
        /// Connects with the given credentials so that _serverAddress points at serverAddr, then
        /// issues a GET under the service path. It returns null only when uri is null, and the
        /// literal "responce is null" when no response comes back.
        /// </summary>
        public string GetFromServer(string uri, string serverAddr, string enterprise, string username, string passwd, int applicationIndex)
        {
            if (uri == null)
            {
                return null;
            }
            this.Connect(username, passwd, serverAddr, enterprise, applicationIndex);
            Uri uri2 = new Uri(this._serverAddress, "/VELNENORService" + uri);
            ServerResponce responce = this.velnenorClient.RequestUri(uri2);
            if (responce == null)
            {
                return "responce is null";
            }
            return VELNENORClient.ConvertToJson(responce);
        }

        public string GetFromServer(string uri, string serverAddr)
        {
            if (uri == null)
            {
                return null;
            }
            this._serverAddress = new Uri(serverAddr + "/VELNENORService");
            Uri uri2 = new Uri(this._serverAddress, "/VELNENORService" + uri);
            ServerResponce responce = this.velnenorClient.RequestUri(uri2);
            if (responce == null)
            {
                return "responce is null";
            }
            return VELNENORClient.ConvertToJson(responce);
        }

        /// <summary>
        /// POST counterpart of GetFromServer: it connects first, then sends postData as the request
        /// body to the service path plus uri.
        /// </summary>
        public string VelnenorPostToServer(string uri, string postData, string serverAddr, string enterprise, string username, string passwd, int applicationIndex)
        {
            this.Connect(username, passwd, serverAddr, enterprise, applicationIndex);
            Uri uri2 = new Uri(this._serverAddress, "/VELNENORService" + uri);
            ServerResponce responce = this.velnenorClient.PostUri(uri2, postData);
            if (responce == null)
            {
                return "responce is null";
            }
            return VELNENORClient.ConvertToJson(responce);
        }

        /// <summary>
        /// Widens each byte to an int in the range 0 to 255, keeping the order.
        /// </summary>
        private List<int> ByteToIntList(byte[] array)
        {
            List<int> list = new List<int>();
            foreach (byte num in array)
            {
                list.Add(num);
            }
            return list;
        }

        /// <summary>
        /// Derives a 32-byte key from a GUID. Its 16 bytes are written twice in a row into a
        /// 32-byte buffer, and the buffer is hashed with SHA-256, so the same GUID always yields
        /// the same key.
        /// </summary>
        private byte[] GenerateHashedGuidKey(Guid guid)
        {
            byte[] destination = new byte[0x20];
            byte[] guidBytes = guid.ToByteArray();
            byte[] inputMessage = new byte[0x20];
            Array.Copy(guidBytes, 0, inputMessage, 0, 0x10);
            Array.Copy(guidBytes, 0, inputMessage, 0x10, 0x10);
            Cryptography.Sha256(inputMessage, destination);
            return destination;
        }

        /// <summary>
        /// Registers deviceNum new devices when Connect succeeds. A deviceNum of zero or less sends
        /// nothing. Each device gets a fresh GUID, an AES key derived from that GUID, and two
        /// random 32-byte keys encrypted under it. Each device is posted as its own one-element
        /// list to the install action for its GUID. The loop stops at the first null response, so
        /// devices already posted stay registered.
        /// </summary>
        public void CreateDevice(string serverAddr, string enterprise, string username, string passwd, int applicationIndex, int deviceNum)
        {
            if (this.Connect(username, passwd, serverAddr, enterprise, applicationIndex))
            {
                for (int i = 0; i < deviceNum; i++)
                {
                    List<InstallClientDevice> list = new List<InstallClientDevice>();
                    Guid guid = Guid.NewGuid();
                    byte[] key = this.GenerateHashedGuidKey(guid);
                    AesKey aesKey = new AesKey(key);
                    byte[] commKey = Cryptography.Random(0x20);
                    byte[] encryptedCommKey = Cryptography.AesEncryptPadded(commKey, aesKey);
                    byte[] deviceKey = Cryptography.Random(0x20);
                    byte[] encryptedDeviceKey = Cryptography.AesEncryptPadded(deviceKey, aesKey);
                    InstallClientDevice device = new InstallClientDevice();
                    device.DeviceID = guid.ToString();
                    device.DeviceName = "device" + i;
                    device.UserID = username;
                    device.Password = passwd;
                    device.EnterpriseName = enterprise;
                    device.CommEncryptionKey = encryptedCommKey;
                    device.DeviceEncryptionKey = encryptedDeviceKey;
                    list.Add(device);
                    string json = VELNENORClient.ConvertToJson(list);
                    Uri uri = new Uri(this._serverAddress, "/VELNENORService/device/" + guid.ToString() + "?action=install");
                    ServerResponce responce = this.velnenorClient.PostUri(uri, json);
                    if (responce == null)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Posts an AuthenticateUserRequest built from the stored session credentials and this
        /// machine's name to the install-permission action. It returns true only for a non-null
        /// response whose result is ok.
        /// </summary>
        public bool DoesDeivceAllowToInstall()
        {
            Uri uri = new Uri(this._serverAddress, "/VELNENORService/user?action=doesdeivceallowtoinstall");
            AuthenticateUserRequest r = new AuthenticateUserRequest();
            r.ApplicationIndex = velnenorClient.ApplicationIndex;
            r.DeviceID = _deviceID;
            r.Domain = "";
            r.Passcode = _password;
            r.Username = _username;
            r.EnterpriseName =_enterprise;
            r.AdminAppName = "TMCM";
            r.DeviceName = System.Environment.MachineName;
            // The "u" format gives the universal sortable form ending in "Z".
            r.DateInstalled = System.DateTime.UtcNow.ToString("u");
            string json = VELNENORClient.ConvertToJson(r);
            ServerResponce t = this.velnenorClient.PostUri(uri, json);
            this.checkTokenFromResponce(t);
            return ((t != null) && (t.Result == ServerResponce.Results.ok));
        }

        /// <summary>
        /// Posts the activation code and profile to the importlicense action of the given
        /// enterprise. It returns the full response as JSON, and "responce is null" when there is
        /// none. Separately it sets userResult to a compact JSON summary.
        /// </summary>
        public string ImportEnterpriseLicense(int enterpriseIndex, string activationCode, string licenseProfile)
        {
            Uri uri = new Uri(this._serverAddress, string.Format("/VELNENORService/enterprise/{0}?action=importlicense", enterpriseIndex));
            EnterpriseLicense license = new EnterpriseLicense();
            license.ActivationCode = activationCode;
            license.LicenseProfile = licenseProfile;
            EnterpriseLicense obj2 = license;
            string json = VELNENORClient.ConvertToJson(obj2);
            ServerResponce responce = this.velnenorClient.PostUri(uri, json);
            this.checkTokenFromResponce(responce);
            string str2;
            string str3 = string.Empty;
            if (responce != null)
            {
                str3 = VELNENORClient.ConvertToJson(responce);
                if (responce.Result == ServerResponce.Results.ok)
                {
                    // responce.Value is inserted without quoting, so a Value of 3 gives
                    // {"ok":"1","responseCode":3}.
                    str2 = "{\"ok\":\"1\",\"responseCode\":" + responce.Value + "}";
                }
                else
                {
                    str2 = "{\"ok\":\"0\",\"responseCode\":" + responce.Value + "}";
                }
            }
            else
            {
                str2 = "{\"ok\":\"0\"}";
                str3 = "responce is null";
            }
            this.userResult = str2;
            return str3;
        }

        public void SplitUserIdDomain(string originalUserId, out string userId, out string domain)
        {
            if (string.IsNullOrEmpty(originalUserId))
            {
                userId = string.Empty;
                domain = string.Empty;
                return;
            }
            try
            {
                string[] strArray = originalUserId.Split(new char[] { '\\' });
                if (strArray.Length == 0)
                {
                    userId = originalUserId;
                    domain = string.Empty;
                }
                else if (strArray.Length == 1)
                {
                    userId = strArray[0];
                    domain = string.Empty;
                }
                else
                {
                    userId = strArray[1];
                    domain = strArray[0];
                }
            }
            catch (Exception exception)
            {
                userId = originalUserId;
                domain = string.Empty;
                MATrace.WriteLine(MATrace.LogLevel.Engineering, "SplitUserIdDomain() exception: " + exception.ToString());
            }
        }

        /// <summary>
        /// Builds "domain" plus a separator plus userId. When IsDbBackSlash is true the separator
        /// is two backslash characters, as in "corp\\bob"; otherwise it is one, as in "corp\bob".
        /// An empty or null domain yields userId alone, and a null userId yields null.
        /// </summary>
        public static string JoinUserIdDomain(string userId, string domain, bool IsDbBackSlash = true)
        {
            if (userId == null)
            {
                return null;
            }
            string str = !string.IsNullOrEmpty(domain) ? (IsDbBackSlash ? (domain + @"\\") : (domain + @"\")) : string.Empty;
            return (str + userId);
        }

        /// <summary>
        /// Output channel filled by GetValueByUri and ImportEnterpriseLicense, alongside or instead
        /// of their return values.
        /// </summary>
        public string userResult = "";
        public string returnValue = "";
    }
}
