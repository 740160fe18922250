/*
 * Authentication result: an int EnterpriseIndex and two strings, Token and ePK.
 */
namespace CydaNia.VELNENORServer.Types
{
	public class AuthenticateUserResponse
    {
       public int  EnterpriseIndex;       
       public string Token;
       public string ePK;
    }
}
