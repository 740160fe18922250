/*
 * Builds command lines for external tools and runs them, logging their output. Each builder method
 * fills the shared process field with start info, sometimes with a masked log form of the
 * arguments. It subscribes Process_OnProcessed and returns this instance, so the caller then reads
 * Exec on the same object. Exec starts the process, streams its output and error lines to the log,
 * waits for exit and returns a Pass or Fail Adapter chosen by the expect flag. Reading Exec before
 * any builder has set a file name and arguments returns a Fail result. EncodeArgText escapes
 * values placed inside quoted arguments, with extra caret escaping for cmd.exe.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using RenmeNo.Attributes;
using RenmeNo.Commons;
using RenmeNo.Enums;
using RenmeNo.Extension;
using RenmeNo.Interfaces;
using RenmeNo.Modules;

namespace RenmeNo.Repositories
{
    public class ExecCommandRepository : BaseLib, IExecCommand, IExecBaseCommand
    {
        /// <summary>
        /// Holds the start info, log text and results of the command being built; every builder and
        /// Exec share it, so one instance prepares one command at a time.
        /// </summary>
        private ProcessStartInfoEx process { get; set; }
        /// <summary>
        /// Starts false and is set only by Process_OnProcessed, which makes it true when the exit
        /// code is 0; Exec reads it to choose Pass or Fail.
        /// </summary>
        private bool expect { get; set; }
        public ExecCommandRepository(Action<LogLevelEx, string> Log) : base(Log)
        {
            process = new ProcessStartInfoEx();
            expect = false;
        }
        /// <summary>
        /// Only Batch changes the path through EncodeArgText, so NotNeedEncode gets the same three
        /// base encodings as Executor.
        /// </summary>
        public enum EncodeArgType
        {
            Executor,
            Batch,
            NotNeedEncode
        }
        Adapter IExecBaseCommand.Exec
        {
            get
            {
                // Both a file name and non-empty arguments are required, so a command built with
                // empty args also ends here as a failure.
                if (process == null || process.Info == null || string.IsNullOrEmpty(process.Info.FileName) || string.IsNullOrEmpty(process.Info.Arguments))
                {
                    return new Adapter(LogFormatManager.ExecProcessNull, ResultState.Fail);
                }

                // LogFormat is preferred so that commands built with a password log the masked
                // form instead of the real argument line.
                string LogContent = !string.IsNullOrEmpty(process.LogFormat) ? process.LogFormat : process.Info.Arguments;
                Log(LogLevelEx.DEFAULT, string.Format(LogFormatManager.ExecStart, process.Info.FileName, LogContent));
                // Redirection must be on before Start for the BeginOutputReadLine and
                // BeginErrorReadLine calls below; the encodings are set here too because not every
                // builder sets them.
                process.Info.RedirectStandardError = true;
                process.Info.RedirectStandardOutput = true;
                process.Info.StandardErrorEncoding = Encoding.UTF8;
                process.Info.StandardOutputEncoding = Encoding.UTF8;
                var proc = new Process()
                {
                    StartInfo = process.Info
                };
                proc.Start();
                // The id is copied into a local so each logged line carries the process id.
                var _processID = proc.Id;

                // Handlers are attached before the matching Begin call, which is what starts the
                // asynchronous reading, so early lines reach the log; empty lines and the
                // end-of-stream null are skipped.
                proc.OutputDataReceived += (sender, e) => 
                {
                    if (!string.IsNullOrEmpty(e.Data))
                        Log(LogLevelEx.DEFAULT, string.Format(LogFormatManager.OutputDataReceived, _processID.ToString(), e.Data));
                };
                proc.BeginOutputReadLine();
                proc.ErrorDataReceived += (sender, e) => 
                {
                    if (!string.IsNullOrEmpty(e.Data))
                        Log(LogLevelEx.ERROR, string.Format(LogFormatManager.ErrorDataReceived, _processID.ToString(), e.Data));
                };
                proc.BeginErrorReadLine();

                // No timeout: Exec blocks until the tool exits.
                proc.WaitForExit();

                string StandardOutput = string.Empty,
                    StandardError = string.Empty;
                // Each read is wrapped so a failure leaves the string empty instead of failing the
                // whole command.
                try
                {
                    StandardOutput = proc.StandardOutput.ReadToEnd();
                }
                catch (Exception) { }
                try
                {
                    StandardError = proc.StandardOutput.ReadToEnd();
                }
                catch (Exception) { }

                process.StandardOutput = StandardOutput;
                process.StandardError = StandardError;
                process.ExitCode = proc.ExitCode;
                process.Dispose();
                // With expect true the result is Pass with an empty message; otherwise Fail with
                // exit code and text, e.g. exit code 1 gives a message starting "Exec Fail,
                // ExitCode : 1".
                var result = new Adapter(expect ? string.Empty : string.Format("Exec Fail, ExitCode : {0}\r\nOutput : {1}\r\nErrorMsg : {2}", process.ExitCode, StandardOutput, StandardError), expect ? ResultState.Pass : ResultState.Fail);
                Log(LogLevelEx.DEFAULT, string.Format(LogFormatManager.ExecEnd, process.Info.FileName, LogContent, result.JsonConvertTo()));
                return result;
            }
        }
        /// <summary>
        /// Order matters: backslashes before quotes are doubled first, then quotes are doubled,
        /// then trailing backslashes are doubled. Tracing a\"b: the first step gives a\\"b, quote
        /// doubling gives a\\""b, and there is no trailing run.
        /// </summary>
        public string EncodeArgText(string original, EncodeArgType type = EncodeArgType.Executor)
        {
            string result = original;
            result = TryEncodeSlashesFollowedByQuotes(result);
            result = TryEncodeQuotes(result);
            result = TryEncodeLastSlash(result);
            if (type == EncodeArgType.Batch)
            {
                // Carets are escaped first; doing it later would double the carets just added
                // before &, >, < and |. Example: x&y^ becomes x&y^^, then x^&y^^.
                result = TryEncodeCaret(result);
                result = TryEncodeAmpersand(result);
                result = TryEncodeRightAngle(result);
                result = TryEncodeLeftAngle(result);
                result = TryEncodeVerticalBar(result);
            }
            return result;
        }

        private string TryEncodeVerticalBar(string result)
        {
            return result.Replace("|", "^|");
        }

        private string TryEncodeLeftAngle(string result)
        {
            return result.Replace("<", "^<");
        }

        private string TryEncodeRightAngle(string result)
        {
            return result.Replace(">", "^>");
        }

        private string TryEncodeAmpersand(string result)
        {
            return result.Replace("&", "^&");
        }

        private string TryEncodeCaret(string result)
        {
            return result.Replace("^", "^^");
        }

        /// <summary>
        /// Matches a run of one or more backslashes ending in a quote, doubles the run and keeps
        /// one quote for TryEncodeQuotes, so two backslashes plus a quote become four backslashes
        /// plus a quote.
        /// </summary>
        private string TryEncodeSlashesFollowedByQuotes(string original)
        {
            string pattern = @"\\+" + "\"";
            return Regex.Replace(original, pattern, match =>
            {
                string oldStr = match.ToString();
                string offsetStr = oldStr.Remove(oldStr.Length - 1);
                return offsetStr + offsetStr + "\"";
            });
        }

        private string TryEncodeQuotes(string original)
        {
            return original.Replace("\"", "\"\"");
        }

        /// <summary>
        /// Doubles a backslash run at the end of the value, so a closing quote added after it stays
        /// a quote: C:\dir\ becomes C:\dir\\.
        /// </summary>
        private string TryEncodeLastSlash(string original)
        {
            string pattern = @"\\+" + "$";
            return Regex.Replace(original, pattern, match =>
            {
                string oldStr = match.ToString();
                return oldStr + oldStr;
            });
        }

        /// <summary>
        /// Matches the OnProcessed signature; only the exit code is used.
        /// </summary>
        private void Process_OnProcessed(int exitCode, string StandardOutput, string StandardError)
        {
            expect = exitCode == 0;
        }
        IExecBaseCommand IExecCommand.OdbcConf(string OdbcConfType, string args)
        {
            // OdbcConfType is used as the executable name, and args are passed through without
            // encoding.
            process.Info = new ProcessStartInfo(OdbcConfType, args) { CreateNoWindow = true, UseShellExecute = false, StandardOutputEncoding = Encoding.UTF8, StandardErrorEncoding = Encoding.UTF8, Verb = "runas" };
            process.OnProcessed += this.Process_OnProcessed;
            return this;

        }
        [Secure("szPWD")]
        IExecBaseCommand IExecCommand.SQLExecutor(string executeExePath, string szSPListFileName, string szSPFilesFolderPath, string szUDTypeMapFilePath, string szServerName, string szDBName, string szUID, string szPWD, bool IsWinAuth)
        {
            // One template builds both the real argument line and the masked log text from
            // whichever password it is given. The password goes through Executor encoding because
            // it sits inside quotes, and IsWinAuth selects Win or SQL.
            Func<string, string> FormatMsg = new Func<string, string>((Pwd) => { return string.Format("-list=\"{0}\" -dir=\"{1}\" -ref=\"{2}\" -ServerName=\"{3}\" -Auth=\"{4}\" -DBName=\"{5}\" -u=\"{6}\" -p=\"{7}\" -d=\"C:\\TMCM_SQLExecutor.log\"", szSPListFileName, szSPFilesFolderPath, szUDTypeMapFilePath, szServerName, IsWinAuth ? "Win" : "SQL", szDBName, szUID, EncodeArgText(Pwd, EncodeArgType.Executor)); });

            process.LogFormat = FormatMsg(szPWD.Mask());
            // An empty executeExePath runs the tool by bare name; otherwise the name is joined to
            // that folder.
            process.Info = new ProcessStartInfo(string.IsNullOrEmpty(executeExePath) ? "SQLExecutor.NET.exe" : Path.Combine(executeExePath, "SQLExecutor.NET.exe"), FormatMsg(szPWD)) { CreateNoWindow = true, UseShellExecute = false, StandardOutputEncoding = Encoding.UTF8, StandardErrorEncoding = Encoding.UTF8, Verb = "runas" };
            process.OnProcessed += this.Process_OnProcessed;
            return this;
        }
        [Secure("szPWD")]
        IExecBaseCommand IExecCommand.SQLExecutor(string excuteExePath, string szFullPathFileName, string szServerName, string szDBName, string szUID, string szPWD, bool IsWinAuth)
        {

            // Single-script form: -f passes one file path where the other overload passes list,
            // dir and ref values.
            Func<string, string> FormatMsg = new Func<string, string>((Pwd) => { return string.Format("-f=\"{0}\" -ServerName=\"{1}\" -Auth=\"{2}\" -DBName=\"{3}\" -u=\"{4}\" -p=\"{5}\" -d=\"C:\\TMCM_SQLExecutor.log\"", szFullPathFileName, szServerName, IsWinAuth ? "Win" : "SQL", szDBName, szUID, EncodeArgText(Pwd, EncodeArgType.Executor)); });

            process.LogFormat = FormatMsg(szPWD.Mask());
            process.Info = new ProcessStartInfo(string.IsNullOrEmpty(excuteExePath) ? "SQLExecutor.NET.exe" : Path.Combine(excuteExePath, "SQLExecutor.NET.exe"), FormatMsg(szPWD)) { CreateNoWindow = true, UseShellExecute = false, StandardOutputEncoding = Encoding.UTF8, StandardErrorEncoding = Encoding.UTF8, Verb = "runas" };
            process.OnProcessed += this.Process_OnProcessed;
            return this;
        }
        [Secure("szPWD")]
        IExecBaseCommand IExecCommand.CMEF_Manager(string szSourcePath, string szBatchFile, bool isDefineDatasourceXML, bool isMigrate, string szDsn, string szUID, string szPWD, string szDBName, string szServerName, bool isWinAuth)
        {
            // Runs a batch file through cmd.exe /c with ten quoted arguments, the whole line
            // wrapped in one more pair of quotes so cmd removes only that outer pair. Paths become
            // absolute relative to the current directory, flags become 1 or 0, and the password
            // takes Batch encoding because cmd treats ^ & < > | specially.
            Func<string, string> FormatMsg = new Func<string, string>((Pwd) => { return @"/c " + "\"" + string.Format(@"""{0}"" ""{1}"" ""{2}"" ""{3}"" ""{4}"" ""{5}"" ""{6}"" ""{7}"" ""{8}"" ""{9}""", Path.GetFullPath(Path.Combine(szSourcePath, szBatchFile)), Path.GetFullPath(szSourcePath), isDefineDatasourceXML ? "1" : "0", isMigrate ? "1" : "0", szDsn, szUID, EncodeArgText(Pwd, EncodeArgType.Batch), szDBName, szServerName, isWinAuth ? "win" : "sql") + "\""; });

            process.LogFormat = FormatMsg(szPWD.Mask());
            process.Info = new ProcessStartInfo("cmd.exe", FormatMsg(szPWD)) { CreateNoWindow = true, UseShellExecute = false, StandardOutputEncoding = Encoding.UTF8, StandardErrorEncoding = Encoding.UTF8, Verb = "runas" };
            process.OnProcessed += this.Process_OnProcessed;
            return this;
        }
        IExecBaseCommand IExecCommand.ExecAspnet_regiis(string args)
        {
            process.Info = new ProcessStartInfo("aspnet_regiis.exe", args) { CreateNoWindow = true, UseShellExecute = false, StandardOutputEncoding = Encoding.UTF8, StandardErrorEncoding = Encoding.UTF8, Verb = "runas" };
            process.OnProcessed += this.Process_OnProcessed;
            return this;
        }

        IExecBaseCommand IExecCommand.WGF_Manager(string szBatchPath, string destDir, WGFMode wGFMode)
        {
            //for avoid Path Space issues.
            string innerCmdStr = "\"" + szBatchPath + "\" \"" + destDir + "\" " + wGFMode;
            // The outer quotes are added after the inner ones so cmd /c strips this pair and keeps
            // the quoted batch path and folder intact; wGFMode is appended by its enum text.
            innerCmdStr = "\"" + innerCmdStr + "\"";
            string cmdStr = "/c " + innerCmdStr;
            process.Info = new ProcessStartInfo("cmd.exe", cmdStr) { CreateNoWindow = true, UseShellExecute = false, StandardOutputEncoding = Encoding.UTF8, StandardErrorEncoding = Encoding.UTF8, Verb = "runas" };
            process.OnProcessed += this.Process_OnProcessed;
            return this;

        }
        IExecBaseCommand IExecCommand.TriggerMigrationJobExecutor(string exeFolder, string parameters)
        {
            //for avoid Path Space issues.
            string innerCmdStr = "\"" + Path.Combine(exeFolder, "MigrationJobExecutor.NET.exe") + "\" " + parameters;
            innerCmdStr = "\"" + innerCmdStr + "\"";
            string cmdStr = "/c " + innerCmdStr;
            process.Info = new ProcessStartInfo("cmd.exe", cmdStr) { CreateNoWindow = true, UseShellExecute = false, Verb = "runas" };
            process.OnProcessed += this.Process_OnProcessed;
            return this;
        }

        IExecBaseCommand IExecCommand.ServiceManager(string serviceStatus, string serviceName, IDictionary<string, string> dict)
        {
            // sc handles Create, config and Delete; any other status, compared case-sensitively
            // with the enum names, goes to net. Example: Create with {binPath: X} gives sc Create
            // "svc" binPath="X".
            string actionCMDStr = serviceStatus == ServiceStatus.Create.ToString() || serviceStatus == ServiceStatus.config.ToString() || serviceStatus == ServiceStatus.Delete.ToString() ? "sc" : "net";
            string argsStr = $"{serviceStatus} \"{serviceName}\" ";
            if (dict != null && dict.Count > 0)
                foreach (var item in dict)
                {
                    argsStr += $"{item.Key}=\"{item.Value}\" ";
                }
            // Removes the space left after the last pair, or after the service name when dict is
            // null or empty.
            argsStr = argsStr.TrimEnd(' ');
            process.Info = new ProcessStartInfo(actionCMDStr, argsStr) { CreateNoWindow = true, UseShellExecute = false, StandardOutputEncoding = Encoding.UTF8, StandardErrorEncoding = Encoding.UTF8, Verb = "runas" };
            process.OnProcessed += this.Process_OnProcessed;
            return this;
        }
        void IExecCommand.KillProcesses(params string[] name)
        {
            // Matches exact ProcessName values, which carry no .exe suffix; a process that cannot
            // be killed or has already exited is skipped silently.
            foreach (var proc in Process.GetProcesses().Where(i => name.Any(j => j == i.ProcessName)))
            {
                try
                {
                    proc.Kill();
                }
                catch (Exception)
                {
                }
            }
        }
        IExecBaseCommand IExecCommand.RegisterDotNetAssembly(string args)
        {
            // Regasm is taken from the running runtime's directory, so it belongs to the runtime
            // this process uses.
            var fileName = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "Regasm.exe");
            process.Info = new ProcessStartInfo(fileName, args) { CreateNoWindow = true, UseShellExecute = false, StandardOutputEncoding = Encoding.UTF8, StandardErrorEncoding = Encoding.UTF8, Verb = "runas" };
            process.OnProcessed += this.Process_OnProcessed;
            return this;
        }
        IExecBaseCommand IExecCommand.UninstallBRAVIBEX(string fileName, string args)
        {
            // fileName and args are run exactly as given, with no encoding.
            process.Info = new ProcessStartInfo(fileName, args) { CreateNoWindow = true, UseShellExecute = false, StandardOutputEncoding = Encoding.UTF8, StandardErrorEncoding = Encoding.UTF8, Verb = "runas" };
            process.OnProcessed += this.Process_OnProcessed;
            return this;
        }
    }
}
