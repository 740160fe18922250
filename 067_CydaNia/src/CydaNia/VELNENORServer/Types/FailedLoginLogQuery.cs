/*
 * Query input with a string time range, a message id filter and StartRecord/MaxRecord paging.
 */
namespace CydaNia.VELNENORServer.Types
{
    public class FailedLoginLogQuery
    {
        public string StartTimeStamp;
        public string EndTimeStamp;
        public string[] MessageIDs;
        public int StartRecord;
        public int MaxRecord;
        public string DeviceID;
        public string UserID;

        /// <summary>
        /// IsDevice and IsTotal default to false when not set.
        /// </summary>
        public bool IsDevice;
        public bool IsTotal;

        public string DomainName;
    }
}
