/*
 * Builds a settings backup in a temp directory, zips it and uploads the zip to an Azure blob
 * container. The constructor parses the settings once. StartBackup then runs the steps in a fixed
 * order: BackupFiles copies the listed install files, the registry is exported,
 * RemoveConnStrInWebConfig empties the connection strings in the copied Web.config, the identity
 * section is decrypted, CompressBackupFiles zips the temp directory, and the upload sends the zip.
 * Every step reads from and writes into BackupTempDir, so later steps depend on the folder layout
 * the copy step creates. StartBackup logs failures and returns false instead of throwing.
 */
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using AlmeZo.CALLEDOR.SaaSUtility.Utilities;
using AlmeZo.CALLEDOR.Utilities.AzureUtility;

namespace RenvaLia
{
    public class BackupUtility
    {
        private readonly ILog m_log = LogManager.GetLogger(typeof(BackupUtility));

        /// <summary>
        /// Parsed once in the constructor and only read afterwards; every path and credential the
        /// steps use comes from here.
        /// </summary>
        private BackupSettings m_Settings = null;
        /// <summary>
        /// Supplies the install path used by the copy and upload steps, and writes the registry
        /// export.
        /// </summary>
        private CALLEDORRegistry m_Reg = null;
        
        /// <summary>
        /// Expects the JObject that Newtonsoft produced for the untyped settings property. ToObject
        /// enforces the Required.Always attributes of BackupSettings and throws when a key is
        /// absent or null. The constructor lets that exception reach the caller rather than
        /// returning a flag.
        /// </summary>
        public BackupUtility(object settings)
        {
            var jobject = settings as JObject;
            m_Settings = jobject.ToObject<BackupSettings>();
            if (m_Settings == null)
            {
                throw new Exception("Fail to parse backup settings.");
            }
            m_Reg = new CALLEDORRegistry();
        }

        /// <summary>
        /// Returns true only when every step succeeds. An early false leaves BackupTempDir and any
        /// zip on disk; the next run clears the temp directory at its start, and
        /// CompressBackupFiles replaces the zip.
        /// </summary>
        public bool StartBackup()
        {
            m_log.DebugFormat("StartBackup: StartBackup() >>>");
            var ret = true;
            try
            {
                var maintool = new MiscUtility();

                // Remove folder of backup temp directory.
                if (Directory.Exists(m_Settings.BackupTempDir))
                {
                    // Clearing first keeps files from an earlier run out of the new zip, because
                    // the copy step only adds and overwrites files.
                    Directory.Delete(m_Settings.BackupTempDir, true);
                }

                // Backup CALLEDOR files.
                m_log.DebugFormat("StartBackup: Start to backup CALLEDOR files.");
                if (!this.BackupFiles())
                {
                    m_log.ErrorFormat("StartBackup: Fail to backup CALLEDOR files.");
                    return false;
                }
                // Backup CALLEDOR registry.
                m_log.DebugFormat("StartBackup: Start to export CALLEDOR registry.");
                // Written into the temp directory before compression so the exported registry file
                // is packed into the same zip.
                m_Reg.ExportCALLEDORRegistry(Path.Combine(m_Settings.BackupTempDir, "CALLEDOR.reg"));
                // Remove 'connectionStrings' section from backup Web.config
                m_log.DebugFormat("StartBackup: Start to remove 'connectionStrings' section from web.config.");
                // Must run after BackupFiles, because it edits the copied Web.config rather than
                // the installed one.
                if (!this.RemoveConnStrInWebConfig())
                {
                    m_log.ErrorFormat("StartBackup: Fail to remove 'connectionStrings' section from web.config.");
                    return false;
                }
                // Decrypt Web.config section
                m_log.DebugFormat("StartBackup: Start to decrypt 'system.web/identity' section of web.config");
                var encrypted_host_parts = "system.web/identity";
                // Matches the layout BackupFiles produces: paths relative to the install's parent
                // folder are kept below the temp directory.
                var config_dir = Path.Combine(m_Settings.BackupTempDir, @"Control Manager\WebUI\WebApp");
                // Runs after the connection strings are emptied and works on the same copied
                // Web.config folder.
                if (!maintool.DecryptWebConfigSection(encrypted_host_parts, config_dir))
                {
                    m_log.ErrorFormat("StartBackup: Fail to decrypt config section '{0}' of '{1}'", encrypted_host_parts, config_dir);
                    return false;
                }

                // Compress all files into one zip file.
                m_log.DebugFormat("StartBackup: Start to compress the backup files.");
                // Compression comes after all edits, so the zip holds the emptied connection
                // strings and the decrypted identity section.
                if (!this.CompressBackupFiles())
                {
                    m_log.ErrorFormat("StartBackup: Fail to compress '{0}' as '{1}'", m_Settings.BackupTempDir, m_Settings.ZipFileName);
                    return false;
                }
                // Upload .zip file to Azure storage container/
                m_log.DebugFormat("StartBackup: Start to upload the zip file to Azure storage account.");
                // On success the upload step also deletes the local zip.
                if (!this.UploadZipFIleToAzureStorageAccount())
                {
                    m_log.ErrorFormat("StartBackup: Fail to upload '{0}' to Azure storage container '{1}'", m_Settings.ZipFileName, m_Settings.ContainerName);
                    return false;
                }
                // Remove backup temp directory: its Web.config copy holds the decrypted identity section.
                Directory.Delete(m_Settings.BackupTempDir, true);
            }
            catch (Exception e)
            {
                // An exception from any step, including the registry export, ends the run with
                // false, and the temp directory is left in place.
                m_log.ErrorFormat("StartBackup: Exception={0}", e.ToString());
                ret = false;
            }
            
            m_log.DebugFormat("StartBackup: StartBackup() <<<");
            return ret;
        }

        /// <summary>
        /// Reads the backup list one line per entry, each relative to the install path, and copies
        /// it to the matching place under BackupTempDir. Destination paths come from replacing the
        /// install's parent folder with the temp directory, so the install folder's own name
        /// becomes the first level of the copy. Missing entries and failed single-file copies are
        /// only logged. False comes back only when the list file is absent or an exception escapes
        /// the loop.
        /// </summary>
        private bool BackupFiles()
        {
            m_log.DebugFormat("BackupFiles: BackupFiles() >>>");
            var ret = true;
            try
            {
                // Any '*' in an entry sends it down the wildcard branch. An entry with only '?'
                // takes the literal branch.
                Regex regex = new Regex(@"\*");

                // Read backup_list.txt for the files/folders to backup.
                if (!File.Exists(m_Settings.BackupListFile))
                {
                    m_log.ErrorFormat("BackupFiles: Cannot find backup list file '{0}'.", m_Settings.BackupListFile);
                    ret = false;
                    return ret;
                }
                // Blank lines are not skipped: Path.Combine with an empty entry gives the install
                // path itself, which exists as a directory and is then copied whole.
                var filesList = File.ReadAllLines(m_Settings.BackupListFile, Encoding.UTF8).ToList<string>();

                // Get CALLEDOR installation path.
                var calledorInstallPath = m_Reg.GetCALLEDORInstallPath();
                // Get CALLEDOR installation's parent folder.
                string parentDir = Path.GetFullPath(Path.Combine(calledorInstallPath, ".."));

                // Get backup directory.
                var backupDir = m_Settings.BackupTempDir;
                if (!Directory.Exists(backupDir))
                {
                    Directory.CreateDirectory(backupDir);
                }

                foreach (var fileItem in filesList)
                {
                    if (!regex.IsMatch(fileItem))
                    {
                        //  Copy file/folder 1-by-1.
                        var strPath = Path.GetFullPath(Path.Combine(calledorInstallPath, fileItem));
                        m_log.DebugFormat("BackupFiles: [File] strPath = {0}", strPath);
                        // Check if strPath is a directory.
                        if (Directory.Exists(strPath))
                        {
                            m_log.DebugFormat("BackupFiles: [Directory] Source path = {0}, Dest Path={1}", strPath, strPath.Replace(parentDir, backupDir));
                            // Create destination directory, CALLEDOR\backup.
                            if (!Directory.Exists(strPath.Replace(parentDir, backupDir)))
                            {
                                Directory.CreateDirectory(strPath.Replace(parentDir, backupDir));
                            }
                            // Copy files/folders
                            var subDirs = Directory.GetDirectories(strPath, "*", SearchOption.AllDirectories);
                            foreach (var itemSubDir in subDirs)
                            {
                                if (!Directory.Exists(itemSubDir.Replace(parentDir, backupDir)))
                                {
                                    Directory.CreateDirectory(itemSubDir.Replace(parentDir, backupDir));
                                }
                            }
                            var filesInDir = Directory.GetFiles(strPath, "*", SearchOption.AllDirectories);
                            foreach (var item in filesInDir)
                            {
                                
                                try
                                {
                                    // Overwrite is on, so a file already in the temp directory is
                                    // replaced. A failed file is logged and the loop continues.
                                    File.Copy(item, item.Replace(parentDir, backupDir), true);
                                }
                                catch(System.IO.FileNotFoundException e)
                                {
                                    m_log.WarnFormat("BackupFiles: File.Copy >> FileNotFound Exception = {0}", e.ToString());
                                }
                                catch(Exception e)
                                {
                                    m_log.ErrorFormat("BackupFiles: File.Copy >> Exception = {0}", e.ToString());
                                }
                            }
                        }
                        // Check if strPath is a file.
                        else if (File.Exists(strPath))
                        {
                            m_log.DebugFormat("BackupFiles: [File] Source path = {0}, Dest Path={1}", strPath, strPath.Replace(parentDir, backupDir));

                            // Create parent directory.
                            var destParent = Path.GetDirectoryName(strPath.Replace(parentDir, backupDir));
                            if (!Directory.Exists(destParent))
                            {
                                Directory.CreateDirectory(destParent);
                            }

                            // Copy file.
                            try
                            {
                                File.Copy(strPath, strPath.Replace(parentDir, backupDir), true);
                            }
                            catch (System.IO.FileNotFoundException e)
                            {
                                m_log.WarnFormat("BackupFiles: File.Copy >> FileNotFound Exception = {0}", e.ToString());
                            }
                            catch (Exception e)
                            {
                                m_log.ErrorFormat("BackupFiles: File.Copy >> Exception = {0}", e.ToString());
                            }
                        }
                        else
                        {
                            m_log.WarnFormat("BackupFiles: Cannot find file/directory '{0}'.", strPath);
                        }
                    }
                    else
                    {
                        //  Copy file that matches the wildcard.
                        m_log.DebugFormat("BackupFiles: [with wildcard] Source path = {0}", fileItem);

                        // Only the last path segment is used as the search pattern, for example
                        // Logs\*.log gives *.log.
                        var fileNameWithWildcard = Path.GetFileName(fileItem);
                        m_log.DebugFormat("BackupFiles: [with wildcard] fileNameWithWildcard = {0}", fileNameWithWildcard);

                        // Removing the pattern leaves Logs\, which combined with the install path
                        // ends in a separator, so GetDirectoryName returns that Logs folder
                        // itself.
                        var parentDir2 = Path.GetDirectoryName(Path.Combine(calledorInstallPath, fileItem.Replace(fileNameWithWildcard, String.Empty)));
                        m_log.DebugFormat("BackupFiles: [with wildcard] parentDir = {0}", parentDir2);

                        // Matching stays in that one folder; subfolders are not searched.
                        string[] matchedFiles = Directory.GetFiles(parentDir2, fileNameWithWildcard, SearchOption.TopDirectoryOnly);

                        // Uses the same parent-to-temp replacement as the literal branch, applied
                        // to the folder once instead of to each file.
                        var backupDir2 = parentDir2.Replace(parentDir, backupDir);
                        m_log.DebugFormat("BackupFiles: [with wildcard] detination folder = {0}", backupDir2);
                        // Create destination directory if not exists.
                        if(!Directory.Exists(backupDir2))
                        {
                            Directory.CreateDirectory(backupDir2);
                        }

                        foreach (var matchedFile in matchedFiles)
                        {
                            // GetFiles already returns full paths. Rebuilding both paths from the
                            // file name gives source and destination identical names.
                            var fileFullPathToCopy = Path.Combine(parentDir2, Path.GetFileName(matchedFile));
                            var fileFullPathToCopyTo = Path.Combine(backupDir2, Path.GetFileName(matchedFile));
                            m_log.DebugFormat("BackupFiles: [with wildcard] fileFullPath to copy from {0} to {1}", fileFullPathToCopy, fileFullPathToCopyTo);

                            // Check if file exists.
                            try
                            {
                                if (File.Exists(fileFullPathToCopy))
                                {
                                    File.Copy(fileFullPathToCopy, fileFullPathToCopyTo, true);
                                }
                                else
                                {
                                    m_log.WarnFormat("BackupFiles: [with wildcard] Cannot find file'{0}'.", fileFullPathToCopy);
                                }
                            }
                            catch (System.IO.FileNotFoundException e)
                            {
                                m_log.WarnFormat("BackupFiles: File.Copy >> FileNotFound Exception = {0}", e.ToString());
                            }
                            catch (Exception e)
                            {
                                m_log.ErrorFormat("BackupFiles: File.Copy >> Exception = {0}", e.ToString());
                            }
                        }
                    }
                }

                ret = true;
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("BackupFiles: Exception = {0}", e.ToString());
                ret = false;
            }

            m_log.DebugFormat("BackupFiles: BackupFiles() <<<");
            return ret;
        }



        /// <summary>
        /// Decrypts the connectionStrings section of the copied Web.config, then empties that
        /// element so the backup carries no connection strings. A missing Web.config or a missing
        /// section is only logged and still returns true. False means decryption failed or an
        /// exception occurred.
        /// </summary>
        private bool RemoveConnStrInWebConfig()
        {
            m_log.DebugFormat("RemoveConnStrInWebConfig: RemoveConnStrInWebConfig() >>>");

            var ret = true;
            try
            {
                var webConfigPath = Path.Combine(m_Settings.BackupTempDir, @"Control Manager\WebUI\WebApp\Web.config");
                if (File.Exists(webConfigPath))
                {
                    var maintool = new MiscUtility();
                    // The decrypt helper is given the folder rather than the file path, hence
                    // GetDirectoryName.
                    if (!maintool.DecryptWebConfigSection("connectionStrings", Path.GetDirectoryName(webConfigPath)))
                    {
                        m_log.ErrorFormat("RemoveConnStrInWebConfig: Fail to decrypt web.config.");
                        return false;
                    }
                    // Remove connection strings from the backup web.config
                    var xmlData = new XmlDocument();
                    xmlData.LoadXml(File.ReadAllText(webConfigPath, Encoding.UTF8));
                    XmlNode xnConnStrs = xmlData.SelectSingleNode("//configuration/connectionStrings");
                    if (xnConnStrs != null)
                    {
                        // RemoveAll drops the element's children and attributes but keeps an empty
                        // connectionStrings element, so the section still exists in the saved
                        // file.
                        xnConnStrs.RemoveAll();
                        // Saved in place over the copy under the temp directory; the installed
                        // Web.config is not written here.
                        xmlData.Save(webConfigPath);
                    }
                    else
                    {
                        m_log.WarnFormat("RemoveConnStrInWebConfig: Cannot find 'connectionStrings' section in backup web.config.");
                    }
                }
                else
                {
                    m_log.WarnFormat("RemoveConnStrInWebConfig: Cannot find backup web.config file '{0}'", webConfigPath);
                }
            }
            catch(Exception e)
            {
                m_log.ErrorFormat("RemoveConnStrInWebConfig: Exception={0}", e.ToString());
                ret = false;
            }

            m_log.DebugFormat("RemoveConnStrInWebConfig: RemoveConnStrInWebConfig() <<<");
            return ret;
        }

        /// <summary>
        /// Zips the whole temp directory to ZipFileName with entries relative to that directory,
        /// because includeBaseDirectory is false. For example, BackupTempDir\Control
        /// Manager\Web.config is stored as Control Manager\Web.config.
        /// </summary>
        private bool CompressBackupFiles()
        {
            m_log.DebugFormat("CompressBackupFiles: CompressBackupFiles() >>>");
            var ret = true;
            try
            {
                // Remove zip file if exists.
                if (File.Exists(m_Settings.ZipFileName))
                {
                    // ZipFile.CreateFromDirectory throws if the destination file already exists,
                    // so any earlier zip is deleted first.
                    File.Delete(m_Settings.ZipFileName);
                }
                // Start to compress TempDir into a zip file and save it under the configured zip file name.
                ZipFile.CreateFromDirectory(
                        m_Settings.BackupTempDir,
                        m_Settings.ZipFileName,
                        CompressionLevel.Optimal,
                        false
                        );
            }
            catch(Exception e)
            {
                m_log.ErrorFormat("CompressBackupFiles: Exception={0}", e.ToString());
                ret = false;
            }

            m_log.DebugFormat("CompressBackupFiles: CompressBackupFiles() <<<");
            return ret;
        }

        /// <summary>
        /// Uploads the zip as a blob named after the zip's file name, for example
        /// C:\out\settings.zip becomes blob settings.zip in ContainerName. A null or empty string
        /// from UploadFile counts as failure and leaves the local zip in place; otherwise the zip
        /// is deleted.
        /// </summary>
        private bool UploadZipFIleToAzureStorageAccount()
        {
            m_log.DebugFormat("UploadZipFIleToAzureStorageAccount: UploadZipFIleToAzureStorageAccount() >>>");
            var ret = true;
            try
            {
                var sysconfig = new SysConfig(m_Reg.GetCALLEDORInstallPath());
                var azureBlob = new StorageBlob(m_Settings.ContainerName, m_Settings.Account, m_Settings.Key);
                m_log.DebugFormat("UploadZipFIleToAzureStorageAccount: Upload file name={0}, Zip file path={1}", Path.GetFileName(m_Settings.ZipFileName), m_Settings.ZipFileName);

                if (string.IsNullOrEmpty(azureBlob.UploadFile(null, Path.GetFileName(m_Settings.ZipFileName), m_Settings.ZipFileName)))
                {
                    m_log.ErrorFormat("UploadZipFIleToAzureStorageAccount: Fail to upload '{0}' to Azure storage container '{1}'", m_Settings.ZipFileName, m_Settings.ContainerName);
                    ret = false;
                }
                else
                {
                    m_log.DebugFormat("UploadZipFIleToAzureStorageAccount: Upload success.");

                    // Remove ZIP file if upload succeeded.
                    if (File.Exists(m_Settings.ZipFileName))
                    {
                        File.Delete(m_Settings.ZipFileName);
                    }
                }
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("UploadZipFIleToAzureStorageAccount: Exception={0}", e.ToString());
                ret = false;
            }

            m_log.DebugFormat("UploadZipFIleToAzureStorageAccount: UploadZipFIleToAzureStorageAccount() <<<");
            return ret;
        }
        
    }
}
