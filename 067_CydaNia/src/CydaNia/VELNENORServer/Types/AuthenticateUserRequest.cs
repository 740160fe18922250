/*
 * Login request fields, all strings except ApplicationIndex; DateInstalled and Version are text,
 * so their format is set by whoever fills them.
 */
using System;

namespace CydaNia.VELNENORServer.Types
{
    public class AuthenticateUserRequest
    {
        public string EnterpriseName;
        public string Username;
        public string Passcode;
        public string Domain;
        public string DeviceID;
        public int ApplicationIndex;
        public string AdminAppName;
        public string DeviceName;
        public string DateInstalled;
        public string Version;
    }
}
