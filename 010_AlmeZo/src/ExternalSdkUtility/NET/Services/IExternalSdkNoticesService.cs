/*
 * Contract for a service that returns notices as one string; EpasSdkNoticesService implements it.
 */
namespace AlmeZo.ExternalSdkUtility.NET.Services
{
    public interface IExternalSdkNoticesService
    {
        string GetNotices();
    }
}
