/*
 * Encodes text as UTF-8 Base64 and decodes it back, and packs a byte array into an in-memory zip
 * archive that holds a single named entry.
 */
using System;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

using Core.Common.CommonDefinition.Log;

namespace Core.Utility.CommandUtil.Util
{
    public class UploadedFileUtil : IUploadedFileUtil
    {
        #region Fields
        private static readonly log4net.ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        #endregion

        #region IUploadedFileUtil Members
        public string EncryptFileContentToBase64String(string content)
        {
            // Encodes the UTF-8 bytes as Base64 with no key involved. For example, "hi" becomes
            // "aGk=", and DecryptFileContentFromBase64String reverses it.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(content));
        }
        public string DecryptFileContentFromBase64String(string base64Content)
        {
            // Convert.FromBase64String throws FormatException on text that is not valid Base64.
            return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(base64Content));
        }
        public byte[] FileCompress(byte[] data, string filename)
        {
            byte[] buffer = new byte[4096];
            try
            {
                using (MemoryStream output = new MemoryStream())
                {
                    using (MemoryStream input = new MemoryStream(data))
                    {
                        using (ZipOutputStream zipOutputStream = new ZipOutputStream(output))
                        {
                            int count;
                            ZipEntry entry = new ZipEntry(filename);
                            entry.DateTime = DateTime.Now;
                            zipOutputStream.PutNextEntry(entry);

                            // Copies in 4096-byte chunks. For example, 10000 bytes are read as
                            // 4096, 4096 and 1808, and a zero-length input writes an entry with no
                            // data.
                            while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                zipOutputStream.Write(buffer, 0, count);
                            }
                            zipOutputStream.CloseEntry();
                            zipOutputStream.IsStreamOwner = false; // False stops the Close also Closing the underlying stream.
                            zipOutputStream.Close(); // Must finish the ZipOutputStream before using outputMemStream.
                            output.Position = 0;
                        }
                    }
                    // ToArray returns the whole archive that the closed zip stream wrote,
                    // including its central directory.
                    return output.ToArray();
                }
            }
            catch (Exception ex)
            {
                m_log.Error(string.Format("Failed to zip files. exception={0}", ex));
                // Failures are logged and turned into an empty array, so callers must treat zero
                // length as a failed compression.
                return new byte[0];
            }
        }
        #endregion

    }
}
