/*
 * Outcome reported by IEndpointMessageDRProvider.Status. Success is 0, the default, and the other
 * values number upward from 1.
 */
namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared
{
    public enum EndpointMessageDRStatus
    {
        Success,
        AdSyncFail,
        ServiceUrlFail,
        AccessTokenFail,
        AccessTokenExpired,
        AccessTokenPermissionFail,
        ApiNotSupported,
        SaaSAccountNotFound
    }
}
