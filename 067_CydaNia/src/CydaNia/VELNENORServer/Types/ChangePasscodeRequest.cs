/*
 * Passcode change input: user name, current and new passcode, an Evidance string and an int
 * PasscodeType.
 */
namespace CydaNia.VELNENORServer.Types
{
    public class ChangePasscodeRequest
    {
        public string Username;
        public string CurrentPasscode;
        public string NewPasscode;
        public string Evidance;
        public int PasscodeType;
    }
}
