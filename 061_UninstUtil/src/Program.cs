/*
 * Command-line entry that, given the matching internal key, asks a local IPC listener to
 * unregister and then unregisters each managed product through MDRStatus. The two steps are
 * independent: a failed IPC reply is logged and the database sync still runs. The connection pool
 * must be handed to MDRStatus before the sync starts. All failures end in log entries, and Main
 * never rethrows.
 */
using System;
using System.Data;
using System.IO;
using Microsoft.Win32;

using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.IPC;

namespace UninstUtil
{
    class Program
    {
        private static readonly log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(Program));

        private static string getInstallPath()
        {
            AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility.SystemConfigurationXmlWrapper sysConfig = new AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility.SystemConfigurationXmlWrapper();
            sysConfig.LoadFromFile("");
            return sysConfig.GetValueByParameterName("m_strTMS_InstallPath");
        }

        private static int getMDRProcessorPort()
        {
            int nPort = 21004;
            // getInstallPath runs before the try, so its exceptions reach the caller. A missing
            // port file or an unparsable first line falls back to 21004.
            string strPortFile = Path.Combine(getInstallPath(), "MDRProcessorNETPort.txt");
            try
            {
                using (StreamReader file = new StreamReader(strPortFile))
                {
                    nPort = Convert.ToInt32(file.ReadLine());
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[Exception]:{0}", ex.ToString());
                nPort = 21004;
            }
            return nPort;
        }

        private static string GetInternalIPCKey()
        {
            // The fallback GUID is new on each call, so when the key or its InternalIPCKey value
            // is absent, the result will not match an argument given earlier.
            string strKey = Guid.NewGuid().ToString();

            // Opens the 32-bit registry view explicitly, read-only.
            RegistryKey dalvadexKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\AlmeZo\DALVADEX", false);
            if (dalvadexKey != null)
            {
                strKey = (string)dalvadexKey.GetValue("InternalIPCKey", Guid.NewGuid().ToString());
            }

            return strKey;
        }

        private static bool SendMDRUnregisterIPC()
        {
            m_log.DebugFormat("SendMDRUnregisterIPC: SendMDRUnregisterIPC() >>>");
            bool bRet = true;

            int nError = 0;

            try
            {
                // Request layout: salt, a 16-bit command code, then two Unicode strings. The reply
                // is read in the matching order: an Int32 error code, then a string that is
                // discarded.
                using (StreamBuffer sBuffer = new StreamBuffer())
                {
                    sBuffer.AddSalt(Helper.Secret);
                    sBuffer.AddUInt16((ushort)MDRDBIPCCommand.MDR_DB_UNREGISTER);
                    sBuffer.AddUnicodeStr("unregister");
                    sBuffer.AddUnicodeStr(string.Empty);

                    IPCBufferReader bufRec = new IPCBufferReader(new IPCClient("127.0.0.1", getMDRProcessorPort()).Send(sBuffer));
                    nError = bufRec.PopInt32();
                    bufRec.PopUnicodeStr();
                }

                AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared.GeneralError enError;

                // Codes outside GeneralError become UNDEFINE_ERROR so the log shows a name; only
                // ERROR_OK counts as success.
                if (Enum.IsDefined(typeof(AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared.GeneralError), nError))
                {
                    enError = (AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared.GeneralError)nError;
                }
                else
                {
                    enError = AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared.GeneralError.UNDEFINE_ERROR;
                }

                if (enError == AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared.GeneralError.ERROR_OK)
                {
                    m_log.InfoFormat("SendMDRUnregisterIPC: Success to unregister MDR service.");
                }
                else
                {
                    bRet = false;
                    m_log.ErrorFormat("SendMDRUnregisterIPC: Fail to unregister MDR service. Error code = {0}", enError.ToString());
                }
            }
            catch(Exception ex)
            {
                m_log.ErrorFormat("SendMDRUnregisterIPC: Exception={0}", ex.ToString());
                bRet = false;
            }

            m_log.DebugFormat("SendMDRUnregisterIPC: SendMDRUnregisterIPC() <<<");
            return bRet;
        }

        static void Main(string[] args)
        {
            string strKey = string.Empty;

            try
            {
                // Any argument count other than one leaves strKey empty.
                if (args.Length == 1)
                {
                    strKey = args[0];
                }

                // Both steps run only when the argument equals the stored InternalIPCKey;
                // otherwise only an error is logged.
                if (strKey == GetInternalIPCKey())
                {
                    // Send unregister IPC to MDRProcessor.exe
                    if (!SendMDRUnregisterIPC())
                    {
                        m_log.ErrorFormat("[Error] Fail to send unregister MDR service request to MDRProcessor.exe");
                    }

                    // Must come before SyncMDRStatusToManagedProduct, whose queries all use this
                    // static pool. Instance creates the pool here on first use.
                    MDRStatus.SetConnectionPool(ConnectionPoolSingleton.Instance().ConnPool);

                    // Sync mdr unregister status and send unregister command to managed product
                    if(!MDRStatus.SyncMDRStatusToManagedProduct())
                    {
                        m_log.ErrorFormat("[Error] Fail to deploy unregister MDR service command to managed products.");
                    }
                }
                else
                {
                    m_log.ErrorFormat("[Error] Authentication Fail. Unable to unregister MDR serivce.");
                }
            }
            catch(Exception ex)
            {
                m_log.ErrorFormat("Exception= {0}", ex.ToString());
            }
        }
    }
}
