namespace Core.Utility.CommandUtil.Util.Interface
{
    using System.Net;
    using System.Web;

    /// <summary>
    /// Builds a CookieContainer for a task URI from the current HttpContext.
    /// </summary>
    public interface ICookieUtil
    {
        CookieContainer GetCookieContainer(string uriTask, HttpContext currentHttpContext);
    }
}
