/*
 * Outcome fields; ResponseCodeSubstitutionValues is a string array, null until set, carried beside
 * ResponseCode.
 */
namespace CydaNia.VELNENORServer.Types
{
	public class ChangePasscodeResponce
    {
	      public bool Sucessful;
	      public int ResponseCode;
		  public string Reason;
		  public string Username;		   
		  public int PSException;
          public string[] ResponseCodeSubstitutionValues;
	}
}
