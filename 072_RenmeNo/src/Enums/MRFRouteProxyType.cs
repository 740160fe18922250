/*
 * Proxy kinds numbered 0 to 2: HTTP, SOCKS4 and HTTPONLY.
 */
namespace RenmeNo.Enums
{
    /// <summary>
    /// 代理服务器
    /// </summary>
    public enum MRFRouteProxyType
    {
        HTTP = 0,
        SOCKS4 = 1,
        HTTPONLY = 2
    }
}
