/*
 * Registers client-side JavaScript on an ASP.NET page: popup functions whose script text comes
 * from a caller-supplied builder, and a startup alert. The shorter popup overloads fill in
 * defaults and pass everything to the full overload.
 */
using System.Web;
using System.Web.UI;

namespace AlmeZo.CALLEDOR.Web.Utilities
{
    public class ClientScriptUtility
    {
        public delegate string BuildScriptCode(string targetUrl, string functionName, bool modal, string style);

        public static void RegisterPopupWindow(Page p, string functionName, string targetUrl, bool modal, string style, bool addScriptTag, ClientScriptUtility.BuildScriptCode buildScriptCode)
        {
            // The builder runs on every call, even when the block is already registered and the
            // script is thrown away.
            string script = buildScriptCode(targetUrl, functionName, modal, style);
            // The page type together with functionName forms the key, so a second call with the
            // same name adds nothing.
            if (!p.ClientScript.IsClientScriptBlockRegistered(p.GetType(), functionName))
            {
                p.ClientScript.RegisterClientScriptBlock(p.GetType(), functionName, script, addScriptTag);
            }
        }
        public static void RegisterPopupWindow(Page p, string functionName, string targetUrl, BuildScriptCode buildScriptCode)
        {
            // Defaults here are modal, an empty style, and wrapping in script tags.
            RegisterPopupWindow(p, functionName, targetUrl, true , "", true, buildScriptCode);
        }
        public static void RegisterPopupWindow(Page p, string functionName, string targetUrl, bool modal, ClientScriptUtility.BuildScriptCode buildScriptCode)
        {
            RegisterPopupWindow(p, functionName, targetUrl, modal, "", true, buildScriptCode);
        }
        public static void AlertMessage(Page aspxPage, string alertMessage, string alertScriptKey)
        {
            // Encoding escapes quotes and line breaks, so the message cannot end the single-quoted
            // literal early.
            string script = "<script language=JavaScript>alert('" + HttpUtility.JavaScriptStringEncode(alertMessage) + "')</script>\n";
            if (!aspxPage.ClientScript.IsStartupScriptRegistered(alertScriptKey))
            {
                aspxPage.ClientScript.RegisterStartupScript(aspxPage.GetType(), alertScriptKey, script);
            }
        }
    }
}
