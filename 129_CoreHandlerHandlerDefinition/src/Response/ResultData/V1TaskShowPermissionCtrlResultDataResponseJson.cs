/*
 * Flat response that copies four running-mode and license values from constructor arguments. They
 * serialize as runningMode, hasLicense, licenseMode and licensePeriodInDay.
 */
namespace Core.Handler.HandlerDefinition.Response.ResultData
{
    public class V1TaskShowPermissionCtrlResultDataResponseJson : ResponseJson
    {
        public int runningMode { get; set; }
        public bool hasLicense { get; set; }
        public int licenseMode { get; set; }
        public int licensePeriodInDay { get; set; }

        public V1TaskShowPermissionCtrlResultDataResponseJson(int runningModeInput, bool hasLicenseInput, int licenseModeInput, int licensePeriodInDayInput)
        {
            runningMode = runningModeInput;
            hasLicense = hasLicenseInput;
            licenseMode = licenseModeInput;
            licensePeriodInDay = licensePeriodInDayInput;
        }
    }
}
