/*
 * Archives and ages out monthly registration log database files in the DebugLog\RegLog folder.
 * Archive compresses the oldest raw database file whose name sorts before the current month's name
 * into a same-named .zip and removes the raw file. DeleteOutDatedZipfile removes archives whose
 * names sort before the name computed for a date one year ago. Both compare names as strings,
 * relying on the fixed-width year-month in the file name so that text order follows time order.
 * Both get those names from the recording worker's GetCurrentDbFileName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using dbBackErrorLogRecordingWorker = AlmeZo.CALLEDOR.LogProcessor.LogRecordingWorker;
using ICSharpCode.SharpZipLib.Zip;
using log4net;

namespace AlmeZo.CALLEDOR.LogProcessor.OfflineBatch
{
    class RegLogMgr
    {
        private static ILog m_log = LogManager.GetLogger(typeof(RegLogMgr));

        /// <summary>
        /// Relative path, so it resolves against the process's current working directory at call
        /// time.
        /// </summary>
        private static string m_strDbFolder = @".\DebugLog\RegLog";


        /// <summary>
        /// Writes strFile as the single entry of a new zip at strTargetZip, at the highest
        /// compression level, copying through an 8 KB buffer. Returns false on any failure, after
        /// which Archive deletes the partial zip. Finish in the finally block writes the zip's
        /// closing records before the stream is closed.
        /// </summary>
        private static bool ZipFile(string strFile, string strTargetZip)
        {
            ZipOutputStream zipStream = null;
            FileStream fs = null;

            bool ret = true;

            try
            {
                m_log.InfoFormat("[RegLogMgr]: Compressing {0} --> {1}", strFile, strTargetZip);

                zipStream = new ZipOutputStream(File.Create(strTargetZip));
                zipStream.SetLevel(9); // 0 - store only to 9 - means best compression
                byte[] buffer = new byte[8192];

                ZipEntry entry = new ZipEntry(Path.GetFileName(strFile));
                entry.DateTime = DateTime.Now;

                zipStream.PutNextEntry(entry);
                fs = File.OpenRead(strFile);
                int sourceBytes;
                do
                {
                    sourceBytes = fs.Read(buffer, 0, buffer.Length);
                    // The final pass writes zero bytes, which is harmless and ends the loop.
                    zipStream.Write(buffer, 0, sourceBytes);
                } while (sourceBytes > 0);

            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[RegLogMgr]: Compressing failed\n{0}", ex.ToString());
                ret = false;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                }

                if (zipStream != null)
                {
                    zipStream.Finish();
                    zipStream.Close();
                    zipStream.Dispose();
                }
            }

            return ret;
        }

        /// <summary>
        /// Compares each archive name with the name for the date 365 days ago plus ".zip" and
        /// deletes those that sort before it. E.g. an archive for a month earlier than that
        /// threshold month compares lower and is removed, while the threshold month's own archive
        /// compares equal and is kept. A failed delete is logged and the loop moves on; only a
        /// failed folder listing returns false.
        /// </summary>
        public static bool DeleteOutDatedZipfile()
        {
            m_log.InfoFormat("[RegLogMgr]: ==> DeleteOutDatedZipfile()");

            dbBackErrorLogRecordingWorker temp = new dbBackErrorLogRecordingWorker();

            IEnumerable<string> result = null;

            TimeSpan tsMinus = new TimeSpan(365, 0, 0, 0);
            DateTime dtExtractMinimum = DateTime.Now.Subtract(tsMinus);

            //Calculate the minimum database filename
            string strTheMinimumDbFilename = temp.GetCurrentDbFileName(dtExtractMinimum);
            strTheMinimumDbFilename += ".zip";

            m_log.InfoFormat("[RegLogMgr]: strTheMinimumDbFilename={0}", strTheMinimumDbFilename);

            string strTheArchiveFilename;   // Ex: RegLog-2012-05.db
            int iCompareResult;
            try
            {
                // Sorted ascending so the oldest archives come first.
                result = from filename in Directory.EnumerateFiles(m_strDbFolder, "RegLog-????-??.db.zip", SearchOption.TopDirectoryOnly)
                         orderby filename ascending
                         select filename;

            } catch (Exception e)
            {
                m_log.ErrorFormat("[RegLogMgr]: Enumerate folder ({0}) failed\n{1}", m_strDbFolder, e.ToString());

                return false;
            }
            foreach (string strTheCurrentDbFilename in result)
            {
                strTheArchiveFilename = Path.GetFileName(strTheCurrentDbFilename);

                iCompareResult = String.Compare(strTheMinimumDbFilename, strTheArchiveFilename, true);

                m_log.InfoFormat("[RegLogMgr]: {0}, iCompareResult={1}", strTheArchiveFilename, iCompareResult);

                // Only a comparison result of 1, meaning the threshold name sorts after this
                // file's name, triggers deletion.
                if (iCompareResult == 1)
                {
                    try
                    {
                        m_log.InfoFormat("[RegLogMgr]: Delete outdated file:{0}", strTheArchiveFilename);
                        File.Delete(strTheCurrentDbFilename);
                    } catch (Exception e)
                    {
                        m_log.ErrorFormat("[RegLogMgr]: Delete a file ({0}) unsuccessfully.\n{1}", strTheCurrentDbFilename, e.ToString());
                    }
                }
            }

            m_log.InfoFormat("[RegLogMgr]: <== DeleteOutDatedZipfile()");

            return true;
        }

        /// <summary>
        /// Archive old database file: compressing and deleting outdated zip file
        /// </summary>
        public static bool Archive()
        {
            m_log.InfoFormat("[RegLogMgr]: ==> Archive()");

            dbBackErrorLogRecordingWorker temp = new dbBackErrorLogRecordingWorker();
            // The current month's file is still in use, so only names that sort before it are
            // archived.
            string strCurrentDbFilename = temp.GetCurrentDbFileName(DateTime.Now);

            IEnumerable<string> result = null;

            m_log.InfoFormat("[RegLogMgr]: strCurrentDbFilename = {0}", strCurrentDbFilename);
            try
            {
                result = from filename in Directory.EnumerateFiles(m_strDbFolder, "RegLog-????-??.db", SearchOption.TopDirectoryOnly)
                         orderby filename ascending
                         select filename;
            } 
            catch (Exception e)
            {
                 m_log.ErrorFormat("[RegLogMgr]: Enumerate folder ({0}) failed\n{1}", m_strDbFolder, e.ToString());

                return false;
            }

            string strTheArchiveFilename;   // Ex: RegLog-2012-05.db
            string strZipFilename;          // Ex: RegLog-2012-05.db.zip

            int iCompareResult;

            // Processes at most one file per call. The loop stops after the first older file
            // whether zipping succeeds or fails, and it stops at the first file that is not older,
            // since the ascending sort puts older names first.
            foreach (string strTheCurrentDbFilename in result)
            {
                strTheArchiveFilename = Path.GetFileName(strTheCurrentDbFilename);
                strZipFilename = strTheCurrentDbFilename + ".zip";

                iCompareResult = String.Compare(strCurrentDbFilename, strTheArchiveFilename, true);

                m_log.InfoFormat("[RegLogMgr]: {0}, iCompareResult={1}", strTheArchiveFilename, iCompareResult);

                if (iCompareResult == 1)        // Older
                {
                    // compressing

                    if (ZipFile(strTheCurrentDbFilename, strZipFilename))
                    {
                        // delete raw database file
                        try
                        {
                            // The raw file is removed only after its zip was written; a failed
                            // delete leaves both files and is logged.
                            File.Delete(strTheCurrentDbFilename);
                        } catch (Exception e)
                        {
                            m_log.ErrorFormat("[RegLogMgr]: Delete a file ({0}) unsuccessfully.\n{1}", strTheCurrentDbFilename, e.ToString());
                        }

                        break;
                    }
                    else
                    {
                        // A failed compression can leave a partial zip, which is removed so the
                        // raw file stays the only copy and is tried again on a later call.
                        if (File.Exists(strZipFilename))
                        {
                            try {
                                File.Delete(strZipFilename);
                            }
                            catch (Exception e)
                            {
                                m_log.ErrorFormat("[RegLogMgr]: Delete a file ({0}) unsuccessfully.\n{1}", strZipFilename, e.ToString());
                            }

                        }

                        break;
                    }
                }
                else
                {
                    break;
                }
            }

            m_log.InfoFormat("[RegLogMgr]: <== Archive()");

            // Returns true even when compression failed; false comes only from a folder that
            // cannot be listed.
            return true;
        }
    }
}
