/*
 * Writes every file listed in FileList into one ZIP archive at ZipPath, naming each entry by its
 * dictionary value. Eecute first removes any existing archive, then streams each source file into
 * a new entry at compression level 9. If any exception occurs, the partly written archive is
 * deleted and the exception is rethrown. The method returns true only when the archive file exists
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System.Reflection;

namespace AlmeZo.CALLEDOR.Utilities
{
    public class ZipWrapper
    {
        #region Private Veriables

        /// <summary>
        /// Destination archive path; any file already there is replaced on each run.
        /// </summary>
        private string m_ZipFile;
        /// <summary>
        /// Keys are source file paths read from disk; values are the entry names used inside the
        /// archive.
        /// </summary>
        private Dictionary<string, string> m_fileList;
        /// <summary>
        /// Passed to SetLevel; 9 is the highest of SharpZipLib's 0 to 9 levels.
        /// </summary>
        private int compLevel = 9;
        private readonly log4net.ILog m_Logger = log4net.LogManager.GetLogger(typeof(ZipWrapper));

        #endregion

        #region Constructor

        public ZipWrapper(string ZipPath)
        {
            m_ZipFile = ZipPath;
            m_fileList = new Dictionary<string, string>();
        }

        #endregion

        #region Interface

        public Dictionary<string, string> FileList {
            get { return m_fileList; }
            set { m_fileList = value; }
        }

        public string ZipPath {
            get { return m_ZipFile; }
            set { m_ZipFile = value; }
        }

        /// <summary>
        /// save FileList as ZipFile
        /// </summary>
        public bool Eecute()
        {
            try
            {
                if (File.Exists(m_ZipFile)) {
                    m_Logger.DebugFormat("__{0}__: {1}: It exists. Delete >> {2}",
                        GetType ().Name,
                        System.Reflection.MethodBase.GetCurrentMethod().Name,
                        m_ZipFile);
                    File.Delete(m_ZipFile);
                }

                using (FileStream fs = File.Create(m_ZipFile))
                {
                    ZipOutputStream zipOutStream = new ZipOutputStream(fs);
                    m_Logger.DebugFormat("__{0}__: {1}: compLevel = {2}",
                        GetType ().Name,
                        System.Reflection.MethodBase.GetCurrentMethod().Name, 
                        compLevel);
                    
                    zipOutStream.SetLevel(compLevel);
                    // Entries are written in the dictionary's enumeration order.
                    foreach (string FilePath in m_fileList.Keys)
                    {
                        m_Logger.DebugFormat("__{0}__: {1}: filepath = {2}",
                            GetType ().Name,
                            System.Reflection.MethodBase.GetCurrentMethod().Name, 
                            FilePath);
                        using (FileStream fileStream = File.OpenRead(FilePath))
                        {
                            // Zero-length files get no entry at all, so a 0-byte source is absent
                            // from the archive.
                            if (fileStream.Length > 0)
                            {
                                // The whole file is held in memory, and Size is set before
                                // PutNextEntry so the entry header carries the length.
                                byte[] buffer = new byte[fileStream.Length];
                                fileStream.Read(buffer, 0, buffer.Length);
                                ZipEntry newEntry = new ZipEntry(m_fileList[FilePath]);
                                newEntry.Size = fileStream.Length;
                                zipOutStream.PutNextEntry(newEntry);
                                zipOutStream.Write(buffer, 0, buffer.Length);
                            }
                            fileStream.Close();
                        }
                    }
                    // Finish writes the archive's central directory; without it the archive cannot
                    // be read.
                    zipOutStream.Finish();
                    zipOutStream.Close();
                }
            }
            catch (IOException ex)
            {
                // A failed run leaves no partial archive behind before the exception reaches the
                // caller.
                if (File.Exists(m_ZipFile))
                {
                    File.Delete(m_ZipFile);
                }
                throw ex;
            }
            catch (Exception ex)
            {
                if (File.Exists(m_ZipFile))
                {
                    File.Delete(m_ZipFile);
                }
                throw ex;
            }

            // The existence check decides the result, so success means the archive is on disk.
            if (File.Exists(m_ZipFile))
            {
                m_Logger.DebugFormat("__{0}__: {1}: Compresses files successfully",
                    GetType ().Name,
                    System.Reflection.MethodBase.GetCurrentMethod().Name);
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion
    }
}
