/*
 * One entry's fields: two int indexes, name, type, a long size, location, signature and two
 * timestamps kept as strings.
 */
namespace CydaNia.VELNENORServer.Types
{
    public class DirectoryList
    {
               public int DirectoryFileIndex;
               public int DirectoryParentIndex;
               public string FileName;
               public string FileType;
               /// <summary>
               /// Long here but int in FileHeaderData, so a size above 2,147,483,647 will not fit
               /// when copied across.
               /// </summary>
               public long FileSize;
               public string SorageLocation;
               public string Sinature;
               public string LastModifiedTime;
               public string ModTimeStamp;
    }
}
