/*
 * Carries out file-level install steps. It loads an XML schema whose DTD reference is made
 * absolute only while it loads, and runs a list of SQL scripts through the setup utility. It also
 * chooses an API key from two XML configs, edits one config value, unpacks a zip into a folder,
 * moves installed files or folders into place, and grants Everyone a right on a file. Each step
 * reports Success or Fail through the State of an Adapter or AdapterBase, so expected misses such
 * as a missing zip or a failed script do not throw. SqlExecute calls the installers on
 * iSetupUtility, so it needs the instance built with an ISetupUtility.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;
using RenmeNo.Attributes;
using RenmeNo.Commons;
using RenmeNo.Enums;
using RenmeNo.Interfaces;
using RenmeNo.Modules;
using RenmeNo.Repositories;
using static RenmeNo.Commons.Utility;

namespace RenmeNo.Repositories
{
    public class FileRepository : BaseLib, IFile, IFileModeType
    {
        /// <summary>
        /// With this constructor iSetupUtility stays null, so the instance suits every member
        /// except SqlExecute.
        /// </summary>
        public FileRepository(Action<LogLevelEx, string> Log) : base(Log) { }

        public ISetupUtility iSetupUtility { get; private set; }
        public FileRepository(Action<LogLevelEx, string> Log, ISetupUtility SetupUtility) : base(Log)
        {
            this.iSetupUtility = SetupUtility;
        }

        /// <summary>
        /// Rewrites the DOCTYPE on disk so its SYSTEM id is the DTD name joined to xmlPath, loads
        /// the document from that file, then writes the relative form back. For xmlPath C:\s and
        /// fileDtdName db.dtd, the text &lt;!DOCTYPE DBSchema SYSTEM "db.dtd"&gt; reads SYSTEM
        /// "C:\s\db.dtd" during the Load. If the file's DOCTYPE does not match that exact text, the
        /// Replace calls change nothing and the file is loaded as it is.
        /// </summary>
        XmlDocument IFile.SaftReadSchemaFile(string xmlPath, string fileName, string fileDtdName)
        {
            // Note. 處理Dtd的enity xml儲存機制 - start
            Func<string, string> getDtd = delegate (string i)
            {
                return String.Format("<!DOCTYPE DBSchema SYSTEM \"{0}\">", i);
            };

            var allContent = File.ReadAllText(Path.Combine(xmlPath, fileName));
            allContent = allContent.Replace(getDtd(fileDtdName), getDtd(Path.Combine(xmlPath, fileDtdName)));
            File.WriteAllText(Path.Combine(xmlPath, fileName), allContent);

            XmlDocument XMLSchema = new XmlDocument();
            XMLSchema.Load(Path.Combine(xmlPath, fileName));

            // The revert works on the in-memory text, so the file ends as it started unless it
            // already held the absolute form; in that case this step turns it into the bare name.
            allContent = allContent.Replace(getDtd(Path.Combine(xmlPath, fileDtdName)), getDtd(fileDtdName));
            File.WriteAllText(Path.Combine(xmlPath, fileName), allContent);
            // Note. 處理Dtd的enity xml儲存機制 - end

            return XMLSchema;
        }
        /// <summary>
        /// Reads readFile as one script name per line and runs distPath\&lt;name&gt;.sql through an
        /// installer picked by a case-insensitive prefix: SP_ goes to SPInstall_ShareConn, V_ or
        /// VIEW_ to installView_ShareConn, TYPE_ to installCustomType_ShareConn, TGR_ to
        /// TGRInstall_ShareConn and FN_ to FunctionInstall_ShareConn. Lines with no matching prefix
        /// are skipped and leave the previous result in place. The method returns the result of the
        /// last script run, or null when the list is empty or no line matched.
        /// </summary>
        [Secure("dbPwd")]
        AdapterBase IFile.SqlExecute(string distPath, string readFile, string dbName, string regODBC, string dbUser, string dbPwd)
        {
            string txtLine = string.Empty;
            string pszFilename = string.Empty;
            AdapterBase _adapterBase = null;

            // The delegate reads pszFilename and txtLine through its closure at call time, so both
            // are declared before the loop and set before each call.
            Func<Func<string, string, string, string, string, string, AdapterBase>, AdapterBase> _invokeFun = delegate (Func<string, string, string, string, string, string, AdapterBase> method)
            {
                return method(pszFilename, txtLine, dbName, regODBC, dbUser, dbPwd);
            };

            using (StreamReader _streamreader = new StreamReader(readFile))
            {
                while ((txtLine = _streamreader.ReadLine()) != null)
                {
                    // Example: distPath C:\sql and line sp_GetUser give C:\sql\sp_GetUser.sql, and
                    // because the compare ignores case the line goes to SPInstall_ShareConn.
                    pszFilename = Path.Combine(distPath, txtLine + ".sql");
                    if (string.Compare(txtLine, 0, "SP_", 0, "SP_".Length, true) == 0)
                    {
                        _adapterBase = _invokeFun(iSetupUtility.SPInstall_ShareConn);
                    }
                    else if ((string.Compare(txtLine, 0, "V_", 0, "V_".Length, true) == 0) || (string.Compare(txtLine, 0, "VIEW_", 0, "VIEW_".Length, true) == 0))
                    {
                        _adapterBase = _invokeFun(iSetupUtility.installView_ShareConn);
                    }
                    else if (string.Compare(txtLine, 0, "TYPE_", 0, "TYPE_".Length, true) == 0)
                    {
                        _adapterBase = _invokeFun(iSetupUtility.installCustomType_ShareConn);
                    }
                    else if (string.Compare(txtLine, 0, "TGR_", 0, "TGR_".Length, true) == 0)
                    {
                        _adapterBase = _invokeFun(iSetupUtility.TGRInstall_ShareConn);
                    }
                    else if (string.Compare(txtLine, 0, "FN_", 0, "FN_".Length, true) == 0)
                    {
                        _adapterBase = _invokeFun(iSetupUtility.FunctionInstall_ShareConn);
                    }

                    // A null result, as before any script has run, does not stop the loop; only a
                    // Fail ends the list early.
                    if (_adapterBase != null && _adapterBase.State == ResultState.Fail)
                    {
                        break;
                    }
                }
            }

            return _adapterBase;
        }
        /// <summary>
        /// Picks the API key in this order: a non-empty Value on the szNode + szApiKey node in
        /// targetPath, then the same in sourcePath, then a new uppercase GUID in the 36-character
        /// hyphenated form. When sourcePath lacks that node, a P element with Name m_apiKey and an
        /// empty Value is appended and the source document is saved over targetPath. In that case
        /// the new GUID is returned but not written to either file.
        /// </summary>
        Adapter IFile.GuaranteeSystemConfApiKey(string targetPath, string sourcePath, string szNode, string szApiKey)
        {
            XmlDocument xmlSource = new XmlDocument();
            xmlSource.Load(sourcePath);

            XmlNode xmlSourceNode = xmlSource.SelectSingleNode(szNode + szApiKey);
            if (xmlSourceNode == null)
            {
                // szNode must select an existing node in the source, because that node receives
                // the appended element.
                xmlSourceNode = xmlSource.SelectSingleNode(szNode);

                XmlElement _element = xmlSource.CreateElement("P");
                _element.SetAttribute("Name", "m_apiKey");
                _element.SetAttribute("Value", "");
                xmlSourceNode.AppendChild(_element);
                xmlSource.Save(targetPath);
            }
            else
            {
                if (File.Exists(targetPath))
                {
                    XmlDocument xmlTarget = new XmlDocument();
                    xmlTarget.Load(targetPath);

                    XmlNode xmlTargetNode = xmlTarget.SelectSingleNode(szNode + szApiKey);
                    // Both this check and the source check expect the key node to carry a Value
                    // attribute, because the Attributes indexer gives null when the attribute is
                    // absent.
                    if ((xmlTargetNode != null) && !string.IsNullOrEmpty(xmlTargetNode.Attributes["Value"].Value))
                    {
                        return new Adapter(xmlTargetNode.Attributes["Value"].Value, ResultState.Success);
                    }
                }

                if (!string.IsNullOrEmpty(xmlSourceNode.Attributes["Value"].Value))
                {
                    return new Adapter(xmlSourceNode.Attributes["Value"].Value, ResultState.Success);
                }
            }

            return new Adapter(Guid.NewGuid().ToString().ToUpper(), ResultState.Success);
        }

        /// <summary>
        /// Sets the Value attribute of the first node matching the XPath szNode and saves the whole
        /// document back over targetPath. Writing through a StreamWriter with Encoding.UTF8 puts a
        /// byte-order mark at the start of the file. A szNode that matches nothing, or a node
        /// without Value, throws a NullReferenceException at the assignment.
        /// </summary>
        [AdapterBaseErrorHandle]
        AdapterBase IFile.EditConf(string targetPath, string szNode, string szValue)
        {
            XmlDocument xmlTarget = new XmlDocument();
            xmlTarget.Load(targetPath);

            XmlNode xmlTargetNode = xmlTarget.SelectSingleNode(szNode);
            xmlTargetNode.Attributes["Value"].Value = szValue;

            using (TextWriter tw = new StreamWriter(targetPath, false, Encoding.UTF8))
            {
                xmlTarget.Save(tw);
            }

            return new AdapterBase(ResultState.Success);
        }

        /// <summary>
        /// Unpacks zipPath into extractPath, dropping PrePack/ from entry names, and deletes the
        /// zip only after every entry is extracted. A missing zip returns Fail, and so does an
        /// entry that resolves outside extractPath; in that second case the entries already
        /// extracted stay on disk and the zip is kept.
        /// </summary>
        [AdapterBaseErrorHandle]
        AdapterBase IFile.ExtractFiles(string zipPath, string extractPath)
        {
            if (!File.Exists(zipPath))
            {
                this.Log(LogLevelEx.ERROR, string.Format("[ExtractFiles] Cannot find zip package '{0}'.", zipPath));
                return new AdapterBase(ResultState.Fail);
            }

            if (!Directory.Exists(extractPath))
            {
                Directory.CreateDirectory(extractPath);
            }

            // Trailing separators are trimmed so the root compares the same with or without one.
            // The prefix adds exactly one separator back, so C:\out2\a is not taken as inside
            // C:\out.
            string _extractRoot = Path.GetFullPath(extractPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string _extractRootPrefix = _extractRoot + Path.DirectorySeparatorChar;

            using (ZipArchive _zipArchive = ZipFile.OpenRead(zipPath))
            {
                foreach (ZipArchiveEntry _entry in _zipArchive.Entries)
                {
                    // Replace removes every PrePack/ occurrence, not just a leading one, and
                    // GetFullPath resolves .. segments before the containment check. Example:
                    // extractPath C:\out and entry PrePack/bin/a.dll give C:\out\bin\a.dll, while
                    // entry ../x.dll gives C:\x.dll and is rejected.
                    string _fileToExtract = Path.GetFullPath(Path.Combine(extractPath, _entry.FullName.Replace("PrePack/", "")));

                    string _fileToExtractTrimmed = _fileToExtract.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    // The equality arm admits an entry that names the root itself, such as
                    // PrePack/ reduced to an empty string.
                    if (!string.Equals(_fileToExtractTrimmed, _extractRoot, StringComparison.OrdinalIgnoreCase)
                        && !_fileToExtract.StartsWith(_extractRootPrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        this.Log(LogLevelEx.ERROR, string.Format("[ExtractFiles] Entry '{0}' resolves outside '{1}'.", _entry.FullName, extractPath));
                        return new AdapterBase(ResultState.Fail);
                    }

                    // An entry with an empty Name is a directory entry whose full name ends in a
                    // slash, so it only creates a folder; a file entry overwrites any existing
                    // file.
                    if (!string.IsNullOrEmpty(_entry.Name))
                    {
                        string _directory = Path.GetDirectoryName(_fileToExtract);
                        if (!Directory.Exists(_directory))
                        {
                            Directory.CreateDirectory(_directory);
                        }

                        _entry.ExtractToFile(_fileToExtract, true);
                    }
                    else
                    {
                        if (!Directory.Exists(_fileToExtract))
                        {
                            Directory.CreateDirectory(_fileToExtract);
                        }
                    }
                }
            }

            if (File.Exists(zipPath))
            {
                File.Delete(zipPath);
            }

            return new AdapterBase(ResultState.Success);
        }
        /// <summary>
        /// When the two paths differ as strings, removes destDir with all its contents and moves
        /// sourceDir to that path, so sourceDir no longer exists afterwards. Identical strings
        /// leave both untouched.
        /// </summary>
        [AdapterBaseErrorHandle]
        AdapterBase IFile.InstallFileToDestination(string sourceDir, string destDir)
        {
            if (sourceDir != destDir)
            {
                if (Directory.Exists(destDir))
                {
                    Directory.Delete(destDir, true);
                }

                Directory.Move(sourceDir, destDir);
            }

            return new AdapterBase(ResultState.Success);
        }
        /// <summary>
        /// Moves every file under szDMServerDir into szBRAVIBEXDir, keeping each file's path
        /// relative to the source, then removes the source tree. A missing source is not an error
        /// and returns Success.
        /// </summary>
        [AdapterBaseErrorHandle]
        AdapterBase IFile.InstallBravibexDmFileToDestination(string szDMServerDir, string szBRAVIBEXDir)
        {
            if (Directory.Exists(szDMServerDir))
            {

                foreach (var _file in Directory.GetFiles(szDMServerDir, "*", SearchOption.AllDirectories))
                {
                    var _replaceDir = _file.Replace(szDMServerDir, "").TrimStart(Path.DirectorySeparatorChar);
                    var _destFile = Path.Combine(szBRAVIBEXDir, _replaceDir);
                    if (!Directory.Exists(Path.GetDirectoryName(_destFile)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(_destFile));
                    }
                    File.Copy(_file, _destFile, true);
                    File.Delete(_file);
                }

                foreach (var dir in Directory.GetDirectories(szDMServerDir))
                {
                    Directory.Delete(dir, true);
                }

                // This non-recursive Delete succeeds only because the files were moved and the
                // subfolders removed above; anything left inside would make it throw.
                Directory.Delete(szDMServerDir);
            }


            return new AdapterBase(ResultState.Success);

        }
        /// <summary>
        /// Moves files from sourceDir into destDir, keeping relative paths. Unlike the method
        /// above, it creates destDir first and strips the source prefix together with its
        /// separator.
        /// </summary>
        [AdapterBaseErrorHandle]
        AdapterBase IFile.InstallAcKeyFileToDestination(string sourceDir, string destDir)
        {
            if (Directory.Exists(sourceDir))
            {
                if (!Directory.Exists(destDir))
                {
                    Directory.CreateDirectory(destDir);
                }

                foreach (var _file in Directory.GetFiles(sourceDir, "*", SearchOption.AllDirectories))
                {
                    // Example: sourceDir C:\ak and file C:\ak\k\x.key give k\x.key, which lands at
                    // destDir\k\x.key.
                    var _destFile = Path.Combine(destDir, _file.Replace($"{sourceDir}{Path.DirectorySeparatorChar}", ""));

                    if (!Directory.Exists(Path.GetDirectoryName(_destFile)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(_destFile));
                    }

                    File.Copy(_file, _destFile, true);
                    File.Delete(_file);
                }

                // Recursive delete, so subfolders left in sourceDir, even emptied ones, are
                // removed after the files move.
                Directory.Delete(sourceDir, true);
            }

            return new AdapterBase(ResultState.Success);

        }
        /// <summary>
        /// Despite the parameter names, both arguments are file paths: the file at sourceDir is
        /// copied over destDir and then deleted. This is a move that replaces an existing target,
        /// and a missing source still returns Success.
        /// </summary>
        [AdapterBaseErrorHandle]
        AdapterBase IFile.InstallUiFileToDestination(string sourceDir, string destDir)
        {
            if (File.Exists(sourceDir))
            {
                File.Copy(sourceDir, destDir, true);
                File.Delete(sourceDir);
            }
            return new AdapterBase(ResultState.Success);
        }

        /// <summary>
        /// Grants the given rights to the Everyone group (WorldSid) on an existing file; a missing
        /// file returns Success with no change. AccessControlModification.Set replaces the Everyone
        /// allow rules already on the file instead of adding to them. If ModifyAccessRule reports
        /// failure, nothing is written and the adapter carries Fail with a message.
        /// </summary>
        Adapter IFileModeType.AddPermission(string strPath, System.Security.AccessControl.FileSystemRights rights)
        {
            Adapter adapter = new Adapter(ResultState.Success);

            if (File.Exists(strPath))
            {
                System.Security.AccessControl.FileSystemAccessRule fileSysmAccessRule = 
                    new System.Security.AccessControl.FileSystemAccessRule(
                        new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null),
                        rights,
                        System.Security.AccessControl.AccessControlType.Allow
                     );

                bool bAddSuccess = false;
                FileInfo fileInfo = new FileInfo(strPath);
                // The rule is changed on the returned security object, which is then written
                // back to the file.
                System.Security.AccessControl.FileSecurity fileSecurity = fileInfo.GetAccessControl(System.Security.AccessControl.AccessControlSections.Access);
                fileSecurity.ModifyAccessRule(System.Security.AccessControl.AccessControlModification.Set, fileSysmAccessRule, out bAddSuccess);
                if (bAddSuccess)
                {
                    fileInfo.SetAccessControl(fileSecurity);
                }

                if (!bAddSuccess)
                {
                    adapter.State = ResultState.Fail;
                    adapter.Outstring = $"Fail to add permission '{rights.ToString()}' to file '{strPath}'";
                }
            }
            return adapter;

        }
    }
}
