// Stands in for Microsoft.Security.Application.AntiXss of the Microsoft AntiXSS library (not served
// by NuGet here; Mono's System.Web has no AntiXssEncoder): the two members the product calls,
// escaping XML's special characters (< > & " ').
using System.Security;

namespace Microsoft.Security.Application
{
    public static class AntiXss
    {
        public static string XmlEncode(string input) => SecurityElement.Escape(input);

        public static string XmlAttributeEncode(string input) => SecurityElement.Escape(input);
    }
}
