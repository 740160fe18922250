// Stands in for Microsoft.Security.Application.AntiXss of the Microsoft AntiXSS library (not served
// by NuGet here): the two members the product calls, done by .NET's own AntiXssEncoder.
using System.Web.Security.AntiXss;

namespace Microsoft.Security.Application
{
    public static class AntiXss
    {
        public static string XmlEncode(string input) => AntiXssEncoder.XmlEncode(input);

        public static string XmlAttributeEncode(string input) => AntiXssEncoder.XmlAttributeEncode(input);
    }
}
