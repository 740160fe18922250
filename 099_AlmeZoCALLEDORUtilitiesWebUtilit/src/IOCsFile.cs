/*
 * Checks uploaded indicator files and derives their identifiers. GetFileHashID and
 * GetDecodedFileContent turn a Base64 upload into a SHA-1 identifier and text, and
 * IsExceedSizeMaximum checks the decoded bytes against a configured limit. STIX and OpenIOC
 * content is schema-validated as XML against XSD sets read from folders under the install path.
 * The STIX set is loaded once per instance and cached, while the OpenIOC set is read again on
 * every check. YARA content is written to a temporary file and passed to an external command-line
 * tool, and the tool's exit code decides validity.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using AlmeZo.CALLEDOR.Utilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIIOCsUtility
{
    /// <summary>
    /// IOC File is a XML file profile which could load from file or upload from STIX or OpenIOC
    /// </summary>
    public class IOCsFile
    {
        /// <summary>
        /// One logger per type; every public method logs its entry and exit at debug level.
        /// </summary>
        ILog m_Logger = LogManager.GetLogger(typeof(IOCsFile));

        /// <summary>
        /// The path of XML schemas store
        /// </summary>
        private readonly string m_SchemaSetBasePath;
        /// <summary>
        /// Root of the STIX schema tree. LoadSTIXSchemaSet expects the subfolders extensions,
        /// cyBox, cyBox\objects, external and cyBox\external to exist under it.
        /// </summary>
        private readonly string m_STIX_SchemaSetPath;
        /// <summary>
        /// Searched recursively for every .xsd file each time IsValidOpenIOCFile runs.
        /// </summary>
        private readonly string m_OpenIOC_SchemaSetPath;

        /// <summary>
        /// Filled by IsValidSTIXFile on first use and reused afterwards, so schema files changed on
        /// disk are only seen by a new instance.
        /// </summary>
        private XmlSchemaSet m_STIX12Schemas = null;
        private XmlSchemaSet m_STIX12ExternalSchemas = null;

        /// <summary>
        /// The YARA file storage path
        /// </summary>
        private readonly string m_YARA_TempLandingPath;
        /// <summary>
        /// Folder holding the YARA tool; RunExecutable also uses it as the working directory.
        /// </summary>
        private readonly string m_YARA_ToolPath;
        private readonly string m_YARA_ToolFileName = "yara32.exe";
        /// <summary>
        /// Target file that the tool scans. It is created empty once and is not deleted afterwards.
        /// </summary>
        private readonly string m_YARA_SampleFileName = "sample.txt";

        /// <summary>
        /// The construct of <see cref="IOCsFile"/>
        /// </summary>
        public IOCsFile()
        {
            // The constructor only combines paths and does not check them, so a missing folder
            // surfaces when a method first touches it.
            m_SchemaSetBasePath = Path.Combine(CommonRegistry.GetCalledorInstallPath(), @"WebUI\WebApp\App_Data\IOCsSchema");
            m_STIX_SchemaSetPath = Path.Combine(m_SchemaSetBasePath, @"STIX\v1.2");
            m_OpenIOC_SchemaSetPath = Path.Combine(m_SchemaSetBasePath, @"OpenIOC");

            m_YARA_ToolPath = Path.Combine(CommonRegistry.GetCalledorInstallPath(), @"WebUI\WebApp\Bin");

            // IsValidYARAFile creates this landing folder, and its parent, on demand.
            m_YARA_TempLandingPath = Path.Combine(CommonRegistry.GetCalledorInstallPath(), @"WebUI\WebApp\App_Data\temp\UploadYARAFile");

        }

        /// <summary>
        /// To hash the file name and file content
        /// </summary>
        /// <param name="fileName">The file name</param>
        /// <param name="fileContentBase64">The file content with BASE64.</param>
        /// <returns>Returns the hashed file</returns>
        public string GetFileHashID(string fileName, string fileContentBase64)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            string fileHashID = string.Empty;

            SHA1CryptoServiceProvider hasher = new SHA1CryptoServiceProvider();


            // The name bytes come first and the decoded content follows, so the same content under
            // another name gives another ID. Example: name "a.yar" (5 UTF-8 bytes) and Base64
            // "AQID" (3 bytes) form an 8-byte buffer.
            byte[] b1 = UTF8Encoding.UTF8.GetBytes(fileName);
            // Convert.FromBase64String throws FormatException on invalid input and nothing here
            // catches it, so AddFiles decodes and checks the content before calling this.
            byte[] b2 = Convert.FromBase64String(fileContentBase64);
            byte[] b = new byte[b1.Length + b2.Length];
            Buffer.BlockCopy(b1, 0, b, 0, b1.Length);
            Buffer.BlockCopy(b2, 0, b, b1.Length, b2.Length);

            byte[] hashBytes = hasher.ComputeHash(b);

            // Convert the byte array to hexadecimal string
            StringBuilder hexString = new StringBuilder();
            // SHA-1 yields 20 bytes and "x2" writes each one as two lowercase hex digits, giving a
            // 40-character ID; for example, byte 0x0A becomes "0a".
            foreach (byte hashByte in hashBytes)
            {
                hexString.Append(hashByte.ToString("x2"));
            }

            fileHashID = hexString.ToString();

            m_Logger.DebugFormat("__{0}__: {1}: fileHashID = {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, fileHashID);
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            return fileHashID;
        }

        /// <summary>
        /// Returns the file content after decoding 
        /// </summary>
        /// <param name="fileContentBase64">The file content with BASE64</param>
        /// <returns></returns>
        public StringBuilder GetDecodedFileContent(string fileContentBase64)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            StringBuilder decodedFileContent = new StringBuilder();
            // The bytes are read as UTF-8 and invalid sequences are replaced rather than reported,
            // so binary content still yields a string.
            decodedFileContent.Append(UTF8Encoding.UTF8.GetString(Convert.FromBase64String(fileContentBase64)));

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            return decodedFileContent;
        }

        /// <summary>
        /// To check that the file size exceed maximum which is pre-setting
        /// </summary>
        /// <param name="file">The file</param>
        /// <param name="setting">If its a "STIX/OpenIOC", refer to system_configuraiton.xml. If its a "YARA", refer to enumeration "SystemconfigDictionary".</param>
        /// <param name="SizeSettingUnit"></param>
        /// <returns></returns>
        public bool IsExceedSizeMaximum(byte[] file, string setting, FileSizeUnit SizeSettingUnit)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            // True means the file fits. It turns false only when the length exceeds the limit, so
            // the result reads "within limit" rather than "exceeded".
            bool IsPassed = true;

            int maximunSize = 0;

            SystemConfigurationXmlWrapper scXmlWrapper = new SystemConfigurationXmlWrapper(true);
            // The configuration is read again through a new wrapper on every call. A non-numeric
            // value makes Convert.ToInt32 throw FormatException, and a null value converts to 0,
            // which rejects any non-empty file.
            maximunSize = Convert.ToInt32( scXmlWrapper.GetValueByParameterName(setting));

            // The enum's integer value acts as the byte multiplier for the configured limit. The
            // comparison is strictly greater-than, so a file exactly at the limit passes. Example:
            // a limit of 5 with a multiplier of 10 allows 50 bytes, and 51 fails.
            if (file.Length > maximunSize * (int)SizeSettingUnit)
            {
                IsPassed = false;
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            return IsPassed;
        }

        /// <summary>
        /// To valiate that the file content is a valid STIX file. Including the embedded OpenIOC file and the pure OpenIOC file.
        /// </summary>
        /// <param name="fileContent"></param>
        /// <returns>Returns the validation result</returns>
        public bool IsValidSTIXFile(StringBuilder fileContent)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            bool isValid = true;

            // Warnings are reported as well as errors, so a warning alone, such as an element that
            // has no matching schema, also fails the file.
            XmlReaderSettings xmlReaderSetting = new XmlReaderSettings { IgnoreComments = true, IgnoreWhitespace = true, ValidationType = ValidationType.Schema, ValidationFlags = XmlSchemaValidationFlags.ReportValidationWarnings };
            // The handler only clears the flag and does not stop the reader, so every problem in
            // the document gets logged.
            xmlReaderSetting.ValidationEventHandler += (o, e) =>
            {
                // Report an error condition
                m_Logger.DebugFormat("__{0}__: {1}: Line {2} [{3}] {4}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, e.Exception.LineNumber.ToString(), e.Severity.ToString(), e.Message);

                if (isValid)
                {
                    isValid = false;
                }
            };


            // A document that passes the OpenIOC schemas is rejected here, so this method accepts
            // only STIX. An XmlException from that check, raised for badly formed XML, is not
            // caught and reaches the caller.
            if (IsValidOpenIOCFile(fileContent))
            {
                m_Logger.DebugFormat("__{0}__: {1}: Is is the pure OpenIOC profile, not be the STIX profile which embed with it.", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
                isValid = false;
            }
            else
            {
                // The flag is reset before the STIX pass. From here only the handler above can
                // clear it, and the handler fires only while the reader below runs.
                isValid = true;
                m_Logger.DebugFormat("__{0}__: {1}: Is may be STIX profile. And try to validate again.", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

                if(m_STIX12Schemas == null)
                {
                    m_STIX12Schemas = LoadSTIXSchemaSet();
                }

                xmlReaderSetting.Schemas = m_STIX12Schemas;

                // Reading to the end is what drives validation, and results arrive only through
                // the handler. A document that is not well-formed makes Read throw XmlException,
                // which reaches the caller.
                using (XmlReader reader = XmlReader.Create(new StringReader(fileContent.ToString()), xmlReaderSetting))
                {
                    while (reader.Read()) ;
                    reader.Close();
                }
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            return isValid;
        }

        /// <summary>
        /// To valiate that the file content is a valid OpenIOC file
        /// </summary>
        /// <param name="fileContent"></param>
        /// <returns>Returns the validation result</returns>
        public bool IsValidOpenIOCFile(StringBuilder fileContent)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            bool isValid = true;

            // The schemas are reloaded from disk on every call, unlike the cached STIX set.
            XmlSchemaSet schemas = LoadOpenIOCSchemaSet();

            XmlReaderSettings xmlReaderSetting = new XmlReaderSettings { IgnoreComments = true, IgnoreWhitespace = true, ValidationType = ValidationType.Schema, ValidationFlags = XmlSchemaValidationFlags.ReportValidationWarnings };
            xmlReaderSetting.ValidationEventHandler += (o, e) =>
            {
                // Report an error condition
                m_Logger.DebugFormat("__{0}__: {1}: Line {2} [{3}] {4}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, e.Exception.LineNumber.ToString(), e.Severity.ToString(), e.Message);

                if (isValid)
                {
                    isValid = false;
                }
            };
            xmlReaderSetting.Schemas = schemas;

            // This is the same read-to-end pass as in IsValidSTIXFile, and only the handler can
            // clear the flag.
            using (XmlReader reader = XmlReader.Create(new StringReader(fileContent.ToString()), xmlReaderSetting))
            {
                while (reader.Read()) ;
                reader.Close();
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            return isValid;
        }

        /// <summary>
        /// To valiate that the file content is a valid YARA file
        /// </summary>
        /// <param name="fileName">The file name</param>
        /// <param name="fileContent">the file content with string format</param>
        /// <returns>Returns the validation result</returns>
        public bool IsValidYARAFile(string fileName, StringBuilder fileContent)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function, m_YARA_TempLandingPath={2}, fileName={3}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, m_YARA_TempLandingPath, fileName);
            bool isValid = false;

            string yaraToolFilePath;

            string tempFilePath;
            string tempSampleFilePath;

            DirectoryInfo diFile = new DirectoryInfo(m_YARA_TempLandingPath);

            // Milliseconds elapsed since the fixed base time, read from the local clock, give a
            // suffix that separates landing names between calls. Only the part before '.' is kept.
            // Example: fileName "abc.yar" with ms 123456.789 lands as "abc123456", with no
            // extension.
            double ms = DateTime.Now.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds;
            m_Logger.DebugFormat("__{0}__: {1}: The timeStamp (TotalMilliseconds) is ={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, ms.ToString());

            string[] secondAndMs = ms.ToString().Split('.');

            tempFilePath = Path.Combine(m_YARA_TempLandingPath, Path.GetFileNameWithoutExtension(fileName) + (secondAndMs[0]));

            m_Logger.DebugFormat("__{0}__: {1}: The landing file path is ruleFilePath={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, tempFilePath);

            // The sample path is fixed and shared by every call.
            tempSampleFilePath = Path.Combine(m_YARA_TempLandingPath, m_YARA_SampleFileName);
            yaraToolFilePath = Path.Combine(m_YARA_ToolPath, m_YARA_ToolFileName);

            try
            {

                // The landing folder and its parent are created on first use.
                if (!diFile.Exists)
                {
                    if (!diFile.Parent.Exists)
                    {
                        diFile.Parent.Create();
                    }
                    diFile.Create();
                }
                //Write the uploaded file content to the specified file
                using (StreamWriter sw = new StreamWriter(new FileStream(tempFilePath, FileMode.OpenOrCreate)))
                {
                    sw.Write(fileContent);
                    sw.Close();
                }

                // The tool is always given a target to scan, and an empty file created once serves
                // every call.
                if (!File.Exists(tempSampleFilePath))
                {
                    //Create the sample file if its not exist
                    File.Create(tempSampleFilePath).Close();
                }

                int result = 0;
                if (File.Exists(yaraToolFilePath))
                {
                    // Both paths are quoted so spaces in the install path or the name survive. The
                    // rule file is passed first and the sample file second.
                    string parameters = string.Format(@"""{0}"" ""{1}""", tempFilePath, tempSampleFilePath);

                    m_Logger.DebugFormat("__{0}__: {1}: Before check format, yaraToolFilePath={2}, parameters={3}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, yaraToolFilePath, parameters);

                    StringBuilder stdout = RunExecutable(out result, yaraToolFilePath, parameters);

                    m_Logger.DebugFormat("__{0}__: {1}: After check format, result={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, result.ToString());

                    // Exit code 0 counts as valid. Any other code leaves isValid false and logs
                    // the tool's output as a warning.
                    if (result == 0)
                    {
                        isValid = true;

                        m_Logger.DebugFormat("__{0}__: {1}: stdout={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, stdout.ToString());
                    }
                    else
                    {
                        m_Logger.WarnFormat("__{0}__: {1}: stdout={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, stdout.ToString());
                    }
                }
                else
                {
                    // YARA validation tool is not found
                    m_Logger.ErrorFormat("__{0}__: {1}: Can't find out the validaiton tool, path={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, yaraToolFilePath);
                    // A missing tool raises an exception rather than returning false. The finally
                    // block still removes the temp file, and AddFiles turns the exception into a
                    // schema-validation failure.
                    throw new FileNotFoundException("Can't find out the validaiton tool", yaraToolFilePath);
                }
            }
            finally
            {
                // This runs on success, on failure and on exceptions, so the temp rule file is
                // removed unless the deletion itself fails. A delete error is only logged, so it
                // cannot replace the result or the original exception.
                FileInfo fileTmp = new FileInfo(tempFilePath);

                try
                {
                    m_Logger.DebugFormat("__{0}__: {1}: Try to delete the file, path={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, fileTmp.FullName);
                    // Clean the landed data
                    if (fileTmp.Exists)
                    {
                        fileTmp.Delete();
                    }
                }
                catch (Exception ex)
                {
                    m_Logger.WarnFormat("__{0}__: {1}: Can't delete the file, exception={3}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, fileTmp.FullName, ex.Message);
                }
            }


            return isValid;
        }

        /// <summary>
        /// Execute the application with file path and parameters.
        /// </summary>
        /// <param name="programPath">The file path which would be executed</param>
        /// <param name="parameters">The parameters</param>
        /// <returns>Return the standard output and error</returns>
        private StringBuilder RunExecutable(out int result, string programPath, string parameters)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function, programPath={2}, parameters={3}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, programPath, parameters);
            result = 0;

            StringBuilder stdout = new StringBuilder();
            // The collected text starts with a blank line, so output written into a log message
            // begins on its own line.
            stdout.AppendLine(string.Empty);

            Process process = new Process();
            try
            {
                if (!File.Exists(programPath))
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: File doesn't existed, programPath={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, programPath);
                    result = 1;
                    return stdout;
                }

                process.StartInfo.UseShellExecute = false;

                m_Logger.DebugFormat("__{0}__: {1}: FileName={2}, WorkingDirectory={3}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, Path.GetFileName(programPath), Path.GetDirectoryName(programPath));

                process.StartInfo.FileName = programPath;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.Arguments = parameters;
                process.StartInfo.WorkingDirectory = Path.GetDirectoryName(programPath);
                process.StartInfo.UseShellExecute = false;
                // Redirection needs UseShellExecute false. Standard output and error go into the
                // same builder, each non-empty line prefixed "CMD=", interleaved in the order they
                // arrive.
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;

                process.Start();

                process.OutputDataReceived += (sender, e) =>
                {
                    if (!String.IsNullOrEmpty(e.Data))
                    {
                        stdout.AppendLine(string.Format("CMD={0}", e.Data));
                    }
                };
                process.ErrorDataReceived += (sender, e) =>
                {
                    if (!String.IsNullOrEmpty(e.Data))
                    {
                        stdout.AppendLine(string.Format("CMD={0}", e.Data));
                    }
                };

                // Asynchronous reading starts here. The parameterless WaitForExit also waits for
                // the redirected asynchronous streams to reach their end, so the builder is
                // complete when it returns.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                // Wait for exit
                process.WaitForExit();
            }
            finally
            {
                if (parameters != null)
                {
                    // The exit code is read before Close, since the Process no longer holds it
                    // afterward.
                    result = process.ExitCode;
                    process.Close();
                    process.Dispose();
                }
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function, result={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, result);

            return stdout;
        }

        /// <summary>
        /// Load the schema group
        /// </summary>
        /// <returns>The schema group</returns>
        private XmlSchemaSet LoadSTIXSchemaSet()
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function, m_STIX_SchemaSetPath = {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, m_STIX_SchemaSetPath);

            XmlSchemaSet schemas = new XmlSchemaSet();

            // Union drops duplicate paths. The extensions folder is searched recursively and the
            // others only at the top level, and Directory.GetFiles throws
            // DirectoryNotFoundException if any of these folders is missing.
            string[] fileListMaster = Directory.GetFiles(m_STIX_SchemaSetPath, "*.xsd", System.IO.SearchOption.TopDirectoryOnly).Union(
                                                         Directory.GetFiles(Path.Combine(m_STIX_SchemaSetPath, "extensions"), "*.xsd", System.IO.SearchOption.AllDirectories).Union(
                                                         Directory.GetFiles(Path.Combine(m_STIX_SchemaSetPath, @"cyBox\objects"), "*.xsd", System.IO.SearchOption.TopDirectoryOnly).Union(
                                                         Directory.GetFiles(Path.Combine(m_STIX_SchemaSetPath, "cyBox"), "*.xsd", System.IO.SearchOption.TopDirectoryOnly)))).ToArray();

            // Include all external libraries into unique list.
            Dictionary<string, string> extSchemaList = new Dictionary<string, string>();

            // External schema folders from the STIX and cyBox trees are keyed by folder name. The
            // STIX folder is scanned first, so when both trees hold a folder with the same name,
            // only the STIX copy is used.
            foreach (string extDirectoryPath in Directory.GetDirectories(Path.Combine(m_STIX_SchemaSetPath, "external")))
            {
                string dName = (new DirectoryInfo(extDirectoryPath)).Name;
                m_Logger.DebugFormat("__{0}__: {1}: Ext Name = {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, dName);
                if (!extSchemaList.ContainsKey(dName))
                    extSchemaList.Add(dName, extDirectoryPath);
            }

            foreach (string extDirectoryPath in Directory.GetDirectories(Path.Combine(m_STIX_SchemaSetPath, @"cyBox\external")))
            {
                string dName = (new DirectoryInfo(extDirectoryPath)).Name;
                m_Logger.DebugFormat("__{0}__: {1}: Ext Name = {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, dName);
                if (!extSchemaList.ContainsKey(dName))
                    extSchemaList.Add(dName, extDirectoryPath);
            }

            foreach (KeyValuePair<string, string> kvp in extSchemaList)
            {
                m_Logger.DebugFormat("__{0}__: {1}: Include external schema {2}, Path={3}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, kvp.Key, kvp.Value);
                // Each selected external folder is searched recursively, and Union keeps the path
                // list free of duplicates.
                fileListMaster = fileListMaster.Union(Directory.GetFiles(kvp.Value, "*.xsd", System.IO.SearchOption.AllDirectories)).ToArray();
            }

            foreach (string fileName in fileListMaster)
            {
                XmlSchema schema = this.LoadSchema(fileName);

                // Only the first schema read for each target namespace is added and later files
                // with that namespace are skipped, so list order decides which file wins.
                if (!schemas.Contains(schema.TargetNamespace))
                {
                    schemas.Add(schema);
                }
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            return schemas;
        }
        /// <summary>
        /// Load the schema group for OpenIOC files
        /// </summary>
        /// <returns>Return the XML schema group</returns>
        private XmlSchemaSet LoadOpenIOCSchemaSet()
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function, m_OpenIOC_SchemaSetPath = {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, m_OpenIOC_SchemaSetPath);

            XmlSchemaSet schemas = new XmlSchemaSet();

            string[] fileListMaster = Directory.GetFiles(m_OpenIOC_SchemaSetPath, "*.xsd", System.IO.SearchOption.AllDirectories);

            foreach (string fileName in fileListMaster)
            {
                XmlSchema schema = this.LoadSchema(fileName);

                if (!schemas.Contains(schema.TargetNamespace))
                {
                    schemas.Add(schema);
                }
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            return schemas;
        }

        private XmlSchema LoadSchema(string strPath)
        {
            using (XmlTextReader tr = new XmlTextReader(strPath))
            {
                // Problems found while reading go to the handler, which only logs them, so loading
                // continues with the schema as read.
                XmlSchema schema = XmlSchema.Read(tr, (o, e) =>
                {
                    // Report an error condition
                    m_Logger.WarnFormat("__{0}__: {1}: [{2}] {3}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, e.Severity.ToString(), e.Message);
                });

                return schema;
            }
        }

    }



}
