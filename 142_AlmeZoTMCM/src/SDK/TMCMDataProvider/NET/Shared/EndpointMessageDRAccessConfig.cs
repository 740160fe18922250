/*
 * Groups a service URL and access token with expiry and permission flags, none validated here.
 */
namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared
{
    public class EndpointMessageDRAccessConfig
    {
        public string ServiceUrl { get; set; }
        public string AccessToken { get; set; }
        public bool IsExpired { get; set; }
        public bool HasPermission { get; set; }
    }
}
