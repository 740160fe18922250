/*
 * File header fields; FileSize is int here, unlike the long used in DirectoryList.
 */
namespace CydaNia.VELNENORServer.Types
{
	public class FileHeaderData
	{
		 public int FileIndex;
		 public string FileName;
		 public int FileSize;
		 public string Status;
		 public string ModTimestamp;
		 public int PolicyDataType;
		 public string PolicySubType;
	}
}
