/*
 * Declares Base64 conversion of file content in both directions, plus compressing bytes under a
 * file name.
 */
namespace Core.Utility.CommandUtil.Util
{
    public interface IUploadedFileUtil
    {
        string EncryptFileContentToBase64String(string content);

        string DecryptFileContentFromBase64String(string base64Content);

        byte[] FileCompress(byte[] data, string filename);
    }
}
