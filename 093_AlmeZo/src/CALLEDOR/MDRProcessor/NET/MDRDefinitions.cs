// Names the MDRProcessor code uses that no part declares: written from their callers, with only the
// members they use.
using System;
using System.Collections.Generic;
using System.IO;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;

namespace AlmeZo.CALLEDOR.MDRProcessor.NET
{
    public enum APPROVAL_TYPE { enInit, enAutoApprovalServer }

    /// <summary>DeployCommandToProxy's results where no reply came back.</summary>
    public enum CloudDispatchStatus { Timeout = -2, FailConnection = -1 }

    /// <summary>The IPC codes sent to TicAgent4MDR: a named command with the internal key (its SEND_COMMAND).</summary>
    public static class IPCHandler
    {
        public enum OPCodes : ushort { IPC_REPORT_MDR_STATUS = 1001 }
    }

    /// <summary>This machine's name and IPv4 addresses, as sent to the MDR service.</summary>
    public static class CALLEDORMachineInfo
    {
        public static string HostName { get { return System.Net.Dns.GetHostName(); } }
        public static List<string> IPAddressList
        {
            get
            {
                var list = new List<string>();
                foreach (var ip in System.Net.Dns.GetHostAddresses(HostName))
                    if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) list.Add(ip.ToString());
                return list;
            }
        }
    }

    /// <summary>Result codes of the register/unregister/enable commands, apart from GeneralError's.</summary>
    public enum LuwakMessageType
    {
        HAVE_ALREADY_REGISTERED = 101, CAN_NOT_FIND_SERVER, INVALID_PROXY, CAN_NOT_RESOLVE_HOST_NAME,
        OTHERS_ERR, CONNECTION_TIMEOUT, OPERATION_TIMEOUT
    }

    /// <summary>The MDRAPI results that stand for a timeout (-3 is its time-out result).</summary>
    public enum TMCM_CURLcode { CURLE_OPERATION_TIMEDOUT = -3, CURLE_CONNECTION_TIMEOUT = -4 }

    public static class MDRCurlClient
    {
        /// <summary>What Register reads back in underlyingErrCode: the register status of the MDR service
        /// (7811000 its success, as RegisterToLuwak_Curl checks) or libcurl's code.</summary>
        public enum MdrErrorCodes { CURLE_OK = 7811000, CURL_COULDNT_RESOLVE_PROXY = 5, CURLE_COULD_NOT_RESOLVE_HOST = 6, CURL_SSL_CANT_GET_PROXY = 7 }
    }

    /// <summary>Scheduled task handling against the MDR service: only the pool its callers hand it.</summary>
    public static class MDRTask
    {
        private static Utilities.DB.TmConnectionPool m_dbConnPool;
        public static void SetConnectionPool(Utilities.DB.TmConnectionPool connPool) { m_dbConnPool = connPool; }
    }

    /// <summary>The client certificate of the MDR registration: key pair and CSR made here, the signed
    /// certificate and the key kept in &lt;HomeDirectory&gt;\Certificate\MDR.pem (MDRHttpClient's client cert).</summary>
    public static class CertificateUtility
    {
        private static string CertFile
        {
            get { return Path.Combine((string)CALLEDORRegistry.GetValue(@"\", "HomeDirectory", @"C:\Program Files (x86)\AlmeZo\Control Manager"), @"Certificate\MDR.pem"); }
        }

        private static string Pem(object o)
        {
            var sw = new StringWriter();
            new PemWriter(sw).WriteObject(o);
            return sw.ToString();
        }

        public static IDictionary<string, string> GenerateCSR(string hostname)
        {
            try
            {
                var gen = new RsaKeyPairGenerator();
                gen.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
                AsymmetricCipherKeyPair pair = gen.GenerateKeyPair();
                var csr = new Pkcs10CertificationRequest("SHA256WITHRSA", new X509Name("CN=" + hostname), pair.Public, null, pair.Private);
                return new Dictionary<string, string> { { "csr", Pem(csr) }, { "privateKey", Pem(pair.Private) } };
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorFormat("[GenerateCSR] Exception: {0}", ex.ToString());
                return new Dictionary<string, string> { { "result", ((int)Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared.GeneralError.General_Error).ToString() } };
            }
        }

        public static void SaveCertificate(string cert, string privateKey)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(CertFile));
            File.WriteAllText(CertFile, cert.TrimEnd() + "\n" + privateKey);
        }

        public static string ReadCertFromFile()
        {
            return File.ReadAllText(CertFile);
        }

        public static void DeleteCert()
        {
            File.Delete(CertFile);
        }
    }
}

namespace AlmeZo.CALLEDOR.MDRProcessor.NET.Luwak.DataModels
{
    /// <summary>The body of the task status upload (PUT mdr_mgr/v1/task/{id}/stat); no caller fills it yet.</summary>
    public class MDRUploadTaskStatusRequest { }

    /// <summary>The MDR service's answers to the status uploads: their status code.</summary>
    public class MDRUploadTaskStatusResponse { public int Status { get; set; } }
    public class MDRUploadTaskDetailStatusResponse { public int Status { get; set; } }
}
