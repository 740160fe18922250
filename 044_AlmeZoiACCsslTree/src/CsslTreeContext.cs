/*
 * Prepares a working directory for an external selector extraction tool and opens CsslTree
 * instances over that tool's output. The nested builder collects a context path, a log file and a
 * rolling flag, and BuildContext calls Init. Init creates or resolves the directory, unpacks the
 * tool from an embedded zip, rewrites its NLog.config and reopens the extracted files read-only.
 * OpenTree runs the tool on a source file and captures its standard output in a delete-on-close
 * selectors file wrapped in a StreamTokenizer. Extracted files, tokenizers and trees all live in
 * one disposables list, which Dispose empties before deleting any directory the context created
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Xml;
using JetBrains.Annotations;
using AlmeZo.iAC.CsslTree.Util;

namespace AlmeZo.iAC.CsslTree {
    public class CsslTreeContext : IDisposable {
        /// <summary>
        /// Init forces this to false when it chooses a log file inside a temporary directory that
        /// is deleted on disposal.
        /// </summary>
        private bool _enableLogRolling = true;
        private string _contextPath;
        private bool _removeContextPath;
        private string _logFile;

        /// <summary>
        /// Holds extracted tool files, tokenizers and open trees. Trees and tokenizers remove
        /// themselves from it through their dispose callbacks.
        /// </summary>
        private readonly List<IDisposable> _disposables = new List<IDisposable>();

        /// <summary>
        ///     Fluent builder to build the <see cref="CsslTreeContext" />.
        /// </summary>
        [UsedImplicitly]
        public class BuilderImplementation {
            /// <summary>
            /// The builder is single-use: BuildContext sets this to null, so a second call throws.
            /// </summary>
            private CsslTreeContext _context = new CsslTreeContext();

            internal BuilderImplementation() {
            }

            /// <summary>
            ///     Specifies the work area where all extracted binaries are placed.
            /// </summary>
            /// <remarks>
            ///     If not specified, a random temp directory is created, containing the log file unless one is
            ///     specified, and all files are cleaned up when disposed. If path is specified
            ///     <see cref="CsslTreeContext" /> will still clean up resources on disposal, however files are kept.
            /// </remarks>
            public BuilderImplementation ContextPath(string path) {
                // Null is accepted and leaves the path unset, which makes Init create a temporary
                // directory. Any other value is made absolute and must already exist.
                if (path != null) {
                    path = Path.GetFullPath(path);
                    if (!Directory.Exists(path)) {
                        throw new ArgumentException($"The specified directory {path} does not exist");
                    }
                }
                _context._contextPath = path;

                return this;
            }

            /// <summary>
            ///     Specifies the log file location of the extracting tool. If not specified, a file named
            ///     messages.log within the context directory is used.
            /// </summary>
            /// <remarks>
            ///     If neither this nor the context path is specified, a random temp directory is created
            ///     containing the log file, and all files are cleaned up when disposed.
            /// </remarks>
            public BuilderImplementation LogFile(string logFile) {
                // Only the parent directory has to exist; the log file itself may be missing.
                if (logFile != null) {
                    logFile = Path.GetFullPath(logFile);
                    var parent = Path.GetDirectoryName(logFile);
                    if (!Directory.Exists(parent)) {
                        throw new ArgumentException($"The specified directory {parent} does not exist");
                    }
                }
                _context._logFile = logFile;

                return this;
            }

            /// <summary>
            ///     Controls log rolling of the log file. Has no effect when neither <see cref="LogFile"/> nor
            /// <see cref="ContextPath"/> was called with a non-null argument.
            /// </summary>
            public BuilderImplementation EnableLogRolling(bool enable) {
                _context._enableLogRolling = enable;
                return this;
            }

            /// <summary>
            /// Construct the context.
            /// </summary>
            public CsslTreeContext BuildContext() {
                if (_context == null) {
                    throw new InvalidOperationException("Context is already built.");
                }
                var result = _context.Init();
                _context = null;

                return result;
            }
        }

        [NotNull]
        public static BuilderImplementation Builder => new BuilderImplementation();

        /// <summary>
        /// Returns the full path to the context directory.
        /// </summary>
        [NotNull]
        public string ContextPath => _contextPath;

        /// <summary>
        /// Returns a value indicating if the context directory is removed on disposal.
        /// </summary>
        public bool IsContextPathRemoved => _removeContextPath;
        [NotNull]
        public string LogFile => _logFile;

        public bool EnableLogRolling => _enableLogRolling;

        /// <summary>
        /// Read lazily from disk on each enumeration. Yields nothing until the tool has created the
        /// log file.
        /// </summary>
        [NotNull]
        public IEnumerable<string> LogLines => File.Exists(LogFile) ? File.ReadLines(LogFile) : Enumerable.Empty<string>();

        /// <summary>
        /// The finalizer disposes only when Dispose was never called, because Dispose suppresses
        /// finalization.
        /// </summary>
        ~CsslTreeContext() {
            DoDispose();
        }
        public void Dispose() {
            GC.SuppressFinalize(this);
            DoDispose();
        }

        /// <summary>
        /// Dispose all disposable objects created by the context.
        /// </summary>
        private void DoDispose() {
            Exception lastException = null;
            // Iterates over a copy because disposing a tree or tokenizer calls back into
            // _disposables.Remove, which would otherwise change the list during the loop. A
            // failure does not stop the remaining disposals.
            _disposables.ToList().ForEach(it => {
                try {
                    it.Dispose();
                } catch (Exception ex) {
                    lastException = ex;
                }
            });
            _disposables.Clear();

            // The directory is deleted only when Init created it as a temporary directory; a
            // caller-supplied path is left on disk.
            if (_removeContextPath && Directory.Exists(_contextPath)) {
                Directory.Delete(_contextPath, true);
            }

            // Only the last failure is kept as the inner exception, and it is thrown after all
            // cleanup has finished.
            if (lastException != null) {
                throw new Exception("Failed disposing CsslTreeContext entirely.", lastException);
            }
        }

        private CsslTreeContext Init() {
            // Releases anything held from a previous Init before resources are set up again.
            Dispose(); // initialize means re-initialize this bit too.

            // Setup context path before anything else.
            if (_contextPath == null) {
                // GetTempFileName creates an empty file with a unique name; deleting it and
                // creating a directory of the same name gives a unique temporary directory.
                var tempFile = Path.GetTempFileName();
                File.Delete(tempFile);
                _contextPath = Directory.CreateDirectory(tempFile).FullName;
                _removeContextPath = true;
            }
            _contextPath = Path.GetFullPath(_contextPath);

            // Setup logfile path before anything else.
            if (_logFile == null) {
                _logFile = Path.Combine(_contextPath, "messages.log");
                if (_removeContextPath) _enableLogRolling = false;
            }
            _logFile = Path.GetFullPath(_logFile);

            // Unpacking has to come first, because SetupLogging edits the extracted NLog.config
            // through its writable stream.
            UnpackEmbeddedTools();
            SetupLogging();

            // Reopen all extracted files as read-only.
            var reopened = _disposables.Select(it => {
                var fs = it as FileStream;
                if (fs == null) return it;
                fs.Dispose();
                return (IDisposable) new FileStream(fs.Name, FileMode.Open, FileAccess.Read, FileShare.Read);
            }).ToList();

            _disposables.Clear();
            _disposables.AddRange(reopened);

            // An empty list means no archive entry was written into the context directory.
            if (_disposables.Count == 0) {
                throw new Exception("Embedded 'iac-source-selector-extractor' not found.");
            }
            return this;
        }


        public CsslTree OpenTree([NotNull] string sourceFile) {
            // The onDispose callback removes the tree from the list, so a tree the caller has
            // disposed is not disposed again when the context is disposed.
            var tree = new CsslTree(
                source: GetExtractedSelectors(sourceFile), 
                lastModified: File.GetLastWriteTime(sourceFile), 
                onDispose: (self) => _disposables.Remove(self));
            _disposables.Add(tree);
            return tree;
        }

        [NotNull]
        private StreamTokenizer GetExtractedSelectors(string sourceFile) {
            var sourceName = Path.GetFileNameWithoutExtension(sourceFile);
            // Path.GetFileNameWithoutExtension returns null only for a null path, so this check
            // also rejects a null argument.
            if (!File.Exists(sourceFile) || sourceName == null) {
                throw new ArgumentException($"{sourceFile} does not exist.");
            }
            // For example, a source "D:\in\site.iac" maps to "<context>\site.selectors.mjson".
            var selectorsFile = Path.Combine(_contextPath, 
                $"{sourceName}.selectors.mjson");

            // Selectors for a source are extracted only once while their tokenizer is still open.
            // A later OpenTree for a source with the same file name reuses that tokenizer.
            var selectorsTokenizer = _disposables.OfType<StreamTokenizer>()
                .FirstOrDefault(it => ((it.Input as FileStream)?.Name == selectorsFile));

            if (selectorsTokenizer == null) {
                try {
                    // DeleteOnClose removes the selectors file as soon as the stream closes.
                    // OpenOrCreate may open content left from an earlier run, which is why the
                    // stream is truncated next.
                    selectorsTokenizer = new StreamTokenizer(new FileStream(selectorsFile,
                        FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read,
                        bufferSize: 8192, options: FileOptions.DeleteOnClose | FileOptions.SequentialScan), null);

                    // Removes the tokenizer from the context list once it is disposed, so the
                    // context does not dispose it again.
                    selectorsTokenizer.OnDispose = 
                        () => _disposables.Remove(selectorsTokenizer);

                    selectorsTokenizer.Input.Position = 0;
                    selectorsTokenizer.Input.SetLength(0);

                    ExtractedSelectors(sourceFile, selectorsTokenizer.Input);
                } finally {
                    // The tokenizer is registered even when extraction throws, so the context
                    // still disposes it and its file is deleted.
                    if (selectorsTokenizer != null)
                        _disposables.Add(selectorsTokenizer);
                }
            }
            return selectorsTokenizer;
        }

        private void ExtractedSelectors(string sourceFile, Stream selectorsStream) {
            // Arguments are joined with spaces, and only the input path is quoted. The working
            // directory is the context path, where the extracted files live.
            using (var proc = Process.Start(new ProcessStartInfo {
                CreateNoWindow = true, UseShellExecute = false, RedirectStandardError = true,
                RedirectStandardOutput = true,
                WorkingDirectory = _contextPath,
                FileName = Path.Combine(_contextPath, "iac-source-selector-extractor.exe"),
                Arguments = string.Join(" ", "--input", $"\"{sourceFile}\"",
                "-c", "category", "-c", "vendor", "-c", "application",
                "-c", "version", "-c", "airscore", "-c", "usage")
            })) {
                if (proc == null) {
                    throw new Exception($"Failed starting 'iac-source-selector-extractor.exe' on {sourceFile}");
                }
                selectorsStream.Position = 0;
                selectorsStream.SetLength(0);
                try {
                    // Standard error is drained into Stream.Null, so a full pipe buffer cannot
                    // block the tool.
                    proc.StandardError.BaseStream.CopyToAsync(Stream.Null);
                    using (var stdOut = proc.StandardOutput.BaseStream)
                    using (var copyTask = stdOut.CopyToAsync(selectorsStream)) {
                        // Waits up to 300 seconds for the tool to exit, then waits for the copy
                        // task so that all standard output has reached the selectors stream.
                        if (!proc.WaitForExit(300 * 1000))
                            throw new Exception(
                                $"Process [{String.Join(", ", proc.StartInfo.Arguments)}] caused a timeout.");
                        copyTask.Wait();
                    }
                    // Truncates to the bytes actually written and rewinds so the tokenizer can
                    // read from the start.
                    selectorsStream.SetLength(selectorsStream.Position);
                    selectorsStream.Position = 0;
                } finally {
                    // After a timeout or other failure, the tool gets 5 more seconds to exit
                    // before it is killed.
                    if (!proc.HasExited) {
                        if (!proc.WaitForExit(5 * 1000)) {
                            proc.Kill();
                        }
                    }
                    if (proc.WaitForExit(5 * 1000) && proc.ExitCode != 0) {
                        throw new Exception($"Process [{String.Join(", ", proc.StartInfo.Arguments)}] " +
                            $"returned with exit code {proc.ExitCode}.\r\n" +
                            "Last 20 LogLines:\r\n" +
                            $"{String.Join("\r\n", LogLines.Skip(Math.Max(0, LogLines.Count() - 20)))}");
                    }
                }
            }
        }

        private void UnpackEmbeddedTools() {
            // Uses Stream.Null when the resource is not embedded.
            using (var resourceStream =
                Assembly.GetExecutingAssembly().GetManifestResourceStream(
                    $"{typeof(CsslTreeContext).Namespace}.Resources.iAC.SourceSelectorExtractor.zip") ??
                Stream.Null) {
                using (var archive = new ZipArchive(resourceStream)) {
                    foreach (var entry in archive.Entries) {
                        if (entry.Name != null) {
                            // Path.GetFileName drops any folders inside the archive, so every file
                            // lands directly in the context directory.
                            var path = Path.GetFullPath(Path.Combine(_contextPath, Path.GetFileName(entry.Name)));
                            // A directory entry has an empty name, so its path resolves to the
                            // context directory itself and is skipped. The prefix test keeps every
                            // written file inside the context directory.
                            if (path.StartsWith(_contextPath) && path != _contextPath) {
                                var file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                                // The stream is registered before copying, so it is disposed later
                                // even if the copy fails.
                                _disposables.Add(file);
                                using (var stream = entry.Open()) {
                                    // Truncation first, so a longer file already in a reused
                                    // context directory does not keep trailing bytes.
                                    file.SetLength(0);
                                    file.Position = 0;
                                    stream.CopyTo(file);
                                    // Flushes through to disk, so the executable and its config
                                    // are complete before the tool is started.
                                    file.Flush(true);
                                }
                            }
                        }
                    }
                }
            }
        }

        private void SetupLogging() {
            // First throws when no extracted file is named NLog.config.
            RewriteLogConfig(_disposables.OfType<FileStream>()
                .First(it => (Path.GetFileName(it.Name ?? "") == "NLog.config")),
                _logFile, _enableLogRolling);
        }

        public static void RewriteLogConfig(Stream configFile, string logFile, bool enableLogRolling) {
            // Setting XmlResolver to null stops external resources referenced by the document from
            // being loaded.
            var xmlConfig = new XmlDocument { XmlResolver = null };
            configFile.Position = 0;
            xmlConfig.Load(configFile);

            var ns = new XmlNamespaceManager(xmlConfig.NameTable);
            ns.AddNamespace("nlog", "http://www.nlog-project.org/schemas/NLog.xsd");

            // Only the target named logfile in the NLog schema namespace is changed.
            var node = xmlConfig.DocumentElement?.SelectSingleNode("//nlog:target[@name = 'logfile']", ns);
            if (node?.Attributes != null) {
                logFile = Path.GetFullPath(logFile);
                node.Attributes["fileName"].Value = logFile;
                // For example, "C:\ctx\messages.log" gives "C:\ctx\messages.{#}.log.zip". The
                // doubled braces produce a literal {#} placeholder for the archive number.
                node.Attributes["archiveFileName"].Value = Path.Combine(Path.GetDirectoryName(logFile) ?? "",
                    $"{Path.GetFileNameWithoutExtension(logFile)}.{{#}}{Path.GetExtension(logFile)}.zip");
                // Keeps 7 archives with rolling enabled, and 0 otherwise.
                node.Attributes["maxArchiveFiles"].Value = enableLogRolling ? "7" : "0";

                // Rewrites the same stream in place. Truncating first means a shorter document
                // leaves no old bytes behind.
                configFile.Position = 0;
                configFile.SetLength(0);
                xmlConfig.Save(configFile);
            } else {
                throw new ArgumentException("Failed finding log target to configure.");
            }
        }
    }
}
