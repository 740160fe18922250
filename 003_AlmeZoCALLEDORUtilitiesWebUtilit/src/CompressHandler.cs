/*
 * Wraps ZipFile to pack a folder into a zip and unpack a zip into a folder, logging the start and
 * end of each.
 */
using System;
using System.IO;
using System.IO.Compression;
using log4net;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices
{
    public class CompressHandler
    {
        static readonly log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(CompressHandler));
        static string directoryPath;

        /// <summary>
        /// Deletes an existing zip first, because CreateFromDirectory throws when the target file
        /// exists; other errors propagate to the caller.
        /// </summary>
        public static void Compress(string folderPath, string zipFullPath)
        {
            m_log.InfoFormat("[CompressHandler] : Start to Compress");
            FileInfo CheckBackupModFileInfo = new FileInfo(zipFullPath);
            if (CheckBackupModFileInfo.Exists)
            {
                CheckBackupModFileInfo.Delete();
            }
            ZipFile.CreateFromDirectory(folderPath, zipFullPath);
            m_log.InfoFormat("[CompressHandler] : End to Compress");
        }
        /// <summary>
        /// Returns true only when the zip exists and extraction completes; a missing file is logged
        /// and returns false, and extraction errors, such as a file already present in the target
        /// folder, are logged and also return false.
        /// </summary>
        public static bool Decompress(string zipFullPath, string extractPath)
        {
            bool DecompressResult = false;
            try
            {
                m_log.InfoFormat("[CompressHandler] : Start to Decompress");
                FileInfo CheckFileInfo = new FileInfo(zipFullPath);
                if (CheckFileInfo.Exists)
                {
                    ZipFile.ExtractToDirectory(zipFullPath, extractPath);
                    DecompressResult = true;
                }
                else
                {
                    m_log.InfoFormat("[CompressHandler] : file doesn't exists ");
                }
                m_log.InfoFormat("[CompressHandler] : End to Decompress");
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("[CompressHandler] : Decompress Fail.\n{0}", e.ToString());
            }
            return DecompressResult;
        }
    }
}
