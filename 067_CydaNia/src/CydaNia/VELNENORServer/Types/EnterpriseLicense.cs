/*
 * Two strings, ActivationCode and LicenseProfile, both null until assigned.
 */
namespace CydaNia.VELNENORServer.Types
{
    public class EnterpriseLicense
    {
        public string ActivationCode;
        public string LicenseProfile;
    }
}
