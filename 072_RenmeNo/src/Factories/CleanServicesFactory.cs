/*
 * Tears down the running product. It stops two Windows services, deletes one of them through
 * iExec, then kills a fixed set of processes plus those listed in an XML file under the
 * destination folder. Each service step runs in its own try block, so an error or timeout is
 * logged at DEBUG and the loop moves on to the next service. Main ends with Success whatever the
 * individual steps did.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using RenmeNo.Commons;
using RenmeNo.Configs;
using RenmeNo.Enums;
using RenmeNo.Extension;
using RenmeNo.Interfaces;
using RenmeNo.Modules;

namespace RenmeNo.Factories
{
    public class CleanServicesFactory : BaseFactoryLib, IActionUnInstall
    {
        public IExecCommand iExec { get; private set; }
        public CleanServicesFactory(Action<LogLevelEx, string> log, Dictionary<string, string> session, IExecCommand iExec) : base(log, session)
        {
            this.iExec = iExec;
        }
        Adapter IActionUnInstall.Main()
        {
            //Stop Services
            var lstServices = new List<string> { AppConfig.InstallDef.TVCS_SERVICE_NAME, AppConfig.InstallDef.BRAVIBEX_SERVICE_NAME };


            foreach (var item in lstServices)
            {
                try
                {
                    //stop
                    using (var cSc = new ServiceController(item))
                    {
                        Log.Invoke(LogLevelEx.DEBUG, $"Service {item} is {cSc.Status} >>>>");

                        // Pending states are first allowed to settle into Running or Paused before
                        // Stop is issued. Each wait lasts up to five minutes, so one service can
                        // block for up to fifteen. A timed-out wait throws and lands in the catch
                        // below.
                        switch (cSc.Status)
                        {
                            case ServiceControllerStatus.Running:
                            case ServiceControllerStatus.Paused:
                                cSc.Stop();
                                cSc.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 5, 0));
                                break;
                            case ServiceControllerStatus.StartPending:
                            case ServiceControllerStatus.ContinuePending:
                                cSc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 5, 0));
                                cSc.Stop();
                                cSc.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 5, 0));
                                break;
                            case ServiceControllerStatus.PausePending:
                                cSc.WaitForStatus(ServiceControllerStatus.Paused, new TimeSpan(0, 5, 0));
                                cSc.Stop();
                                cSc.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 5, 0));
                                break;
                            case ServiceControllerStatus.StopPending:
                                cSc.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 5, 0));
                                break;
                            case ServiceControllerStatus.Stopped:
                                break;
                            // Any other status gets Stop without waiting for Stopped.
                            default:
                                cSc.Stop();
                                break;
                        }

                        Log.Invoke(LogLevelEx.DEBUG, $"Service {item} is stopped");
                    }
                }
                catch (Exception ex)
                {
                    Log.Invoke(LogLevelEx.DEBUG, $"Stop service :{item} failed ,ex: {ex.ToString()}");
                }
            }

            //Delete Services
            foreach (var item in lstServices)
            {
                try
                {
                    //不做刪除，會造成後面無法打開的問題
                    if (item == AppConfig.InstallDef.BRAVIBEX_SERVICE_NAME)
                    {
                        continue;
                    }
                    // Deletion goes through iExec.ServiceManager, which receives the name of
                    // ServiceStatus.Delete as text along with the service name.
                    var cResult = iExec.ServiceManager(ServiceStatus.Delete.ToString(), item).Exec;
                }
                catch (Exception ex)
                {
                    Log.Invoke(LogLevelEx.DEBUG, $"Delete service :{item} failed ,ex: {ex.ToString()}");
                }
            }

            //KillProcesses
            var lstProcessName = new List<string> { "DMServer", "mrf", "ProcessManager" };
            // If deserializing yields null or an empty Process list, only the three fixed names
            // are killed.
            var cProcessManager = Path.Combine(Session[AppConfig.Bootstrapper.DestFilePath], AppConfig.InstallDef.ProcessManagerSource).XmlByNetDeserialize<ProcessManager>();

            if (cProcessManager != null && cProcessManager.Process.Any())
            {
                // Replace strips every ".exe" case-sensitively, so "Agent.exe" becomes "Agent"
                // while "Agent.EXE" is left unchanged.
                lstProcessName.AddRange(cProcessManager.Process.Select(i => i.Filename.Replace(".exe", "")));
            }

            iExec.KillProcesses(lstProcessName.ToArray());

            // Success is set regardless of the failures logged above.
            Result.State = ResultState.Success;
            return Result;
        }
    }
}
