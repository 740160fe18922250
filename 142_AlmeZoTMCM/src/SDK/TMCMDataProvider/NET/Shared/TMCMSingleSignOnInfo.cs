/*
 * Holds an integer SSOInfo value and an untyped SSOCookie object.
 */
namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared
{
    public class TMCMSingleSignOnInfo
    {
        public int SSOInfo { get; set; }
        public object SSOCookie { get; set; }
    }
}
