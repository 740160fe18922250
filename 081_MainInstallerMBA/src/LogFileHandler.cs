// Setup log housekeeping (missing from the part), written from its callers in MainInstaller.cs: the Burn
// log (variable WixBundleLog) and the package logs beside it that share its name are zipped into
// <log name>.zip when setup ends and then removed; older logs of earlier runs in the temp folder go first.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace MainInstallerMBA
{
    public class LogFileHandler
    {
        public BootstrapperApplication BootstrapperApp { get; set; }

        string BundleLog => BootstrapperApp.Engine.StringVariables.Contains("WixBundleLog") ? BootstrapperApp.Engine.StringVariables["WixBundleLog"] : null;

        /// <summary>This run's logs: files in the log's folder whose names start with the log's name.</summary>
        IEnumerable<string> LogFiles()
        {
            var log = BundleLog;
            if (string.IsNullOrEmpty(log) || !Directory.Exists(Path.GetDirectoryName(log)))
                return new string[0];
            return Directory.GetFiles(Path.GetDirectoryName(log), Path.GetFileNameWithoutExtension(log) + "*.log");
        }

        public bool CreateZipLogFile()
        {
            var files = LogFiles().ToList();
            if (files.Count == 0)
                return false;
            var zip = Path.ChangeExtension(BundleLog, ".zip");
            try
            {
                File.Delete(zip);
                using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                    foreach (var file in files)
                        using (var source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        using (var target = archive.CreateEntry(Path.GetFileName(file)).Open())
                            source.CopyTo(target);
                return true;
            }
            catch (Exception ex)
            {
                BootstrapperApp.Engine.Log(LogLevel.Error, "CreateZipLogFile: " + ex.Message);
                return false;
            }
        }

        public void RemoveAllLogFiles()
        {
            foreach (var file in LogFiles())
                try { File.Delete(file); } catch (IOException) { }
        }

        /// <summary>Removes the logs and zips that earlier runs of this setup left in the temp folder.</summary>
        public void RemoveOldLogFilesInTempFolder()
        {
            var log = BundleLog;
            if (string.IsNullOrEmpty(log))
                return;
            var prefix = Path.GetFileNameWithoutExtension(log).Split('_')[0];
            foreach (var file in Directory.GetFiles(Path.GetTempPath(), prefix + "_*").Where(f => (f.EndsWith(".log") || f.EndsWith(".zip")) && !f.StartsWith(Path.ChangeExtension(log, null))))
                try { File.Delete(file); } catch (IOException) { }
        }
    }
}
