/*
 * Contract for running the external commands an install needs, one method per tool. Every method
 * except KillProcesses returns an IExecBaseCommand, whose Exec gives the outcome.
 */
namespace RenmeNo.Interfaces
{
    public interface IExecCommand
    {
        IExecBaseCommand OdbcConf(string OdbcConfType, string args);
        /// <summary>
        /// Two SQLExecutor overloads. This one takes a list file, a script folder and a type map
        /// file, and the next takes one full-path file. Both accept a server, database and login,
        /// or IsWinAuth.
        /// </summary>
        IExecBaseCommand SQLExecutor(string executeExePath, string szSPListFileName, string szSPFilesFolderPath, string szUDTypeMapFilePath, string szServerName,
            string szDBName, string szUID, string szPWD, bool IsWinAuth);
        IExecBaseCommand SQLExecutor(string excuteExePath, string szFullPathFileName, string szServerName, string szDBName, string szUID, string szPWD, bool IsWinAuth);
        IExecBaseCommand CMEF_Manager(string szSourcePath, string szBatchFile, bool isDefineDatasourceXML, bool isMigrate, string szDsn, string szUID, string szPWD, string szDBName,
            string szServerName, bool isWinAuth);
        IExecBaseCommand ExecAspnet_regiis(string args);
        IExecBaseCommand WGF_Manager(string szBatchPath, string destDir, Enums.WGFMode wGFMode);
        IExecBaseCommand TriggerMigrationJobExecutor(string exeFolder, string parameters);
        /// <summary>
        /// dict defaults to null, so callers with no extra settings may leave it out.
        /// </summary>
        IExecBaseCommand ServiceManager(string serviceStatus, string serviceName, System.Collections.Generic.IDictionary<string, string> dict = null);
        /// <summary>
        /// params lets callers pass any number of process names, including none.
        /// </summary>
        void KillProcesses(params string[] name);
        IExecBaseCommand RegisterDotNetAssembly(string args);
        IExecBaseCommand UninstallBRAVIBEX(string fileName, string args);
    }
}
