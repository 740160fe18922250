/*
 * Per-user record: several byte-array fields, challenge and timestamp strings, an int UserType and
 * a PasswordHistory string array, all unset by default.
 */
namespace CydaNia.VELNENORServer.Types
{
	public class UserRecord
	{
		   public string UserId;
		   public byte[] EDSecretKey ;
		   public string NextX9Dot9Challenge ;
		   public string PasswordTimeout ;
		   public byte[] TableSpecialValue ;
		   public string LoginTimeStamp ;
		   public int UserType ;
		   public byte[] EX9Dot9DESKey;
		   public string ResetChallenge ;
		   public byte[] EDResetKey ;
       public byte[] ResetDESKey;
       public byte[] UserFileFolderKey;
       public byte[] GroupFileFolderKey;
       public byte[] EnterpriseFileFolderKey;
       public string ModTimeStamp ;
       /// <summary>
       /// Arrays here are references, so assigning them to another object shares the same contents
       /// unless copied.
       /// </summary>
       public string[] PasswordHistory;
	}
}
